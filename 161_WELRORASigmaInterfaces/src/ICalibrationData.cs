namespace WELRORA.SigmaInterfaces
{
    using System;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// Every calibration container also takes part in sanity checking through ISupportsSanityCheck.
    /// InverseCalibration is described as the reverse of ApplyCalibration, so both must use the
    /// same unit, calibration and offset. Otherwise a force converted to adcounts and back will not
    /// match.
    /// </summary>
    public interface ICalibrationData : ISupportsSanityCheck
    {
        /// <summary>
        /// Gets or sets a value indicating whether define the unit of the Calibration Value. 
        /// <value>NperAdcCount</value>
        /// <value>NperMicron</value>
        /// </summary>
        CalibrationDataUnitType CalibrationDataUnit
        {
            // Changing the unit changes how ApplyCalibration and InverseCalibration interpret the
            // stored calibration value. The choices are N/AdcCount or N/μm, as given by the enum
            // descriptions.
            get; set;
        }

        /// <summary>
        /// Gets the Datetime of the last calibration
        /// </summary>
        DateTime LastCalibrationTime { get; }

        /// <summary>
        /// Gets the Datetime of the next calibration
        /// </summary>
        DateTime DueCalibrationTime { get; }

        /// <summary>
        /// Gets the days before calibration is needed
        /// </summary>
        int DaysBeforeCalibrationRequired { get; }

        /// <summary>
        /// Gets a UIElement used to set the parameters of this CalibrationData container.
        /// </summary>
        /// <returns>A UIElement with which the CalibrationData parameters like calibration or offset can be entered.</returns>
        System.Windows.UIElement GetUIElementCalibrationDataEditProperties();

        /// <summary>
        /// Calculates the force in Newton based on the adcounts of the sensor using the calibration and offset, depending on the CalibrationDataUnitType
        /// </summary>
        /// <param name="adcounts">
        /// The current adcounts output of the sensor
        /// </param>
        /// <returns>
        /// The force after applying the calibration data/<paramref name="adcounts"/>
        /// </returns>
        double ApplyCalibration(double adcounts);

        /// <summary>
        /// Calculates the adcounts of the sensor based on the force divided by the calibration and offset, depending on the CalibrationDataUnitType
        /// </summary>
        /// <param name="forceInNewton">
        /// Force to inverse calibration on. 
        /// </param>
        /// <returns>
        /// The current adcounts output of the sensor
        /// </returns>
        double InverseCalibration(double forceInNewton);

        /// <summary>
        /// Updates the calibration time of this Calibrationdata to the current time of the controller pc
        /// </summary>
        void UpdateCalibrationTime();

        /// <summary>
        /// Gets the CalibrationData class as a byte Array, can be used to Export or send the calibrationdata
        /// </summary>
        /// <returns>
        /// The current calibrationdata class in a byte array
        /// </returns>
        byte[] GetByteArrayFromCalibrationData();
    }
}
