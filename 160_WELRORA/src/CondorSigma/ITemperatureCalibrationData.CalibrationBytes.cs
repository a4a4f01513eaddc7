namespace WELRORA.CondorSigma
{
    public partial interface ITemperatureCalibrationData
    {
        /// <summary>The temperature calibration as an XML fragment in bytes, as stored with a calibration.</summary>
        byte[] GetByteArrayFromCalibrationData();
    }
}
