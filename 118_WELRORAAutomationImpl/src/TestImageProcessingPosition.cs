using System.Windows;
using WELRORA.AutomationImpl.CommandEditUserControls;
using WELRORA.UtilsManaged;

namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// Parameters for an individual move.
    /// </summary>
    public class TestImageProcessingPosition
    {
        /// <summary>
        /// Zero based index number. Number of this move.
        /// </summary>
        public int IndexNr { get; set; }

        /// <summary>
        /// First selecting which pattern. If null, then fiducial.
        /// </summary>
        public int? PatternLevel { get; set; }

        /// <summary>
        /// Second selecting position on the pattern. If null, then fiducial center will be used.
        /// </summary>
        public int? FiducialLevel { get; set; }

        /// <summary>
        /// Measurement number.
        /// </summary>
        public int MeasurementNr { get; set; }

        /// <summary>
        /// Do the test at this position or not.
        /// </summary>
        public bool PerformTest { get; set; }

        /// <summary>
        /// Select a test.
        /// </summary>
        public TestImageProcessing TestWithImageProcessing { get; set; }

        /// <summary>
        /// X distance of the test from the pattern and fiducial position.
        /// </summary>
        public double DistX { get; set; }

        /// <summary>
        /// Y distance of the test from the pattern and fiducial position.
        /// </summary>
        public double DistY { get; set; }

        /// <summary>
        /// Measured wire hook angle. Or angle between two other test lines.
        /// </summary>
        public double HookAngle { get; set; }

        /// <summary>
        /// Status message from image processing (x, y, hookAngle).
        /// </summary>
        public string ImageProcessingMessage { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public TestImageProcessingPosition()
        {
            
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="twip">TestImageProcessingPosition value to copy.</param>
        public TestImageProcessingPosition(TestImageProcessingPosition twip)
        {
            // A null source leaves every property at its default instead of throwing.
            if (twip == null) return;

            IndexNr = twip.IndexNr;
            PatternLevel = twip.PatternLevel;
            FiducialLevel = twip.FiducialLevel;
            MeasurementNr = twip.MeasurementNr;
            PerformTest = twip.PerformTest;
            TestWithImageProcessing = twip.TestWithImageProcessing;
            DistX = twip.DistX;
            DistY = twip.DistY;
            HookAngle = twip.HookAngle;
            ImageProcessingMessage = twip.ImageProcessingMessage;
        }

        /// <summary>
        /// Get a control to show the test result. Measurement result of x, y, hook angle.
        /// </summary>
        /// <returns>UIElement. Add this to the rows of the graphical representation.</returns>
        public UIElement GetImageProcessingMonitorControl()
        {
            // Each call builds a new control bound to this instance. This class raises no change
            // notifications, so the control shows the values present when it binds.
            UserControlWireDetectMonitor caip = new UserControlWireDetectMonitor(this);
            return caip;
        }
    }
}
