namespace WELRORA.SharedClasses
{
    using WELRORA.CondorSigma;
    using WELRORA.MoveApi;
    using WELRORA.SharedClasses;
    using WELRORA.SigmaInterfaces;
    using System.Collections.Generic;

    /// <summary>
    /// Read-only settings that the SPC data layer and the test run consult.
    /// </summary>
    public interface ISPCDataProviderSettings : ISPCBarcodeProviderSettings
    {
        /// <summary>
        /// Gets the User (name, number, group)
        /// <para>One example of its use is to set this in the <see cref="WELRORA.CondorSigma.IMeasurement"/>.
        /// </para>
        /// </summary>
        User CurrentUser { get; }

        /// <summary>
        /// When true, form entries from the previous sample stay filled in for the next sample.
        /// </summary>
        bool AlwaysRetainLatestFormEntries { get; }

        /// <summary>
        /// Is true if we disabled the possibility to show methods that are not stored to the sensor.
        /// </summary>
        bool DisableFilterMethodsOnSensor { get; }

        bool FilterOnTester { get; }

        bool FilterOnUserGroup { get; }

        bool FormSelectsMethod { get; }

        /// <summary>
        /// Is true if the <see cref="AvailableMethodTypes"/> array contains more than one entry.
        /// </summary>
        bool EnableMethodGroups { get; }

        /// <summary>
        /// Returns a list of the LOADED methodtypes. All methods types in MethodBase that derive from MethodSPCBase
        /// should be loaded and thus returned here.
        /// </summary>
        List<IMethod> AvailableMethodTypes { get; }

        IGraphEngine GraphEngine { get; }

        IDynamicCalibrationEvaluator DynamicCalibrationEvaluator { get; }

        /// <summary>
        /// To enable the use of expressions using methodnames we need to
        /// know the names of all the methods that occur in an expression.
        /// </summary>
        ILookupMethodNameService LookupMethodNameService { get; }

        /// <summary>
        /// Nrofrecords is only in effect while LimitNrofrecords is true. The same pairing holds for
        /// NrSamples and LimitNrSamples.
        /// </summary>
        bool LimitNrofrecords { get; }

        int Nrofrecords { get; }

        bool LimitNrSamples { get; }

        int NrSamples { get; }

        string PictureDir { get; }

        bool TakePictureOfFailedMeasurements { get; }

        /// <summary>
        /// If this is on it covers every measurement, and TakePictureOfFailedMeasurements only
        /// matters when it is off.
        /// </summary>
        bool TakePictureOfAllMeasurements { get; }

        /// <summary>
        /// Determines wether the <see cref="WELRORA.UIControls.HysteresisGraph"/> show the Force to
        /// Measured Distance graph (if false) or also show the option to show the Force to Distance
        /// graph (if true).
        /// </summary>
        bool ShowAxisChoiceForHysteresisGraph { get; }

        bool EnableFootSwitch { get; }

        /// <summary>
        /// Selects PNG over JPEG, and GetPictureExtension returns the matching extension.
        /// </summary>
        bool IsPictureFormatPng { get; }

        string GetPictureExtension();

        /// <summary>
        /// Returns the jpeg quality.
        /// </summary>
        int JpegQuality { get; }

        /// <summary>
        /// Specify a (sensor, sensor position)-specific position and execution configuration of an after-test cleanup position in the graphwindow.
        /// </summary>
        /// <param name="sensorSerialNumber">Identifier serial number of a sensor.</param>
        /// <param name="vector">The cleaning position.</param>
        /// <param name="parameters">The parameters for UV exposure movement and how to execute it.</param>
        /// <returns>If true, a setting was found and the <paramref name="vector"/> and <paramref name="parameters"/> will have been initialized.</returns>
        bool GetSensorSpecificCleanPositionAndParameters(string sensorSerialNumber, out BasePELVILIAVector vector, out CleanToolProcedureParameters parameters);

        /// <summary>
        /// Returns false when the sensor has no such position, and vector is then not usable.
        /// </summary>
        bool GetSensorSpecificInitialPosition(string sensorSerialNumber, out BasePELVILIAVector vector);

        bool GetSensorSpecificUnloadPosition(string sensorSerialNumber, out BasePELVILIAVector vector);

        /// <summary>
        /// Reports all three special positions at once, so the Get calls can be skipped when one is
        /// absent.
        /// </summary>
        void GetAvailabilitySensorSpecificSpecialPositions(string sensorSerialNumber, out bool sensorHasInitialPosition, out bool sensorHasUnloadPosition, out bool sensorHasCleanPosition);

        /// <summary>
        /// When false, pressing the test button while a test is running does not abort it.
        /// </summary>
        bool PressingTestButtonWhileTestingImpliesAbort { get; }

        bool ContinueRepetitionTestWhenAborted { get; }

        bool RecordVideoOfEachTest { get; }

        /// <summary>
        /// Compress measurement files containing force time graph
        /// and vibration data
        /// (subsequent save operations are needed to get the implied behavior also for existing records).
        /// </summary>
        bool CompressMeasurementFiles { get; }

        // True means that no checking (on failure compensation parameters) is done when quick grading is enabled (such as how to exit a destructive test in case quick grading is enabled and it shows failure compensation parameters.)
        bool QuickGrading { get; }

        IExternalInputTrigger ExternalInputTrigger { get; }

        IPostMeasurementAction PostMeasurementAction { get; }

        /// <summary>
        /// A list of all added <see cref="ISPCDataExport"/> types.
        /// </summary>
        List<ISPCDataExport> AvailableExportTypes { get; }
    }
}
