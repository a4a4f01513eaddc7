namespace WELRORA.SigmaInterfaces
{
    using System.ComponentModel.Composition;

    /// <summary>If the implementing class is also <see cref="IStageSwitchAction"/>, it will receive the Method <see cref="SetCalibrationReportGenerator"/> as soon 
    /// as this Module is loaded. If it is <see cref="IReceiver"/>, this method may be used to provide CalibrationReport data. Forcebench for instance loads a ForcebenchSensor capable to provide 
    /// calibration data and process it further.
    /// 
    /// By implementing this interface the class will still be instantiated upon loading of the Modules by the Extension. This happens without any 
    /// instance of this class being attached to anything (regulations, measurement cycle). This can have weird effects the first time this class is 
    /// instantiated is by this Extension, since nothing has been setup for Receiving.
    /// </summary>
    public interface IAcceptsCalibrationReportGenerator
    {
        /// <summary>
        /// Implementing classes may utilize this method to obtain an ICalibrationReportGenerator
        /// </summary>
        /// <param name="calibrationReportGenerator"></param>
        void SetCalibrationReportGenerator(ICalibrationReportGenerator calibrationReportGenerator);
    }


}
