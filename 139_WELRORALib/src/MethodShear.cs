using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

using WELRORA.UtilsManaged;
using WELRORA.ResultCodesCore;

namespace WELRORA.Lib
{
    /// <summary>
    /// This class holds all parameters describing how to actually perform a test including parameters needed to measure the actual result.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class MethodShear : BaseMethod
    {
        /// <summary>
        /// Most sheartest use a combination of commanded speed from linear axis (d/dt position) and reading the force from a firm connected
        /// sensor by reading the A/D-value on the RC. To compute the actual sensor conversion factor from digits to force (grams or dyne)
        /// at runtime the above mentioned force range must be set to one of the predefined values.
        /// </summary>
        public double expectedForceRange { get; set; }

        /// <summary>
        /// Rate requested from the recorder in Hz; Exec stores the rate the tester actually reports
        /// back into the measurement, which may differ from this value.
        /// </summary>
        public double sampleFrequency { get; set; }

        /// <summary>
        /// If this property is true the analog sensor amplifier series ACAM-6210-02 in shear head must have
        /// a circuit performing an offset compensation to avoid clipping at low push forces compared to
        /// the full scale range when force direction is reversed.
        /// </summary>
        public bool nullADCBeforeTest { get; set; }

        /// <summary>
        /// Number of samples averaged by the recorder's moving-average filter; the constructor sets
        /// 1, so by default each sample stands alone, while the example presets use 4.
        /// </summary>
        public int sizeMovingAverageFilter { get; set; }

        /// <summary>
        /// Distance below the current Z position at which the shear runs; Exec subtracts it from
        /// ZPos, so a larger value moves the tool further down.
        /// </summary>
        public double shearHeight { get; set; }
        public double testVelocity { get; set; }
        public double testDistance { get; set; }

        public bool EnableTouchdown { get; set; }
        public TouchdownParameters touchdownParameters { get; set; }

        public bool EnableFallback { get; set; }
        public FallbackParameters fallbackParameters { get; set; }

        public bool EnableStepback { get; set; }
        public StepbackParametersZY stepbackParameters { get; set; }

        public bool EnableNonDestructive { get; set; }
        public NonDestructiveParameters nonDestructiveParameters { get; set; }

        public SPCSettings SpcSettings { get; set; }

        /// <summary>
        /// Creates a default shear test with names "Sheartest" or "Non Destructive Sheartest"
        /// depending on the setting of nonDestructiveParameters.
        /// </summary>
        public MethodShear()
            : this(null)
        {
        }

        /// <summary>
        /// Creates a default shear test with name "name"
        /// depending on the setting of nonDestructiveParameters.
        /// </summary>
        /// <param name="name">name of the method</param>
        public MethodShear(string name)
            : base(name)
        {
            // Offset compensation is on by default so low forces in reversed direction do not
            // clip; the examples keep it on.
            nullADCBeforeTest = true;
            sizeMovingAverageFilter = 1;
            // Validate runs after the base constructor so a null name gets a default and a zero
            // tool protection limit is derived from expectedForceRange, which is still zero at
            // this point.
            Validate();
        }

        /// <summary>
        /// Execute the method on the tester and query the (simple tester's version of a) measurement object to fill 
        /// all data required by the method upon return from Machine
        /// </summary>
        /// <param name="simpleTester"></param>
        /// <param name="measurementUnit"></param>
        /// <param name="m">measurement data</param>
        /// <returns>
        /// true: test successfully completed without any error.
        /// false: otherwise.
        /// </returns>
        public override bool Exec(ISimpleTester simpleTester, IBaseMeasurementUnit measurementUnit, BaseMeasurement m)
        {
            // Base work runs first, before any motion on the tester.
            base.Exec(simpleTester, measurementUnit, m);

            WELRORA.UtilsManaged.Utils.DisplayHeader(String.Format(CultureInfo.InvariantCulture,
                "{0}.Exec('{1}')", GetType().Name, Name));

            // Without a tester nothing is moved or measured, yet the method still returns true.
            if (simpleTester != null)
            {
                bool testFailureDetected = false;
                IAxisLinear iAxisZ = simpleTester.iAxisZ;
                // Without a Z axis neither the move to shear height nor the shear can run, so the
                // test stops before InitTest touches the recorder.
                if (iAxisZ == null)
                {
                    return false;
                }

                // cast the BaseMeasurement to MeasurementForce
                MeasurementForce mForce = m as MeasurementForce;

                // get back actual sample rate at the recorder
                double samplingFrequency;
                // The recorder must be initialised before touchdown and shear, since both read
                // forces through it with this range, filter size and offset setting.
                simpleTester.InitTest(sampleFrequency, out samplingFrequency, expectedForceRange, sizeMovingAverageFilter,
                    nullADCBeforeTest);
                // write back samplingFrequency into the /WELRORAData/methods/method/sampleFrequency tag
                mForce.SamplingFrequency = samplingFrequency;

                // Z is captured before touchdown and the move to shear height, so stepback returns
                // to the height the test started from.
                double zPosToReturnTo = simpleTester.ZPos;
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "zPos to return to in case of stepback = {0:F2} [µm]",
                    1e6*zPosToReturnTo));

                double touchdownSurfacePos, touchdownEndPos;
                int touchdownSurfaceHitValue, touchdownSurfaceReleasedDiffValue;
                double touchdownHitForce, touchdownReleasedForce;
                // Touchdown runs only when it is enabled and parameters exist; either missing
                // skips it silently.
                if (EnableTouchdown && touchdownParameters != null)
                {
                    // hit the surface with the tool and move away by distance
                    if (!simpleTester.TouchDown(touchdownParameters,
                        out touchdownSurfacePos, out touchdownEndPos,
                        out touchdownSurfaceHitValue, out touchdownSurfaceReleasedDiffValue,
                        out touchdownHitForce, out touchdownReleasedForce))
                    {
                        // A failed touchdown still ends the test with the failure flag, so the
                        // tester is released before returning false.
                        testFailureDetected = true;
                        simpleTester.EndTest(testFailureDetected);
                        Trace.Flush();
                        return false;
                    }
                }

                // go to shearheight
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "moving to shearHeight = {0:F2} [µm] (from {1:F2} [µm] to {2:F2} [µm] with speed = {3:F2} [mm/s])",
                    1e6*shearHeight, 1e6*simpleTester.ZPos, 1e6*(simpleTester.ZPos-shearHeight), 1e3*testVelocity));
                // Moves down by shearHeight from the current Z, reusing the shear velocity for
                // this approach. Example: ZPos 1.0e-3 and shearHeight 0.5e-3 give a target of
                // 0.5e-3.
                iAxisZ.SetAbsPositionLinear(simpleTester.ZPos-shearHeight, testVelocity);

                // save time before actual test starts
                mForce.StartTime = DateTime.Now;

                // save pos of y at risk
                double yPosAtRisk = simpleTester.YPos;

                // shear
                int peakValue, endValue;
                double peakForce, endForce;
                List<ForceResults> listForceResults;
                List<MeasurementEvent> listMeasurementEvents;
                // Distances and velocities are passed in metres and metres per second, as the
                // trace output scales them by 1e6 to µm and 1e3 to mm/s.
                simpleTester.Shear(testDistance, testVelocity,
                    EnableFallback, fallbackParameters,
                    EnableNonDestructive, nonDestructiveParameters,
                    out peakValue, out endValue,
                    out peakForce, out endForce,
                    out listForceResults, out listMeasurementEvents
                    );
                mForce.PeakValue = peakValue;
                mForce.EndValue = endValue;
                mForce.PeakForce = peakForce;
                mForce.EndForce = endForce;
                mForce.ForceResults = listForceResults;
                mForce.MeasurementEvents = listMeasurementEvents;

                mForce.StopTime = DateTime.Now;
                // Every completed shear first gets result code index 0, "No Grading"; no grading
                // happens in this method.
                mForce.ResultCode = new ResultCode() {IndexResultCode = 0, Description = "No Grading"};

                // Stepback uses the Y position saved before the shear and the Z saved before
                // touchdown.
                if (EnableStepback && stepbackParameters != null)
                {
                    // go back a little bit in case there is a clean surface command
                    simpleTester.Stepback(yPosAtRisk, zPosToReturnTo, stepbackParameters);
                }
                // EndTest is always reached on this path with the flag still false, since only
                // touchdown can set it.
                simpleTester.EndTest(testFailureDetected);
            }
            Trace.Flush();

            return true;
        }

        /// <summary>
        /// Retrieve the actual textured user control. The parameter is needed to pass a defined owner window to message boxes.
        /// </summary>
        /// <param name="ownerWindow"></param>
        /// <returns></returns>
        public override UserControl GetUserControlMethod(Window ownerWindow, MachineParameters machineParameters)
        {
            // The control gets this method as DataContext, so its bindings edit this instance
            // directly.
            UserControl uc = new UserControlMethodShear(ownerWindow, machineParameters);
            uc.DataContext = this;
            return uc;
        }

        /// <summary>
        /// Fills defaults only where values are still unset: a null name, and a tool protection
        /// limit of exactly zero.
        /// </summary>
        private void Validate()
        {
            if (Name == null)
            {
                // The name depends on whether nonDestructiveParameters exists, not on
                // EnableNonDestructive.
                if (nonDestructiveParameters == null)
                {
                    Name = "Sheartest";
                }
                else
                {
                    Name = "Non Destructive Sheartest";
                }
            }

            if (touchdownParameters != null)
            {
                touchdownParameters.Validate();
            }

            // A limit set explicitly, as the fast test presets do, is kept; only zero is replaced.
            if (defaultToolProtectionLimit == 0)
            {
                defaultToolProtectionLimit = GetDefaultToolProtectionLimit(expectedForceRange);
            }
        }

        public override void ValidateMeasurement(BaseMeasurement m)
        {
            // A measurement that is not a MeasurementForce becomes null here and is ignored.
            ValidateMeasurement(m as MeasurementForce);
        }

        private void ValidateMeasurement(MeasurementForce m)
        {
            // Without SPC settings a measurement is never marked for statistics.
            if (m != null && SpcSettings != null)
            {
                // Both limits are inclusive. A value outside them leaves UseInStatistics untouched
                // rather than setting it false.
                if (m.Value >= SpcSettings.LowerFailLimit && m.Value <= SpcSettings.UpperFailLimit)
                {
                    m.UseInStatistics = true;
                }
            }
        }

        public override BaseSample GetSample()
        {
            return new SampleForceMeasurements(this);
        }

        public static MethodShear GetExampleMethod(string name)
        {
            // setup 2nd example
            double expectedForceRange = 20;

            // The object initializer runs after the constructor, so the constructor's Validate
            // already ran with range 0; the explicit Validate below applies to the final values.
            MethodShear method = new MethodShear
            {
                Name = (name == null) ? "Non Destructive Sheartest" : name,

                NamesUserTables = new List<string>
                {
                    "Bond",
                    "Substrate"
                },

                PreferredMeasurementUnits =
                    new List<MeasurementUnitRequirements>
                        {
                            new MeasurementUnitRequirements
                                {
                                    // The first entry asks for a sensor whose nominal force
                                    // matches the expected range of 20; the second asks for a
                                    // revolving unit with the same sensor type and an empty serial
                                    // number.
                                    PreferredSensor =
                                        new SensorRequirements
                                            {
                                                SensorType = SensorType.MosforceInlineShearWBMS,
                                                NominalForce = expectedForceRange
                                            }
                                },
                            new MeasurementUnitRequirements
                                {
                                    MuType = MeasurementUnitType.Revolving,
                                    PreferredSensor =
                                        new SensorRequirements
                                            {
                                                SensorType = SensorType.MosforceInlineShearWBMS,
                                                SerialNumber = ""
                                            }
                                }
                        },

                expectedForceRange = expectedForceRange,
                defaultToolProtectionLimit = GetDefaultToolProtectionLimit(expectedForceRange),

                sampleFrequency = 250.0,
                nullADCBeforeTest = true,
                sizeMovingAverageFilter = 4,
                shearHeight = 0.5e-3, // mm
                testVelocity = 0.5e-3, // mm/s
                testDistance = 10e-3,

                // touchdown parameters
                EnableTouchdown = true,
                touchdownParameters = TouchdownParameters.GetGeneralPurposeDefaults(),

                // fallback parameters
                EnableFallback = false,
                fallbackParameters = new FallbackParameters
                {
                    ForceDifference = 1.0,
                    OvertravelDistance = 0,
                    EnableCleanSurface = false,
                    cleanSurfaceParameters = new CleanSurfaceParameters()
                    {
                        Velocity = 2.5e-3
                    }
                },

                // retract parameters
                EnableStepback = true,
                stepbackParameters = new StepbackParametersZY()
                {
                    velocityZ = 1.0e-3,
                    velocityY = 1.0e-3
                },
                // nondestructive test settings
                EnableNonDestructive = true,
                nonDestructiveParameters = new NonDestructiveParameters
                {
                    force = 10.0,
                    holdTime = 0.0
                }
            };
            method.Validate();
            return method;
        }

        public static MethodShear GetExampleMethodShearingDipswitch()
        {
            // setup 2nd example
            double expectedForceRange = 2;
            // Unlike the other presets, this one is returned without a second Validate, so its
            // limit comes only from the initializer.
            MethodShear m = new MethodShear
            {
                Name = "Destructive Sheartest optimized for shearing a dipswitch (testing purpose)",
                PreferredMeasurementUnits =
                    new List<MeasurementUnitRequirements>
                        {
                            new MeasurementUnitRequirements
                                {
                                    PreferredSensor =
                                        new SensorRequirements
                                            {
                                                SensorType = SensorType.MosforceInlineShearWBMS,
                                                NominalForce = expectedForceRange
                                            }
                                }
                        },
                expectedForceRange = expectedForceRange,
                defaultToolProtectionLimit = GetDefaultToolProtectionLimit(expectedForceRange),

                sampleFrequency = 250.0, // Hz
                nullADCBeforeTest = true,
                sizeMovingAverageFilter = 4,
                shearHeight = 2e-3, // mm
                testVelocity = 0.25e-3, // mm/s
                testDistance = 1e-3,

                // touchdown parameters
                EnableTouchdown = true,
                touchdownParameters = new TouchdownParameters
                {
                    distanceToMoveAwayFromSurfacePriorToTouchdown = 50e-6,
                    velocityMovingFromSurfaceBeforeTouchdown = 60e-6,
                    sensitivity = 0.15789473684210525,
                    maxDistance = 2000e-6,
                    velocityMovingToSurface = 100e-6,
                    velocityMovingFromSurfaceAfterTouchdown = 200e-6
                },

                // fallback parameters
                EnableFallback = false,
                fallbackParameters = new FallbackParameters
                {
                    ForceDifference = 0.1,
                    OvertravelDistance = 0,
                    EnableCleanSurface = false,
                    cleanSurfaceParameters = new CleanSurfaceParameters()
                    {
                        Velocity = 2.5e-3
                    }
                },

                // retract parameters
                EnableStepback = true,
                stepbackParameters = new StepbackParametersZY()
                {
                    velocityZ = 1.50e-3,
                    velocityY = 1.50e-3
                },

                // nondestructive test settings
                EnableNonDestructive = false,
                nonDestructiveParameters = new NonDestructiveParameters
                {
                    force = 10.0,
                    holdTime = 0.0
                }
            };
            return m;
        }

        public static MethodShear GetFastTestSampleDestructive(string name)
        {
            // Starts from the non-destructive preset and only switches off EnableNonDestructive.
            // nonDestructiveParameters stays set, so a name still null at Validate would become
            // "Non Destructive Sheartest".
            MethodShear method = MethodShear.GetFastTestSampleNonDestructive(name);
            method.EnableNonDestructive = false;
            method.Validate();
            return method;
        }

        public static MethodShear GetFastTestSampleNonDestructive(string name)
        {
            MethodShear method = MethodShear.GetExampleMethod(name);

            method.expectedForceRange = 100;
            // Protection limit is one twentieth of the range: 100 / 20 = 5.
            method.defaultToolProtectionLimit = method.expectedForceRange/20.0;
            method.testVelocity = 0.5e-3; // mm/s
            method.testDistance = 10e-3;

            // touchdown parameters
            method.touchdownParameters.velocityMovingToSurface = 0.3e-3;

            method.Validate();
            return method;
        }
    }
}
