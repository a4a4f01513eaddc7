/*
 * Loads the machine's option sets, applies them as limits, and runs test methods.
 * GetAndCheckFunctionalityLimits fills the three option fields from their stored memory areas on
 * top of permissive defaults. It then sets hardware packages on when the hardware is detected and
 * caps axis speeds. The force and current checks, the options UI and the import handler all read
 * those same objects later, and the force-current check throws if the hardware object was never
 * set. Imports overwrite the objects in place and write them back to storage. ExecMethodBaseAsync
 * checks preconditions, runs the method between start and stop triggers, updates the test count
 * and always finishes with a fixed cleanup sequence.
 */
namespace WELRORA.CoreCondorSigma
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using MT=WELRORA.CondorSigma;
    using MV=WELRORA.MoveApi;
    using WELRORA.SharedClasses;
    using WELRORA.UtilsManaged;
    using STG=WELRORA.SigmaInterfaces;
    public sealed partial class CoreCondorSigma : Motherboard,
        ITester, IServicesForAutomation, MV.IMoveApi, STG.ITesterSupportForFindingFiducial,
        STG.ICameraControl, STG.ICameraControlBasic, STG.IMoveXY, STG.IMove, STG.IPerformActionAroundJoystick,
        STG.IResetRelativePositions, STG.IAbortable, STG.IMoveZ, MV.ILinearMoveApi, MV.ISimpleMoveApi,
        MV.ISimplePositionApi, STG.IWrapAroundJoystick, MV.IRotationalMoveApi, STG.IMoveZWithTDDetection,
        STG.IMoveApiWaferMap, ITesterSupportForEditingMethods, IFindFiducialApi, IForceMeasurements,
        STG.IForceReaderExtended, STG.IForceReader, STG.IRawForceCountReader, IGeneralControlApi,
        STG.IWrapAroundMachineBusy, STG.IRemotelyControllableBondTester, STG.ISensorController, INotifyPropertyChanged,
        STG.IWaferTableHost, ITouchdownExecution, IAtomicStepsApi, ITesterSupportForWaferLoader,
        ITesterEvents, IAbortRequestProvider,
        STG.ISupportsReportConfiguration, STG.ISupportsSanityCheck, STG.ISupportsGetOverView,
        STG.ISystemStateManager, IAnalogOutputProvider, STG.IProgressIndicator,
        ISafetyOverrideWithSlowSpeedMode, STG.IStageMover, STG.IHasRightEdgeLeadframePositions, STG.IBarcodeHost,
        WELRORA.BaseClasses.IHasMaintenanceTasks, STG.IApplyLoadProvider, WELRORA.EasyJoysticks.IJoystickPropertyProvider,
        STG.ILightController, STG.IMasterLightProvider, IFiducialSink, IEquatable<CoreCondorSigma>,
        STG.IVirtualAxesProvider, STG.IExternalMotionPlatformEventHandler, STG.ITouchdownDetectedEventHandler,
        STG.IJoystickEventHandler, STG.IPositionEventHandler, STG.IPositionEventHandler2, STG.ISafetyIssuesEventHandler,
        STG.IExceptionEventHandler, STG.IGetStagePosition, STG.IDigitalIOProvider, STG.IIOProvider
    {
        #region members defining (high) (functionality) options
        // Multiplier applied to MaxForceAllAxes before any force comparison, in both the current
        // check and SetForceLimit, so both use the same bound. With MaxForceAllAxes = 100 N the
        // accepted bound is about 122.4 N.
        private const double ForceMarginFraction = 1.2244897959183672;
        // Null until GetAndCheckFunctionalityLimits assigns it. GetUIElementOptionalFeatures skips
        // a null object. EnforceFunctionalityLimits and GetOptimalCurrentsTechnosoftMotorDrivers
        // throw UpgradeException when the software or hardware object they need is null.
        private WELRORA.SigmaOptions.LockdownImpl lockdownImpl = null;
        private WELRORA.SigmaOptions.FunctionalitySwImpl functionalitySwImpl = null;
        private WELRORA.SigmaOptions.FunctionalityHwImpl functionalityHwImpl = null;

        #endregion
        #region Properties
        #endregion
        #region Low-level functions
        // Caps each linear axis's machine and joystick maximum speed at MaxSpeedAllAxes and
        // reports one error per axis that was lowered. For example, with a cap of 0.5 m/s, a
        // machine speed of 0.8 and a joystick speed of 0.3, only the machine speed becomes 0.5,
        // and the report quotes the requested 0.8.
        private void EnforceFunctionalityLimits()
        {
            // These checks come before the empty-axes return, so a missing configuration is raised
            // even on a machine with no linear axes.
            if (functionalitySwImpl == null)
                throw new UpgradeException("Missing sw config", ApplicationErrors.OptionalConfigMissingSwConfig);
            if (functionalityHwImpl == null)
                throw new UpgradeException("Missing hw config", ApplicationErrors.OptionalConfigMissingHwConfig);
            if (LinearAxes.IsNullOrEmpty()) return;

            double newMaxSpeed = functionalityHwImpl.MaxSpeedAllAxes;
            foreach (var axis in LinearAxes)
            {
                // A new builder for each axis keeps each report to one axis; an empty builder
                // means nothing was clipped on that axis.
                var sb = new System.Text.StringBuilder();

                if (axis.MaxSpeedMachine > newMaxSpeed)
                {
                    // The requested value is written into the message before the next line
                    // overwrites it, so these two steps must stay in this order.
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Requested a speed of {0} [m/s]. ",
                        axis.MaxSpeedMachine);
                    axis.MaxSpeedMachine = newMaxSpeed;
                }

                if (axis.MaxSpeedJoystick > newMaxSpeed)
                {
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Requested a joystick speed of {0} [m/s]. ",
                        axis.MaxSpeedJoystick);

                    axis.MaxSpeedJoystick = newMaxSpeed;
                }

                if (sb.Length > 0)
                {
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "The system's max speed = {0} [m/s] ({1}-axis)",
                        newMaxSpeed, axis.AxisId);
                    // The problem goes to ReportError here instead of being thrown from this
                    // method.
                    WELRORA.UtilsManaged.Utils.ReportError(new UpgradeException(sb.ToString(), ApplicationErrors.OptionalConfigSpeedExceeded));
                }
            }
        }

        /// <summary>
        /// Enforces limitations on hardware and software options.
        /// </summary>
        public override void GetAndCheckFunctionalityLimits()
        {
            try
            {
                // Defaults are created first: an unlimited lockdown and all-options functionality.
                // Each stored area only overwrites the object it is paired with, so an area that
                // cannot be read leaves that object's defaults in effect.
                lockdownImpl = SigmaOptions.LockdownImpl.CreateUnlimited();
                functionalityHwImpl = SigmaOptions.FunctionalityHwImpl.CreateDefaultAllOptions();
                functionalitySwImpl = SigmaOptions.FunctionalitySwImpl.CreateDefaultAllOptions();
                // Pairs each option object with its memory area so one loop reads all three. The
                // entries are the same instances as the fields, so ReadXml fills the fields
                // themselves.
                var memoryAreaXmls = new[]{
					   new { XmlSerializableThing = (System.Xml.Serialization.IXmlSerializable)lockdownImpl,           memoryArea = memoryAreaLockDown },
                       new { XmlSerializableThing = (System.Xml.Serialization.IXmlSerializable)functionalityHwImpl,   memoryArea = memoryAreaFunctionalityHw },
                       new { XmlSerializableThing = (System.Xml.Serialization.IXmlSerializable)functionalitySwImpl,   memoryArea = memoryAreaFunctionalitySw },
                        };


                foreach (var xml in memoryAreaXmls)
                {
                    var memoryArea = xml.memoryArea;
                    // A separate try for each area lets a failure in one area leave the loop going
                    // for the next. An uninitialised area or malformed XML is wrapped with the
                    // area's description and handled as an expected problem; anything else goes to
                    // the general handler.
                    try
                    {
                        using (var memStream = new System.IO.MemoryStream(ReadMemoryArea(memoryArea)))
                        using (var xmlReader = System.Xml.XmlReader.Create(memStream))
                            xml.XmlSerializableThing.ReadXml(xmlReader);
                    }
                    catch (ByteDataStore.NotInitializedException ex)
                    { Utils.HandleExpectedException(new SigmaOptions.OptionsException(memoryArea.description, ex), false, false); }
                    catch (System.Xml.XmlException ex)
                    { Utils.HandleExpectedException(new SigmaOptions.OptionsException(memoryArea.description, ex), false, false); }
                    catch (Exception ex)
                    { Utils.HandleException(ex); }
                }

                // Detection can only switch a package on. A package already stored as enabled
                // stays enabled whatever the hardware check returns.
                if (!functionalityHwImpl.HighForcePackage && HardwareSuitableForHighForce())
                {
                    System.Diagnostics.Trace.WriteLine("High force hardware detected");
                    functionalityHwImpl.HighForcePackage = true;
                }

                if (!functionalityHwImpl.HighSpeedPackage && HardwareSuitableForHighSpeed())
                {
                    System.Diagnostics.Trace.WriteLine("High speed hardware detected");
                    functionalityHwImpl.HighSpeedPackage = true;
                }

                // The accuracy flag used elsewhere in the class is the inverse of the stored
                // HiAccuracy option.
                loAccuracy = !functionalityHwImpl.HiAccuracy;

                // Runs after all three areas are read and the package flags are settled, so the
                // caps use the final hardware options.
                EnforceFunctionalityLimits();

                System.Diagnostics.Trace.WriteLine(string.Format("lockdownImpl        = {0}", lockdownImpl));
                System.Diagnostics.Trace.WriteLine(string.Format("FunctionalitySwImpl = {0}", functionalitySwImpl));
                System.Diagnostics.Trace.WriteLine(string.Format("FunctionalityHwImpl = {0}", functionalityHwImpl));
            }
            catch (Exception ex)//test: several assemblies missing => ok, still works (though with default speeds/force/travel etc)
            { Utils.HandleException(ex); }
        }
        #endregion

        #region rest
        // True for a machine configured as virtual, or whenever an external motion platform object
        // has been set.
        public override bool HasExternalMotionPlatform()
        {
            return sigmaConfigurationFlags.HasFlag(TesterInterface.SigmaConfigurationFlags.VirtualSigma) ||
                externalMotionPlatform != null;
        }

        // Rejects a force beyond the margin-scaled hardware limit before the base class computes
        // driver currents. With a 100 N limit, a request of 120 N passes, while 130 N exceeds
        // 122.4 N and throws with both values in N and kgf. Because the test is strictly
        // greater-than, a force exactly equal to the bound passes.
        public override void GetOptimalCurrentsTechnosoftMotorDrivers(double expectedForce, 
            IEnumerable<MV.LinearAxis> axesThatWillbeUsed, bool forHoming,
            out double standbyCurrentX, out double runningCurrentX, out double standbyCurrentY, 
            out double runningCurrentY, out double standbyCurrentZ, out double runningCurrentZ)
        {
            if (functionalityHwImpl == null)
                throw new UpgradeException("Missing hw config", ApplicationErrors.OptionalConfigMissingHwConfig);

            double maxForce = functionalityHwImpl.MaxForceAllAxes;
            if (expectedForce > (maxForce * (ForceMarginFraction)))
            {
                string txt = string.Format(System.Globalization.CultureInfo.InvariantCulture, 
                    "The requested force is {0:F0} [N] (= {1:F0} [kgf]). " +
                    "This system's axes have a force limit of {2:F0} [N] (= {3:F0} [kgf])",
                    expectedForce, expectedForce / WELRORA.UtilsManaged.SiUnitsBase.NewtonPerKilogramForce,
                    maxForce, maxForce / WELRORA.UtilsManaged.SiUnitsBase.NewtonPerKilogramForce);

                throw new UpgradeException(txt,
                    ApplicationErrors.OptionalConfigForceExceeded);
            }

            base.GetOptimalCurrentsTechnosoftMotorDrivers(expectedForce, axesThatWillbeUsed, forHoming,
            out standbyCurrentX, out runningCurrentX, out standbyCurrentY,
            out runningCurrentY, out standbyCurrentZ, out runningCurrentZ);
        }

        // Unlike the current check, this clips instead of throwing, and it keeps the sign. With a
        // 100 N limit, -150 N becomes about -122.4 N and +50 N is left alone.
        public override void SetForceLimit(double forceLimit)
        {
            var maxForce = ForceMarginFraction * functionalityHwImpl.MaxForceAllAxes; //IMV-4956 clip

            if (Math.Abs(forceLimit) > maxForce)
            {
                double before = forceLimit;
                forceLimit = Math.Sign(forceLimit) * maxForce;
                System.Diagnostics.Trace.WriteLine(string.Format("Clipped forceLimit from {0} [N] to {1} [N]", before, forceLimit));
            }

            base.SetForceLimit(forceLimit);
        }

        // Builds a stack of group boxes, one for each option object that exists; the due-date box
        // appears only when the lockdown is in effect. The Import button is always added last and
        // wired to btnImport_Click.
        public System.Windows.UIElement GetUIElementOptionalFeatures()
        {
            var sp = new StackPanel();
            if (functionalityHwImpl != null)
            {
                var grp = new GroupBox
                {
                    Header = "Hardware upgradable",
                    Content = functionalityHwImpl.GetUIElementFunctionalityHw(false),
                };
                sp.Children.Add(grp);
            }
            if (functionalitySwImpl != null)
            {
                var grp = new GroupBox
                {
                    Header = "Software modules",
                    Content = functionalitySwImpl.GetUIElementFunctionalitySw(false),
                };
                sp.Children.Add(grp);
            }

            if ( (lockdownImpl != null) && lockdownImpl.LockdownEffective)
            {
                var grp = new GroupBox
                {
                    Header = "Due date",
                    Content = lockdownImpl.GetUIElementFunctionality(false),
                };
                sp.Children.Add(grp);
            }

            var btn = new Button
            {
                Content = "Import",
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            btn.Click += btnImport_Click;
            sp.Children.Add(btn);
            return sp;
        }

        // Picks the option type from the file name suffix, ignoring the extension, so
        // "X_Lockdown.xml" takes the lockdown branch. Only lockdown and software options can be
        // imported here; any other suffix throws. The file's signature is verified with the public
        // key under the machine resource directory's Keys folder.
        private void ImportXmlSerializableThing(string path)
        {
            string filenameExclExt = System.IO.Path.GetFileNameWithoutExtension(path);
            string publicKeyPath = System.IO.Path.Combine(((STG.IMachineParametersResourceDir)MachineParameters).ResourceDir, "Keys", "UnleashSigma.pub");
            if (filenameExclExt.EndsWith("Lockdown"))
            {
                var serializableThing = new SigmaOptions.LockdownImpl();
                WELRORA.UtilsManaged.XmlUtils.VerifySignatureDecompressImportWithPublicKey(
                    serializableThing, path, publicKeyPath);
                // The serial check comes before DeepCopy, so a file for another machine leaves
                // both the in-memory options and the stored data unchanged.
                CheckSerialNumber(serializableThing.SerialNumber);
                // Copies into the existing field object, then serialises it to its memory area so
                // the next GetAndCheckFunctionalityLimits reads the imported values.
                lockdownImpl.DeepCopy(serializableThing);
                var data = WELRORA.UtilsManaged.XmlUtils.XmlWriteWithTypeInfoToByteArray("Lockdown", lockdownImpl);
                StoreMemoryArea(memoryAreaLockDown, data);
            }
            else if (filenameExclExt.EndsWith("FunctionalitySw"))
            {
                var serializableThing = new SigmaOptions.FunctionalitySwImpl();
                WELRORA.UtilsManaged.XmlUtils.VerifySignatureDecompressImportWithPublicKey(serializableThing, path, publicKeyPath);
                CheckSerialNumber(serializableThing.SerialNumber);
                functionalitySwImpl.DeepCopy(serializableThing);
                var data = WELRORA.UtilsManaged.XmlUtils.XmlWriteWithTypeInfoToByteArray("FunctionalitySw", functionalitySwImpl);
                StoreMemoryArea(memoryAreaFunctionalitySw, data);
            }
            else
                throw new SigmaOptions.OptionsException(string.Format("Cannot import '{0}'. The filename does not end in any of the expected suffixes ('{1}', '{2}')",
                    path, "Lockdown", "FunctionalitySw"));
        }

        // Logs the operator action and asks for a file. The import then runs on a thread-pool task
        // so verification, decompression and storage do not block the UI thread. Exceptions from
        // the import reach the await and go to the catch below.
        private async void btnImport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, nameof(btnImport_Click));
            try
            {
                var dlg = new Microsoft.Win32.OpenFileDialog();
                if (dlg.ShowDialog() == true)
                {
                    string filename = dlg.FileName;
                    await System.Threading.Tasks.Task.Run(() =>
                   {
                       WELRORA.UtilsManaged45.Utils45.LogStartBackgroundTask(null, nameof(btnImport_Click));

                       ImportXmlSerializableThing(filename);

                   }).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            { Utils.HandleException(ex); }
        }

        // Uses C# string equality, which is ordinal and case-sensitive, so the serial must match
        // exactly; a null serial matches only when both are null.
        private void CheckSerialNumber(string serialNumber)
        {
            if (SerialNumber != serialNumber)
                throw new SigmaOptions.OptionsException(string.Format("Cannot import this file because it is not for this machine"));
        }

        public System.Windows.UIElement GetUIElementNoMeasurementUnitMounted(double controlwidth, double controlheight)
        {
            // Relative resource name passed with the embedded-picture directory to build the
            // unmounted-unit picture.
            var nameExclExtension = "resources/core_mu_unmounted.png";
            return CondorSigma.BaseMU.GetUIElementRepresentingMU(this.resourceDirectoryForInPackNotationEmbeddedPictures, nameExclExtension, controlwidth, controlheight);
        }

        public System.Windows.UIElement GetUIElementTesterPicture()
        {
            return new UserControlTesterPicture();
        }

        public System.Windows.UIElement GetUIElementManualControl(STG.IUserRightsEvaluator userRightsEvaluator)
        {
            // Same as the two-argument overload with the status bar hidden.
            return this.GetUIElementManualControl(userRightsEvaluator, false);
        }

        public System.Windows.UIElement GetUIElementManualControl(STG.IUserRightsEvaluator userRightsEvaluator, bool displayStatusbar)
        {
            return new UserControlCoreCondorSigma(this, displayStatusbar, userRightsEvaluator);
        }

        public System.Windows.UIElement GetUIElementTesterAxisSettings()
        {
            return new UserControlTesterAxisSettings(this);
        }

        public System.Windows.UIElement GetUIElementTesterSpecialPositions()
        {
            return new UserControlTesterSpecialPositions() { DataContext = this };
        }

        #endregion

        #region measurements

        // Takes one snapshot of process memory figures and copies all five into the bound
        // properties. It is called before and after a test so both states are visible.
        private void UpdateMemoryUsageProperties()
        {
            double workingSet, totalMemory, memUsageMBytes, privateBytes, privateBytesPeak;

            WELRORA.UtilsManaged.Utils.UpdateMemoryUsageProperties(out workingSet, out totalMemory, out memUsageMBytes, out privateBytes, out privateBytesPeak);

            WorkingSetInMByte = workingSet;
            TotalMemoryInMByte = totalMemory;
            MemUsageInMByte = memUsageMBytes;
            PrivateBytesInMByte = privateBytes;
            PrivateBytesPeakInMByte = privateBytesPeak;
        }

        /// <summary>
        ///  execute a method asynchronously
        /// </summary>
        /// <param name="method">method code</param>
        /// <param name="prelift">true for pre-lift model</param>
        /// <param name="forceGaugeCalibrationMode">true for force gauge calibration mode</param>
        /// <param name="recordFullGraph">true to record full graph</param>
        /// <returns>Measurement</returns>
        public async System.Threading.Tasks.Task<System.Tuple<bool, MT.IMeasurement>> ExecMethodAsync(MT.IMethod method, bool prelift, bool forceGaugeCalibrationMode, bool recordFullGraph)
        { return ToResultAndMeasurement(await ExecMethodBaseAsync(method, null /* evaluator */, prelift, forceGaugeCalibrationMode, recordFullGraph).ConfigureAwait(false)); }

        // This overload always runs the full test: never the prelift path, never force-gauge
        // calibration mode. It passes the caller's evaluator through to the measurement.
        public async System.Threading.Tasks.Task<System.Tuple<bool, MT.IMeasurement>> ExecMethodAsync(MT.IMethod method, STG.IEvaluator evaluator, bool recordFullGraph)
        { return ToResultAndMeasurement(await ExecMethodBaseAsync(method, evaluator, false /* prelift */, false /*forceGaugeCalibrationMode*/, recordFullGraph).ConfigureAwait(false)); }

        // The callers get whether a measurement came back beside the measurement itself.
        private static System.Tuple<bool, MT.IMeasurement> ToResultAndMeasurement(MT.IMeasurement measurement) => System.Tuple.Create(measurement != null, measurement);

        // Runs before a test and before the test count is incremented. It is skipped for sensors
        // without a serial number and during automation. Maintenance tasks run when the current
        // count is a multiple of their interval. With an interval of 50, counts 50 and 100 trigger
        // the task, and so does a count of 0, since 0 % 50 == 0.
        private void EvaluateNrOfTests(MT.ISensor sensor, ISensorSpecificInfo sensorSpecificInfo, System.Threading.CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(sensor?.SerialNumber))
                return;

            if (RunningAutomation)
                return;

            // An AllowedNrOfTests of 0 turns the tool-change warning off entirely.
            if ((sensorSpecificInfo != null) && sensorSpecificInfo.ShouldShowToolChangeWarning && (sensorSpecificInfo.AllowedNrOfTests != 0))
            {
                string txt = string.Format("Sensor '{0}' has performed {1} tests. A tool change is needed after {2} tests",
                    sensor.Name, sensorSpecificInfo.NrOfTests, sensorSpecificInfo.AllowedNrOfTests);
                // When a tool change is due, the test is blocked with an exception that automation
                // cannot resolve; otherwise the operator only gets a notification.
                if (sensorSpecificInfo.ToolChangeNeeded)
                {
                    txt += ". Change the tool and reset the tool counter";
                    throw new CoreCondorSigmaException(txt, ApplicationErrors.SensorHasBeenDisabled)
                    {
                        ShowInMessageBox = true,
                        NotResolvableInAutomation = true
                    };
                }
                else
                    Utils.ReportError(new WELRORA.UtilsManaged.SanityException(txt, WELRORA.UtilsManaged.SanityExceptionErrors.ToolChangeNotification) { ShowInMessageBox = true });
            }

            var maintenanceTasks = GetMaintenanceTasks();
            if (maintenanceTasks == null)
                return;

            // The position is saved first so the stage can return there, but it moves back only
            // when at least one task actually ran.
            var savedPos = GetPosition(false, true);
            bool anyTaskExecuted = false;
            foreach (var task in maintenanceTasks)
            {
                // An interval of 0 skips the task, which also keeps the modulo from dividing by
                // zero.
                if ((task.TestWithSensorInterval != 0) && (sensorSpecificInfo != null) && (sensorSpecificInfo.NrOfTests % task.TestWithSensorInterval == 0))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        task.Execute(this, this, cancellationToken);
                        anyTaskExecuted = true;
                    }
                    catch (MT.MaintenanceTaskException) { throw; }//these are application specific errors with relevance for the test operator    =>   propagate
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                }
            }

            if (anyTaskExecuted)
            {
                System.Diagnostics.Trace.WriteLine("Moving back to position before maintenance tasks");
                // Returns to the saved position using fly height and the current rotation z.
                this.GotoPositionWithFlyHeight(new MV.PositionWithEnabledAxes(savedPos), this.AbsPositionRmuRotation.z, true);
            }
        }

        // Checks run in order: testing enabled, stage position, then the sensor assembly's state
        // and suitability. They are outside the try, so a failed check throws without running the
        // cleanup in the finally. The prelift path only runs the method's prelift step. The full
        // path counts tests, sends triggers and completes the measurement.
        private async System.Threading.Tasks.Task<MT.IMeasurement> ExecMethodBaseAsync(MT.IMethod method, STG.IEvaluator evaluator,
            bool prelift, bool forceGaugeCalibrationMode, bool recordFullGraph)
        {
            System.Diagnostics.Trace.WriteLine(Environment.NewLine + string.Format("ExecMethod('{0}', {1})", method.Name, method.ToString()));

            if (DisableTesting)
                throw new CoreCondorSigmaException("Testing is disabled by an external signal", ApplicationErrors.TestingHasBeenDisabled);

            // Methods that move during execution may only start while the stage is in
            // MicroscopeLiveUpdate.
            if (method.MovesDuringExecution && (CurrentStagePosition != STG.StagePosition.MicroscopeLiveUpdate))
                throw new CoreCondorSigmaException(string.Format("Testing while stage is in '{0}'-position is inhibited. You may want to enable starting a test while stage is under camera position 'deep access test'",
                    WELRORA.UtilsManaged.CustomEnumTypeConverter<STG.StagePosition>.GetDescription(CurrentStagePosition)), ApplicationErrors.StageIsNotInMicroscopePosition);

            // A default token is never in the cancelled state. It is handed to the maintenance
            // tasks and the debris blow below.
            var cancellationToken = new System.Threading.CancellationToken();
            stopTestingOnExternalTrigger = false;
            UpdateMemoryUsageProperties();

            if (ResetRelativePositionsBeforeEachTest)
                ResetRelativePositions();

            // Read once so every check, the test count and the measurement completion all refer to
            // the same assembly.
            var sensorAssembly = CurrentlyActiveSensorAssembly;
            if (sensorAssembly != null)
            {
                if (sensorAssembly.Disabled)
                    throw new CoreCondorSigmaException(string.Format("Blocked testing with this '{0}'-sensor because it has been disabled", sensorAssembly.Name),
                        ApplicationErrors.SensorHasBeenDisabled);

                if (!sensorAssembly.IsValid())
                    throw new CoreCondorSigmaException(string.Format("Blocked testing with this '{0}'-sensor because it is not valid", sensorAssembly.Name),
                        ApplicationErrors.SensorHasBeenDisabled);

                if ((sensorAssembly.Sensor is MT.IShearSensor) && sensorAssembly.ClampCalibrationRequired)
                    throw new CoreCondorSigmaException(string.Format("Currently selected sensor module ('{0}') is not suitable for this test ({1}) because a clamp calibration is required",
                        sensorAssembly.Name, method.Name), ApplicationErrors.ClampCalibrationRequired);

                // The method is cast to IMethodRequiringBondTester, so it must implement that
                // interface or the cast throws.
                if (!((MT.IMethodRequiringBondTester)method).IsSensorAssemblySuitable(sensorAssembly))
                    throw new CoreCondorSigmaException(string.Format("Currently selected sensor module ('{0}') is not suitable for this test ({1})",
                        sensorAssembly.Name, method.Name), ApplicationErrors.SensorModuleNotSuitable);

                if (!sensorAssemblyLoadedCorrectly)
                    throw new CoreCondorSigmaException("Sensor assembly has not been loaded correctly (possible reasons: filter file cannot be opened)",
                        ApplicationErrors.SensorAssemblyHasNotBeenLoadedCorrectly);
            }

            MT.IMeasurement measurement = null;
            try
            {
                this.lastIndexThatShouldAtLeastBeAvailable = int.MaxValue;

                if (prelift)
                {
                    // A method without a prelift step makes this path do nothing but the cleanup.
                    // Nothing is counted and no triggers are sent.
                    if (method is MT.IRequiresPrelift mp)
                        mp.ExecPrelift(this, this.MeasurementUnit);
                }
                else
                {
                    var sensorspecificinfo = this.MachineParameters.GetSensorSpecificInfo(sensorAssembly.GetSensorSerialNumber());
                    this.EvaluateNrOfTests(sensorAssembly?.Sensor, sensorspecificinfo, cancellationToken);

                    // The stop trigger is in the finally below, so it follows every start trigger
                    // even when execution throws.
                    Motherboard.SendTriggerStartTesting(DoTriggers, new System.Threading.CancellationToken());
                    try
                    {
                        try
                        {
                            try
                            {
                                measurement = (await ((MT.IMethodRequiringBondTester)method).ExecAsync(this, this.MeasurementUnit, recordFullGraph).ConfigureAwait(false)).Item2;
                            }
                            catch (ToolProtectionLimitExceededException ex)
                            {
                                // A tool protection trip becomes an aborted measurement with no
                                // unfinished data, so the catch below only rethrows it.
                                throw new MT.PreservableAbortedMeasurementException("Error while executing '" + Name + "'", ex, null);
                            }

                            if (measurement != null)
                            {
                                // The count rises only when a measurement came back, and the same
                                // new value goes to both objects: 41 becomes 42 on the stored info
                                // and on the sensor.
                                if ((sensorspecificinfo != null) && (sensorAssembly != null))
                                    sensorAssembly.Sensor.NrOfTests = ++sensorspecificinfo.NrOfTests;

                                CompleteMeasurementDataStruct(measurement, this.MeasurementUnit, sensorAssembly, evaluator);
                            }
                            else
                            {
                                Utils.ReportProgress("Measurement finished (without result)");
                            }
                        }
                        catch (MT.PreservableAbortedMeasurementException ex)
                        {
                            // Partial data from an aborted run is still given its unit, sensor and
                            // evaluation before the exception is rethrown.
                            if (ex.UnFinishedMeasurement != null)
                                CompleteMeasurementDataStruct(ex.UnFinishedMeasurement, this.MeasurementUnit, sensorAssembly, evaluator);

                            throw;
                        }
                    }
                    finally
                    {
                        Motherboard.SendTriggerStopTesting(DoTriggers, new System.Threading.CancellationToken());
                    }
                }

                UpdateMemoryUsageProperties();
            }
            finally
            {
                // The counter numbers only the steps actually taken. In calibration mode with
                // force-gauge calibration, the traces read step 1 for null tracking and step 2 for
                // the sample frequency.
                int step = 0;

                // Tool protection limits are left as they are while calibration mode is active.
                if (!CalibrationModeActive)
                {
                    System.Diagnostics.Trace.WriteLine("Method execution " + string.Format("step {0}, set tool protection", ++step));
                    SetToolProtectionLimits(false, true, "method has finished");
                }

                System.Diagnostics.Trace.WriteLine("Method execution " + string.Format("step {0}, enable null tracking", ++step));
                this.EnableNullTracking(true);

                System.Diagnostics.Trace.WriteLine("Method execution " + string.Format("step {0}, minimize sample frequency", ++step));
                this.SetSampleFrequency(this.SampleFrequencyScreenUpdate);

                if (!forceGaugeCalibrationMode)
                {
                    System.Diagnostics.Trace.WriteLine("Method execution " + string.Format("step {0}, reducing power to the stages", ++step));
                    this.PrepareStages(0.0, null);
                }

                if (this.ApplyAirValveAfterEachMeasurement)
                {
                    System.Diagnostics.Trace.WriteLine("Method execution " + string.Format("step {0}, blow debris from tool (or surface)", ++step));

                    // The debris blow runs on the thread pool. Its errors, and a missing tool
                    // cleaner, are reported without stopping the cleanup, so OnMeasurementFinished
                    // still runs.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        WELRORA.UtilsManaged45.Utils45.LogStartBackgroundTask(this, "Blow debris from tool (or surface)", nameof(ExecMethodBaseAsync));
                        try
                        {
                            if (ToolCleaner == null)
                                Utils.ReportError(new CoreCondorSigmaException("Please enable the tool cleaner", ApplicationErrors.ToolCleanerNotDefined));
                            else
                                ToolCleaner.BlowDebrisFromSurface(DurationAirValveAfterEachMeasurement, cancellationToken);
                        }
                        catch (Exception ex) { Utils.HandleException(ex); }
                    }, cancellationToken).ConfigureAwait(false);
                }

                OnMeasurementFinished();

                Utils.ReportProgress("Method execution finished");
            }

            return measurement;
        }

        // Attaches the unit and sensor, plus the temperature compensation flag when a sensor
        // exists, then calculates before evaluating, since evaluation works on the calculated
        // results. A measurement without samples shows a message, keeps the exception on the
        // measurement, and rethrows.
        private static void CompleteMeasurementDataStruct(MT.IMeasurement measurement, in MT.IMeasurementUnit measurementUnit, in MT.ISensorAssembly sensorAssembly, in STG.IEvaluator evaluator)
        {
            ((MT.IMeasurementRequiringBondTester)measurement).MeasurementUnit = measurementUnit;
            ((MT.IMeasurementRequiringBondTester)measurement).SensorAssembly = sensorAssembly;
            if (sensorAssembly != null)
                ((MT.IMeasurementRequiringBondTester)measurement).TemperatureCompensationInEffect = sensorAssembly.TemperatureCompensationFEInEffect;

            try
            {
                measurement.Calculate(false);
                measurement.Evaluate(evaluator);
                Utils.ReportProgress(((MT.IMeasurementRequiringBondTester)measurement).Method?.TestMessage == null
                    ? "Measurement finished successfully"
                    : ((MT.IMeasurementRequiringBondTester)measurement).Method.TestMessage);
            }
            catch (MT.NoMeasurementSamplesException ex)
            {
                string txt = "The measurement does not contain any samples. This happens with a test distance of 0, or a sensitive fallback force. Power cycle the Sigma if testdistance ok and the problem remains";

                WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(txt, false);

                measurement.Ex = ex;
                throw;
            }
        }
        #endregion

        #region IAirValveDrive
        // Passes the request to the air valve implementation; without one, the problem is reported
        // instead of thrown.
        public override void ToggleAirvalve(int index)
        {
            if (AirValveImpl != null)
                AirValveImpl.Toggle(index);
            else
                WELRORA.UtilsManaged.Utils.ReportError(new IOPortNotAssignedException("No implementation for airvalve"));
        }

        // Same dispatch as ToggleAirvalve, but it sets the valve to the given state instead of
        // toggling it.
        public void ApplyAirvalve(int index, bool enable)
        {
            if (AirValveImpl != null)
                AirValveImpl.Apply(index, enable);
            else
                WELRORA.UtilsManaged.Utils.ReportError(new IOPortNotAssignedException("No implementation for vacuum"));
        }
        #endregion
    }
}
