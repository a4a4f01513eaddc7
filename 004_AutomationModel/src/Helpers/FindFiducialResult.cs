/*
 * Holds the outcome of a fiducial search: whether it was found, any exception, and X, Y and P
 * offsets.
 */
using System;

namespace AutomationModel.Helpers
{
    public class FindFiducialResult
    {
        public bool IsFiducialFound { get; set; }

        public Exception Exception { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public double OffsetP { get; set; }
    }
}
