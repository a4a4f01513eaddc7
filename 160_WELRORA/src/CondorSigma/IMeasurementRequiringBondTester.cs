/*
 * Extends the basic measurement with the axes, tester, method, measurement unit and sensor
 * assembly it was made with. It adds a start position, a search for the test position, sensor
 * temperature data and access to the recorded force samples.
 */
using System;
using System.Collections.Generic;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    public interface IMeasurementRequiringBondTester : IBasicMeasurement
    {
        List<LinearAxis> Axes { get; }
        Position StartPosition { get; set; }
        Position FindTestPosition();
        ITester Tester { get; }
        IMethod Method { get; }
        IMeasurementUnit MeasurementUnit { get; set; }
        ISensorAssembly SensorAssembly { get; set; }
        void SetSensorTemperatureADCWithAverageTemperatureADCFromTo(uint start, uint end);
        /// <summary>
        /// Being nullable, this holds null as a third state besides true and false, so readers must
        /// handle it.
        /// </summary>
        Nullable<bool> TemperatureCompensationInEffect { get; set; }
        double SensorTemperature { get; }
        double SensorTemperatureADC { get; }

        List<ForceGraphData> GetMeasurementSamples();
    }
}
