/*
 * Counts two measurements as equal when their sample numbers match, so Distinct keeps one
 * measurement per sample; the hash follows the same number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma
{
    class MeasurementDistinctEqualityComparer : IEqualityComparer<MEAS_Measurements>
    {
        public bool Equals(MEAS_Measurements x, MEAS_Measurements y)
        {
            return x.MEAS_SampleNr.Equals(y.MEAS_SampleNr);
        }

        public int GetHashCode(MEAS_Measurements obj)
        {
            return obj.MEAS_SampleNr.GetHashCode();
        }
    }
}
