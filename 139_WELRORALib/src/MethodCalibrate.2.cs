using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELRORA.Lib;
using WELRORA.UtilsManaged;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics;

namespace WELRORA.Lib
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MethodCalibrate : BaseMethod
    {
        #region Public parameter properties

        /// <summary>
        /// This field contains the type of analyze that was used to calculate the results
        /// </summary>
        public double expectedForceRange { get; set; }

        /// <summary>
        /// This field indicates the sample frequency (in hertz)
        /// </summary>
        public double sampleFrequency { get; set; }

        /// <summary>
        /// Null ad converter before test
        /// </summary>
        public bool nullADCBeforeTest { get; set; }

        /// <summary>
        /// Set the filtering in the ADC
        /// </summary>
        public int sizeMovingAverageFilter { get; set; }

        /// <summary>
        /// Velocity during a test (in meters per second)
        /// </summary>
        public double testVelocity { get; set; }

        /// <summary>
        /// Distance to travel during the push action (in meters)
        /// </summary>
        public double testDistance { get; set; }

        /// <summary>
        /// Stepback velocity in meters per second
        /// </summary>
        public double stepbackVelocity { get; set; }

        public MethodCalibrate() : this(null) { }
        public MethodCalibrate(string name) : base(name) { }

        #endregion

        #region BaseMethod overrides

        /// <summary>
        /// Returns false only when there is no z-axis. Without a tester nothing is measured, yet
        /// the method still returns true.
        /// </summary>
        public override bool Exec(ISimpleTester simpleTester, IBaseMeasurementUnit measurementUnit, BaseMeasurement m)
        {
            base.Exec(simpleTester, measurementUnit, m);

            Utils.DisplayHeader(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.Exec('{1}')", this.GetType().Name, this.Name));
            if (simpleTester != null)
            {
                // LiveStreaming causes timeouts on condor. Program does not seem effected by timeouts, so live streaming is disabled 
                // for a faster yield.
				bool enableLiveStreaming = false;

                // Retrieve z-axis instrument
                IAxisLinear z = simpleTester.iAxisZ;
                if (z == null)
                    return false; // this is rather serious

                // Init the measurement
                MeasurementForce mf = m as MeasurementForce; // just to be clear
                double samplingFrequency;
                // The frequency actually used by the hardware can differ from the requested one,
                // so the value reported back is what gets stored.
                simpleTester.InitTest(this.sampleFrequency, out samplingFrequency, this.expectedForceRange, this.sizeMovingAverageFilter, this.nullADCBeforeTest);
                mf.SamplingFrequency = samplingFrequency;

                // The z position is recorded before the push so that Stepback can return the head
                // to it afterwards.
                double zPos = simpleTester.ZPos;
                // The position is in metres and is logged multiplied by 1E6, that is in µm.
                Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "zPos to return to in case of stepback = {0:F2} [µm]", 1E6 * zPos));

                mf.StartTime = System.DateTime.Now;

                // Perform calibration.
                int peakValue;
                int endValue;
                double peakForce;
                double endForce;
                List<ForceResults> fResults;
                List<MeasurementEvent> mEvents;
                simpleTester.Calibrate(
                    this.testDistance,
                    this.testVelocity,
                    out peakValue,
                    out endValue,
                    out peakForce,
                    out endForce,
                    out fResults,
                    out mEvents);
                
                // Indicate results in the measurement
                mf.PeakValue = peakValue;
                mf.EndValue = endValue;
                mf.PeakForce = peakForce;
                mf.EndForce = endForce;

                mf.ForceResults = fResults;
                mf.MeasurementEvents = mEvents;

                mf.StopTime = System.DateTime.Now;

                // Calibration assigns no pass/fail grade, so index 0 is always stored.
                mf.ResultCode = new WELRORA.Lib.ResultCode()
                {
                    IndexResultCode = 0,
                    Description = "No Grading"
                };


                // Stepback home
                simpleTester.Stepback(zPos, this.stepbackVelocity);

                simpleTester.EndTest(enableLiveStreaming);
            }


            Trace.Flush();
            return true;
        }

        public override UserControl GetUserControlMethod(Window ownerWindow, MachineParameters machineParameters)
        {
            UserControl result = new UserControlMethodCalibrate(ownerWindow, machineParameters);
            result.DataContext = this;
            return result;
        }

        public override BaseSample GetSample()
        {
            return new SampleForceMeasurements(this);
        }

        #endregion

        public static MethodCalibrate GetExampleMethod(string name)
        {
            // The range is in newtons. The same value also drives the default tool protection
            // limit, so the two stay consistent.
            double ExpectedForceRange = 2 * 4.0; // N

            MethodCalibrate method = new MethodCalibrate()
            {
                Name = (name == null) ? "Calibrate" : name,
                expectedForceRange = ExpectedForceRange,
                defaultToolProtectionLimit = GetDefaultToolProtectionLimit(ExpectedForceRange),
                sampleFrequency = 50.0, // Hz
                nullADCBeforeTest = true,
                sizeMovingAverageFilter = 10,
                testVelocity = 0.5E-3, // m/s
                testDistance = 2.5E-3, // m
                stepbackVelocity = 1E-3 // m/sec
            };

            return method;
        }
    }
}
