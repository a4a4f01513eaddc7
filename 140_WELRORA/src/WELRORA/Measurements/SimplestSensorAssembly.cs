using System;
using System.Collections.Generic;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Measurements
{
    /// <summary>
    /// Do nothing sensorassembly(the cheapest) for force measurement testcases.
    /// </summary>    
    internal class SimplestSensorAssembly : ISensorAssembly
    {
        /// <summary>
        /// Set to true if the sensor should not be used although it is present.
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// name of this sensor 
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Maximum value in newton of the sensor assembly(2Rsca1030)
        /// </summary>
        public double MaxValue { get; set; }

        /// <summary>
        /// collirsion detection force. This is a very critical value.
        /// </summary>
        public double CollisionDetectForce { get; set; }
        
        /// <summary>
        /// Max landing speed in N/s. When the rate of change of the force exceed this value, 
        /// it is most likely a touchdown event
        /// </summary>
        public double MaxLandingSpeed { get; set; }

        /// <summary>
        /// Which tool are currently used.
        /// </summary>
        public ITool Tool { get; set; }

        /// <summary>
        /// Calibration sensor or dynamic sensor.
        /// </summary>
        public ISensor Sensor { get; set; }

        /// <summary>
        /// true if compensation should be sensed by temperature sensor on the spring.
        /// </summary>
        public bool TemperatureCompensationFEInEffect { get; set; }

        /// <summary>
        /// Defines if this assembly needs an initial clamp calibration when landing once before finding the sample.
        /// </summary>
        public bool ClampCalibrationRequired { get; set; }

        #region IsensorAssembly - mandatory methods. Not used.

        /// <summary>
        /// Returns the type of the sensor within this assembly.
        /// </summary>
        /// <exception cref="ApplicationException">No sensor in assembly</exception>
        /// <returns></returns>
        public Type GetSensorType()
        {
            // Without a sensor this throws ApplicationException with a clear message, rather than
            // a NullReferenceException on the next line.
            if (Sensor == null)
            {
                throw new ApplicationException("No sensor in assembly");
            }
            // The assembly's answer comes from the sensor it holds; with a SimplestSensor this
            // call throws NotImplementedException.
            return Sensor.GetSensorType();
        }

        /// <summary>
        /// Return the serial number of the present sensor in this sensorassembly
        /// </summary>
        /// <returns></returns>
        public string GetSensorSerialNumber()
        {
            // Same rule as GetSensorType: a missing sensor is an ApplicationException, not a null
            // result.
            if (Sensor == null)
            {
                throw new ApplicationException("No sensor in assembly");
            }
            // May return null or empty if the sensor's SerialNumber was never set; only a missing
            // sensor throws.
            return Sensor.SerialNumber;
        }

        /// <summary>
        /// Determines if a specific sensor in the sensorassembly can be associated with the sensorassembly.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // Always throws NotImplementedException, so a test cannot ask this assembly whether
            // its sensor is valid.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Checks if the sensor assembly can be used(for measurements)with a force limit of a specific value.
        /// </summary>
        /// <param name="forceLimit">force limit in newton</param>
        public bool IsSuitableForForce(double forceLimit)
        {
            // Always throws, unlike the sensor's IsSuitableForForceRange, which always returns
            // true.
            throw new NotImplementedException();
        }

        public string GetSummaryOfSensorAssembly()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The maximum force that the calibration system is knowledgeable of, in calibrated newton. 
        /// Exception is thrown if this information is not available.
        /// </summary>
        /// <exception cref="ApplicationException">when the calibration system doe not know about this sensor</exception>
        public double GetMaxCalibrationWeight()
        {
            // Always throws NotImplementedException, never the ApplicationException named in the
            // summary.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Method that creates the ui in each sensor assembly class (emsure that IDisposiable is implemented also).
        /// If UIElement is not supported, return null.
        /// </summary>
        /// <param name="userRightsEvaluator">IUserRightsEvaluator</param>
        /// <param name="displayLevel"></param>
        /// <param name="allowEditing">Determines if it shall be possible to edit the displayed information</param>
        /// <returns>the required information</returns>
        public System.Windows.UIElement GetUIElementSensorAssemblyInfoOperator(IUserRightsEvaluator userRightsEvaluator, int displayLevel, bool allowEditing = true)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get all the sensor types available for this sensor assembly.
        /// The sensor types should be available even if it is not currently assembled.
        /// Implement if IChangeableForceRangeSensor is implemented otherwise return null.
        /// </summary>
        /// <returns>The sensor types available for this sensor assembly. If there is no choices <code>null</code> is returned.</returns>
        public List<Type> GetAllSensorTypes()
        {
            // Returns null, not an empty list, to mean "no choices", so callers must check for
            // null before enumerating.
            return null;
        }
        /// <summary>
        /// Get all the force ranges available for this sensor assembly.
        /// The force ranges should be available even if it is not currently assembled.
        /// Implement if IChangeableForceRangeSensor is implemented otherwise return null.
        /// </summary>
        /// <returns>The newton ranges available for this sensor assembly. If there is no choices <code>null</code> is returned.</returns>
        public List<double> GetAllForceRanges()
        {
            // Null means no selectable ranges; with GetForceRange returning 0, a test sees a
            // single range of zero newton.
            return null;
        }

        /// <summary>
        /// Which newton range is applicable for this sensorassembly.
        /// </summary>
        public double GetForceRange()
        {
            // Always 0 whatever MaxValue or the sensor hold, so code that divides by the force
            // range must not run with this assembly.
            return 0;
        }


        #endregion
    }
}
