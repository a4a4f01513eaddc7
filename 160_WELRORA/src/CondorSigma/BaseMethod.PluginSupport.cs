using System;
using System.ComponentModel.Composition;
using System.Linq;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.Shapes;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Members of BaseMethod the method plug-ins (045, 142-150) use. InheritedExport makes every
    /// method a MEF IMethod export, which the main window imports ([ImportMany] List&lt;IMethod&gt;)
    /// from the Methods\Method... directories.
    /// </summary>
    [InheritedExport(typeof(IMethod))]
    public abstract partial class BaseMethod
    {
        /// <summary>
        /// 1 mm/s in m/s.
        /// </summary>
        protected const double MilliMeterPerSecond = 1e-3;

        /// <summary>
        /// The image processing (computer vision) service the AOI method measures its pictures
        /// with; set by the main program at start-up, null when none is installed.
        /// </summary>
        public static IAOIImageprocessingInterface ImageProcessingService { get; set; }

        /// <summary>
        /// After the test the tool moves up (Z only) by MoveToolUpAfterTestDistance.
        /// </summary>
        public bool MoveToolUpAfterTest { get; set; }
        public double MoveToolUpAfterTestDistance { get; set; }

        /// <summary>
        /// Hold the force for HoldTime also after returning to the start position (creep test),
        /// when the return is part of the graph.
        /// </summary>
        public bool UseHoldTimeForCreepTest { get; set; }

        /// <summary>
        /// Pressure (tensile strength): the force divided by the area of SurfaceParameters.
        /// </summary>
        public bool MeasurePressure { get; set; }
        public IShape SurfaceParameters { get; set; }

        /// <summary>
        /// Torque: the force times ArmLength (m).
        /// </summary>
        public bool MeasureTorque { get; set; }
        public double ArmLength { get; set; }

        /// <summary>
        /// Slope of the force graph, determined with SlopeParameters.
        /// </summary>
        public bool MeasureSlope { get; set; }
        public DetermineSlope SlopeParameters { get; set; }

        /// <summary>
        /// Copy of the settings every method shares; the result definitions are copied into a new
        /// list.
        /// </summary>
        protected BaseMethod(BaseMethod source) : this()
        {
            Name = source.Name;
            Nr = source.Nr;
            TestResultDefinitions = source.TestResultDefinitions.ToList();
            SPCWarnings = source.SPCWarnings;
            Destructive = source.Destructive;
            LimitForce = source.LimitForce;
            ForceCorrelation = source.ForceCorrelation;
            NullValue = source.NullValue;
            PerformNullingBeforeTest = source.PerformNullingBeforeTest;
            CreateForceGraph = source.CreateForceGraph;
            HoldTime = source.HoldTime;
            EnableReturnToStartPosition = source.EnableReturnToStartPosition;
            ReturnToStartPositionParameters = source.ReturnToStartPositionParameters;
            EnablePeakMeasurement = source.EnablePeakMeasurement;
            EnableAverageMeasurement = source.EnableAverageMeasurement;
            MeasurementGraphSettings = source.MeasurementGraphSettings;
            MakePictureBeforeTest = source.MakePictureBeforeTest;
            MakePictureAfterTest = source.MakePictureAfterTest;
            AutoResultcode = source.AutoResultcode;
            ResultcodeGroupNr = source.ResultcodeGroupNr;
            ResultcodeIndex = source.ResultcodeIndex;
            FixedSampleSize = source.FixedSampleSize;
            SampleSize = source.SampleSize;
        }

        /// <summary>
        /// The error text for a test speed that cannot be run (zero, negative or not a number);
        /// null when the speed is fine.
        /// </summary>
        protected string validateTestSpeed(double testSpeed)
        {
            if (double.IsNaN(testSpeed) || testSpeed <= 0.0)
                return "The test speed must be larger than 0";
            return null;
        }

        /// <summary>
        /// The sensor body of a nominal force: the smallest body whose range holds it.
        /// </summary>
        public static SensorBodies Force2SensorBody(double force)
        {
            if (force <= SiUnitsBase.FromGramForce(100))
                return SensorBodies.b100gf;
            if (force <= SiUnitsBase.FromGramForce(250))
                return SensorBodies.b250gf;
            if (force <= SiUnitsBase.FromGramForce(1000))
                return SensorBodies.b1kgf;
            if (force <= SiUnitsBase.FromGramForce(10000))
                return SensorBodies.b10kgf;
            if (force <= SiUnitsBase.FromGramForce(100000))
                return SensorBodies.b100kgf;
            return SensorBodies.b200kgf;
        }
    }
}
