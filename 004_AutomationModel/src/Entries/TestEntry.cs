using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using AutomationModel.Services;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Entries
{
    /// <summary>
    /// The XmlIgnore attributes keep the computed name properties and the shape model dictionary
    /// out of XML serialization, so only the field-backed properties are written as the entry's
    /// settings.
    /// </summary>
    [Serializable]
    public class TestEntry : AutomationEntryWithSampleDefinition
    {
        //due to recreation of parameter on each wire, we need latest value not in instance
        static ENPictureModes latestPictureMode = ENPictureModes.None;
        /// <summary>
        /// Being static, one value is shared by every TestEntry; the PictureMode and
        /// CorrelationFactor setters write these whenever an instance's own value changes, and the
        /// factor starts at 1 like the instance field.
        /// </summary>
        static double latestCorrelationFactor = 1;        

        #region Constructors

        /// <summary>
        /// Tags the entry with the Test command type, stored as a byte; all other settings keep
        /// their field initializers, so a new entry measures once with factor 1.0 and export on.
        /// </summary>
        public TestEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.Test;
        }

        #endregion

        #region Overriding base functions

        /// <summary>
        /// Computed from a resource string, so it is excluded from XML.
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Test; }
        }

        /// <summary>
        /// Reports that this entry type can be edited.
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        /// <summary>
        /// Sets SkipTestMode on the active run settings before delegating to the base action.
        /// ExecuteAsync and ExecuteTestAsync both test this flag, so while it stays set on those
        /// settings the unspread, the tool stage move and every measurement are skipped; nothing in
        /// this class clears it again.
        /// </summary>
        public override Task ActionAsync(IndexedAutomationEntry indexedEntry)
        {
            RunSettings settings = GetActiveRunSettings();

            settings.SkipTestMode = true;

            return base.ActionAsync(indexedEntry);
        }

        /// <summary>
        /// Returns early when there is no sample definition, or when the method's OCAP condition
        /// already holds, which is the same condition ExecuteTestAsync uses to close a sample after
        /// a saved measurement.
        /// </summary>
        public override async Task ExecuteAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true, bool error = false)
        {
            RunSettings runSettings = GetActiveRunSettings();

            SampleDefinition currentSampleDefinition = GetSampleDefinition();

            // A missing sample definition ends the step quietly, with no error raised.
            if(currentSampleDefinition == null)
            {
                return;
            }

            //Check if OCAP condition still present
            if(currentSampleDefinition.Method.OCAPConditionOkay())
            {
                return;
            }

            // With skip-test mode on, none of the unspread, movement or test steps run, and the
            // entry completes doing nothing.
            if(runSettings.SkipTestMode == false)
            {
                //How the tool is close to teh bond pad is method dependant.
                //Therefor complete unspread is done here

                //Go to tool stage position
                //Untill CT7P and CT6P support the _unSpread command it will be done with a function

                TesterServices.UnSpread(GetTester(), GetActiveRunSettings());

                // Order matters: unspread first, then move to the tool stage position, and only
                // then run the test, because ExecuteTestAsync reads the tester's current position
                // for the sensor switch and the picture taken before the test.
                Parent.ToToolStagePosition();

                //Execute Test
                await ExecuteTestAsync(currentSampleDefinition).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Prefixes the Parameters summary with the entry kind.
        /// </summary>
        public override string ToString()
        {
            return $"Test entry, {this.Parameters()}";
        }

        /// <summary>
        /// Looks DefinitionNr up in GetChoices to show the sample definition's text. When
        /// DefinitionNr is null, choices is null or the key is missing, the name comes out empty,
        /// because TryGetValue sets the out value to null on a miss and string.Format renders null
        /// as empty. For example, DefinitionNr 3 with choices {3: "Wire A"} gives "Sample
        /// definition: Wire A, Semi automatic: ...".
        /// </summary>
        internal string Parameters()
        {
            string definition = string.Empty;
            Dictionary<int, string> choices = GetChoices();

            if(DefinitionNr.HasValue && choices != null)
            {
                choices.TryGetValue(DefinitionNr.Value, out definition);
            }

            return string.Format("Sample definition: {0}, Semi automatic: {1}, Repeat: {2}, Picture mode: {3}, Correlation factor {4}",
                definition, SemiAutomatic, Repeat, PictureMode, CorrelationFactor);
        }

        #endregion

        /// <summary>
        /// Backing fields for the serializable settings; Repeat starts at 1 so a new entry measures
        /// once, the correlation factor at 1.0 and Export at true.
        /// </summary>
        int _repeat = 1;
        bool _semiAutomatic;
        ENPictureModes _pictureMode;
        double _correlationFactor = 1.0;
        bool _export = true;
        string _designation;

        #region Xml serializable

        /// <summary>
        /// This property is not a real property so no observable property could be used. This gives problems in the xml file.
        /// Because the serializer is trying to serialize an observable property witch is empty.
        /// So the name is set on the property designation. That property is a real property so that problem won't arise.
        /// We still need the shape model info for wiring purposes. The name will be set in the "_designation" property.
        /// </summary>
        [XmlIgnore]
        public IDictionary<string, byte[]> ShapeModelDictionary { get; set; }

        /// <summary>
        /// Get/set the module name as an additional property for the UI.
        /// NOTE: We keep the module name as part of the _designation !!!
        /// </summary>
        [XmlIgnore]
        public string ModuleName
        {
            // Parses the stored Designation into a (module, designation) pair and returns the
            // module part.
            get { return ModuleAndDesignationParser.GetModuleAndDesignationFromStoredDesignation(Designation).Item1; }
            set
            {
                // Rebuilds Designation from the new module and the current designation part, only
                // when the module really differs. Assigning Designation raises its own
                // notification, so listeners receive both Designation and ModuleName changes, but
                // not DesignationName.
                var currentModule = ModuleAndDesignationParser.GetModuleAndDesignationFromStoredDesignation(Designation);
                var currentDesignation = currentModule.Item2;
                if(currentModule.Item1 != value)
                {
                    Designation = ModuleAndDesignationParser.CreateStoredDesignationFromModuleAndDesignation(value, currentDesignation);
                    OnPropertyChanged("ModuleName");
                }                
            }
        }

        /// <summary>
        /// Get/set shape model designation as an additional property for the UI.
        /// We keep the module name as part of the _designation !!!
        /// </summary>
        [XmlIgnore]
        public string DesignationName
        {
            // Returns the designation part of the parsed Designation.
            get { return ModuleAndDesignationParser.GetModuleAndDesignationFromStoredDesignation(Designation).Item2; }
            set
            {
                // Keeps the current module and replaces only the designation part; as with
                // ModuleName, a real change raises both a Designation and a DesignationName
                // notification.
                var currentModule = ModuleAndDesignationParser.GetModuleAndDesignationFromStoredDesignation(Designation);
                var currentModuleName = currentModule.Item1;
                var currentDesignation = currentModule.Item2;
                if(currentDesignation != value)
                {
                    Designation = ModuleAndDesignationParser.CreateStoredDesignationFromModuleAndDesignation(currentModuleName, value);
                    OnPropertyChanged("DesignationName");
                }
            }
        }

        /// <summary>
        /// When true, ExecuteTestAsync waits for the joystick test button before taking the picture
        /// before the test and before starting the repeat loop.
        /// </summary>
        public bool SemiAutomatic
        {
            get { return this._semiAutomatic; }
            set
            {
                // Like the other setters, this raises PropertyChanged only on a real change, so
                // assigning the same value again sends no notification.
                if(this._semiAutomatic != value)
                {
                    this._semiAutomatic = value;
                    OnPropertyChanged("SemiAutomatic");
                }
            }
        }

        /// <summary>
        /// Number of passes of the test loop in ExecuteTestAsync, counted from 1 to Repeat
        /// inclusive. A value of 0 or below runs no pass at all, yet the sample opening, sensor
        /// selection, joystick wait and picture before the test still happen.
        /// </summary>
        public int Repeat
        {
            get { return _repeat; }
            set
            {
                if(_repeat != value)
                {
                    _repeat = value;
                    OnPropertyChanged("Repeat");
                }
            }
        }

        /// <summary>
        /// Chooses when ExecuteTestAsync takes pictures: BeforeTest and BeforeAndAfter take one
        /// before the repeat loop, AfterTest and BeforeAndAfter take one after each saved single
        /// measurement, and WhenFailed only after a saved single measurement that fails its SPC
        /// warnings.
        /// </summary>
        public ENPictureModes PictureMode
        {
            get { return this._pictureMode; }
            set
            {
                if(value != this._pictureMode)
                {
                    this._pictureMode = value;
                    // The shared static is written only when this instance's value changes, so
                    // assigning the value the instance already holds leaves the static as
                    // whichever instance last changed it.
                    TestEntry.latestPictureMode = value;
                    OnPropertyChanged("PictureMode");
                }
            }
        }

        /// <summary>
        /// Used in the SPC fail checks, in every measurement save and in the empty placeholder;
        /// like PictureMode it is mirrored into the static only on a change.
        /// </summary>
        public double CorrelationFactor
        {
            get { return this._correlationFactor; }
            set
            {
                if(value != this._correlationFactor)
                {
                    this._correlationFactor = value;
                    TestEntry.latestCorrelationFactor = value;
                    OnPropertyChanged("CorrelationFactor");
                }
            }
        }

        /// <summary>
        /// Passed on to both measurement save calls and to the empty placeholder save.
        /// </summary>
        public bool Export
        {
            get { return _export; }
            set
            {
                if(_export != value)
                {
                    _export = value;
                    OnPropertyChanged("Export");
                }
            }
        }

        /// <summary>
        /// Stored form that holds both module and designation name, parsed by ModuleName and
        /// DesignationName; ExecuteTestAsync writes it onto every measurement it numbers as
        /// AutomationDesignation.
        /// </summary>
        public string Designation
        {
            get { return _designation; }
            set
            {
                if(_designation != value)
                {
                    _designation = value;
                    OnPropertyChanged("Designation");
                }
            }
        }

        #endregion        

        /// <summary>
        /// Runs the method of the given sample definition Repeat times and saves every measurement
        /// it produces. Nothing happens in skip-test mode, when the method is null or when the
        /// tester has no measurement unit. startPoint and endPoint are copied only onto single
        /// measurements, not onto measurement lists.
        /// </summary>
        internal async Task ExecuteTestAsync(SampleDefinition currentSampleDefinition, Position startPoint = null, Position endPoint = null)
        {
            Utils45.LogFunctionCall(this);

            RunSettings runSettings = GetActiveRunSettings();
            RunStorage runStorage = GetRunStorage();
            ITester tester = GetTester();

            if(!runSettings.SkipTestMode)
            {
                IMethod method = currentSampleDefinition.Method;

                if(method != null)
                {
                    IMeasurementUnit measurementUnit = tester.MeasurementUnit;

                    if(null != method && measurementUnit != null)
                    {
                        // If the sample definition has no sample yet, one is opened first at its
                        // location, either coordinate of which may be null, inside the
                        // automation's wrapper for operator confirmation; without an automation
                        // object no sample is opened here.
                        if(0 == currentSampleDefinition.CountSampleNumbers())
                        {
                            Automation automation = GetAutomation();

                            if(null != automation)
                            {
                                automation.WrapAroundWaitingOnOperatorConfirmation(
                                    () =>
                                    {
                                        Tuple<int?, int?> location = currentSampleDefinition.GetLocation();
                                        AutomationServices.NewSample(currentSampleDefinition, runSettings, location?.Item1, location?.Item2);
                                    });
                            }
                        }

                        // Declared outside the repeat loop, so the combined result image of a
                        // multiple-object method is copied only once for the whole call, onto the
                        // first numbered measurement, and never on later passes.
                        bool doingTest = false;

                        int? sensorPos = null;

                        IMethodAOI methodAOI = method as IMethodAOI;

                        // Only AOI methods receive the run's cancellation token and a sensor
                        // choice based on the sample definition's force range.
                        if(null != methodAOI)
                        {
                            //deactivate abort test in case longer afterscan with scope 
                            methodAOI.SetCancelationToken(runSettings.CancellationToken);

                            //select the right sensor
                            sensorPos = TesterServices.GetSensorPosition(tester, method, runSettings, currentSampleDefinition.ForceRange);
                            // Switches sensors only when a position is returned and it differs
                            // from the active one. The current position is read first and driven
                            // back to at maximum speed after the switch, so the test runs where
                            // the tester stood before the selection.
                            if(sensorPos.HasValue && sensorPos != measurementUnit.PositionIndexActiveSensor)
                            {
                                //store current position as a test position
                                Position currentPosition = tester.GetPosition(true, true);

                                TesterServices.PerformSensorSelection(tester, runSettings, sensorPos.Value);
                                TesterServices.GotoAbsPosition(tester, currentPosition, runSettings.MaxSpeed);
                            }
                        }

                        // Non-null only for an AOI method flagged MultipleObjects that also
                        // implements IMethodMultiMeasurement; it selects the list-returning
                        // execution and the batch save below.
                        var multiMeasurMethod = (methodAOI != null && methodAOI.MultipleObjects) ? method as IMethodMultiMeasurement : null;

                        if (SemiAutomatic)
                        {
                            try
                            {
                                // Any failure while waiting, a cancellation included, is logged
                                // and rethrown as a resolvable automation error; the finally block
                                // clears the operator prompt whether or not the button was
                                // pressed.
                                TesterServices.WaitOnJoystickTestButton(tester, runSettings, $"{Resources.Semi_automatic_test}", true, cancellationToken: runSettings.CancellationToken);
                            }
                            catch (Exception ex)
                            {
                                Utils.HandleException(ex);
                                throw new ResolvableRunAutomationException("Error while waiting for joystick button", AutomationApplicationErrors.ErrorWhileWaitingForJoystickButton, ex);
                            }
                            finally
                            {
                                SetUserActionRequiredMessage(string.Empty);
                            }
                        }

                        // Captured before the test for the picture taken before it; for pictures
                        // after a measurement it is replaced by the method's own picture position
                        // unless the touchdown provider measures the clamp distance.
                        Position positionForPicture = tester.GetPosition(true, true);
                        string pictureFileName = null;
                        //make a picture before test
                        if((null != tester.CurrentlyActiveSensorAssembly) && !runSettings.SkipTestMode && (this.PictureMode == ENPictureModes.BeforeTest || this.PictureMode == ENPictureModes.BeforeAndAfter))
                        {
                            // The picture taken before the test goes into a temporary file named
                            // temp plus the measurement picture extension in the picture folder;
                            // it is renamed to the measurement's file name after the first
                            // successful single save.
                            pictureFileName = Path.Combine(runSettings.PicturePath, $"temp{runSettings.MeasurementPictureExtension}");
                            runSettings.LogAutomationMessage = $"Make picture before measurement. Picture saved as: {Path.GetFileName(pictureFileName)}";
                            await TakePictureDuringAutomationService.TakePictureAsync(tester, pictureFileName, runSettings, positionForPicture).ConfigureAwait(false);
                        }

                        //Get Test data
                        GetAutomationData(out int automationListId, out string machineName);

                        //Test it
                        for (int loopsTest = 1; loopsTest <= this.Repeat; loopsTest++)
                        {
                            // Each pass begins with a garbage collection.
                            Utils.CollectGarbage();

                            // If the tester refuses to start a test, the run stops with the
                            // tester's message as a resolvable TestAborted error.
                            if(!tester.VerifySafeToStartTest(out string message))
                            {
                                throw new ResolvableRunAutomationException(message, AutomationApplicationErrors.TestAborted);
                            }

                            //Not executing the test
                            if(runSettings.SkipTestMode)
                            {
                                // SkipTestMode is read again on each pass, so if it becomes set
                                // during the loop the remaining passes only log a skip.
                                SetLogAutomationMessage($"Skip test {loopsTest}/{Repeat} {method.ToString()}");

                                continue;
                            }

                            // Newlines in the method's description are replaced by "; " so the log
                            // entry stays on one line.
                            SetLogAutomationMessage($"Perform test {loopsTest}/{Repeat} {method.ToString().Replace(Environment.NewLine, "; ")}");

                            // Both holders are declared per pass and start null each time: result
                            // carries the single (flag, measurement) outcome, results the list
                            // from a multiple-object method.
                            Tuple<bool, IMeasurement> result = null;
                            List<IMeasurement> results = null;
                            // Set true only after execution returns without throwing, and the
                            // single-measurement store below requires it to be true.
                            bool testExceptionOccured = false;

                            try
                            {
                                if(null != multiMeasurMethod)
                                {
                                    // A multiple-object method returns a list of measurements
                                    // instead of the (flag, measurement) pair.
                                    results = await multiMeasurMethod.ExecAsync(tester: tester, measurementUnit: tester.MeasurementUnit).ConfigureAwait(false);

                                    IMethodWithCustomMeasurementParameters methodWithCustomMeasurementParameters = multiMeasurMethod as IMethodWithCustomMeasurementParameters;
                                    // Measurements are evaluated here only for methods with custom
                                    // measurement parameters and only when the run settings
                                    // provide an evaluator; list items that are not AOI
                                    // measurements are passed over.
                                    if(null != methodWithCustomMeasurementParameters)
                                    {
                                        //we need to evaluate the measurements before copying the files
                                        IEvaluator evaluator = runSettings.Evaluator;
                                        if(null != evaluator)
                                        {
                                            foreach(var measurement in results)
                                            {
                                                if(measurement is IMeasurementAOI measAOI)
                                                {
                                                    measAOI.Evaluate(evaluator);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //We need to show the custom AH properties
                                    IMethodAutoHook methodAutoHook = method as IMethodAutoHook;

                                    // The test's own auto-hook parameters are saved into a new
                                    // object, overwritten with the run's active parameters for
                                    // this execution, and copied back afterwards so the stored
                                    // method keeps its settings; Copy takes the destination first.
                                    if(null != methodAutoHook)
                                    {
                                        AutoHookParameters oldCustomAutoHookParameters = new AutoHookParameters();
                                        AutoHookParameters testAutoHookParameters = methodAutoHook.AutoHookParameters;
                                        AutoHookParameters currentAutoHookParameters = runSettings.ActiveAutohookParameters;

                                        //Copy old custom AH properties to variable for later use
                                        AutoHookParameters.Copy(oldCustomAutoHookParameters, testAutoHookParameters);

                                        //Set custom AH properties in the test
                                        AutoHookParameters.Copy(testAutoHookParameters, currentAutoHookParameters);

                                        result = await tester.ExecMethodAsync(method, runSettings.Evaluator, false).ConfigureAwait(false);

                                        //Copy old custom AH properties back in the test
                                        AutoHookParameters.Copy(testAutoHookParameters, oldCustomAutoHookParameters);
                                        oldCustomAutoHookParameters = null;
                                        testAutoHookParameters = null;
                                        currentAutoHookParameters = null;
                                    }
                                    else
                                    {
                                        // Methods without auto-hook parameters are executed
                                        // directly with the run's evaluator.
                                        result = await tester.ExecMethodAsync(method, runSettings.Evaluator, false).ConfigureAwait(false);
                                    }
                                }

                                // Reached only when execution did not throw; the name is used as
                                // it stands, and its true value is what lets the
                                // single-measurement branch below store result.
                                testExceptionOccured = true;

                                // If the run has a substrate map, its bins are counted for the
                                // current cell and matrix postfix after every executed test,
                                // before any measurement is checked or saved.
                                runSettings.SubstrateMapToAutomation?.CountBins(Parent.GetCurrentCellAndMatrixPostfix());
                            }
                            catch(OperationCanceledException ex)
                            {
                                // Cancellation is wrapped as a plain RunAutomationException with
                                // OperatorCancelRequested, not as a resolvable one.
                                throw new RunAutomationException("Cancellation requested while executing a test", AutomationApplicationErrors.OperatorCancelRequested, ex);
                            }
                            catch(WELRORAApplicationException ex)
                            {
                                // Application errors flagged NotResolvableInAutomation are
                                // rethrown unchanged, keeping their stack trace; every other
                                // application error becomes a resolvable Unknown error, and
                                // exceptions of other types pass through as they are.
                                if(ex.NotResolvableInAutomation)
                                {
                                    testExceptionOccured = true;
                                    throw;
                                }

                                throw new ResolvableRunAutomationException("Error while executing a test", AutomationApplicationErrors.Unknown, ex);
                            }
                            finally
                            {
                                //For some methods, for example AutoHook, we do not have a measurement when execute fails internally and handles it
                                if ((null == multiMeasurMethod) && (null != result && result.Item1 == false && result.Item2 == null && GetAutomation().EnableMeasurementPlaceHolder))
                                {
                                    //Always add a placeholder, we must be complete !!!!
                                    TesterServices.SaveEmptyMeasurementPlaceHolder(this, currentSampleDefinition, tester, runSettings, runStorage, this.Designation, this.CorrelationFactor, this.Export);
                                }
                            }


                            //Execution is done are we still OK?
                            int sequencesToMeasure = 1;
                            // sequencesToMeasure is how many sequence numbers this pass will use:
                            // 1 for a single measurement, otherwise the list size, which is 0 for
                            // an empty list.
                            if(null != results)
                            {
                                //We have multiple results for one run
                                sequencesToMeasure = results.Count;
                            }

                            // With a fixed sample size, the sample is closed and a new one opened
                            // when the upcoming measurements would overflow it, so they are
                            // numbered in the new sample. Example: SampleSize 5 at current
                            // sequence 4 with one measurement gives 5, not above 5, so it stays;
                            // at sequence 5 it gives 6 and moves to a new sample; a batch of 3 at
                            // sequence 3 also moves on (6 > 5).
                            if((currentSampleDefinition.FixedSampleSize) &&
                                (currentSampleDefinition.CurrentSequenceNrForSampleNr(currentSampleDefinition.GetCurrentSampleNr()) + sequencesToMeasure > currentSampleDefinition.SampleSize))
                            {
                                //New sample if current sample size fills up as a result of the upcoming measurement operation
                                await AutomationServices.CloseSampleAsync(currentSampleDefinition, runSettings, tester, automationListId, currentSampleDefinition.HasLocation()).ConfigureAwait(false);

                                // A cancel request raised while closing ends the repeat loop
                                // before a new sample is opened.
                                if(runSettings.CancelAutomation())
                                {
                                    break;
                                }

                                Automation automation = GetAutomation();
                                if(null != automation)
                                {
                                    automation.WrapAroundWaitingOnOperatorConfirmation(
                                        () =>
                                        {
                                            Tuple<int?, int?> location = currentSampleDefinition.GetLocation();
                                            AutomationServices.NewSample(currentSampleDefinition, runSettings, location?.Item1, location?.Item2);
                                        });
                                }
                            }


                            // The sensor assembly, SPC warnings and methodFailed are fixed per
                            // pass and shared by both storing branches; methodFailed stays false
                            // for multiple results.
                            ISensorAssembly tempMeasUnit = tester.CurrentlyActiveSensorAssembly;

                            SPCWarnings warning = method.SPCWarnings;

                            bool methodFailed = false;

                            //Store measurement
                            if(null != results)
                            {
                                // For multiple results, a cancel request ends the repeat loop
                                // before any measurement is numbered.
                                if(runSettings.CancelAutomation())
                                {
                                    break;
                                }

                                //measurement returns multiple results. Save results here and
                                //use a part of the automation method to create measurements to save here

                                if(PictureMode == ENPictureModes.BeforeTest || PictureMode == ENPictureModes.BeforeAndAfter)
                                {
                                    // Pictures taken before the test are not matched to individual
                                    // measurements of a list, so only a log message is written
                                    // here.
                                    SetLogAutomationMessage($"Picture mode not supported for the method with the name [{method.Name}] that has multiple measurements as a result.");
                                }

                                if(results.Count > 0)
                                {
                                    foreach(var measurementTemp in results)
                                    {
                                        // This break leaves only the foreach; the cancel check
                                        // before the batch save then ends the repeat loop.
                                        if (runSettings.CancelAutomation())
                                        {
                                            break;
                                        }

                                        // The current sample's sequence counter is incremented
                                        // before it is read back, so each measurement in the list
                                        // receives its own successive sequence number.
                                        currentSampleDefinition.IncrementLastSequenceNumberForSampleNr(currentSampleDefinition.GetCurrentSampleNr());

                                        measurementTemp.User = runSettings.CurrentUser;
                                        measurementTemp.SampleNr = currentSampleDefinition.GetCurrentSampleNr();
                                        measurementTemp.SequenceNr = currentSampleDefinition.CurrentSequenceNrForSampleNr(measurementTemp.SampleNr);
                                        measurementTemp.SensorAssembly = tempMeasUnit;
                                        measurementTemp.Remark = runSettings.Remark;
                                        measurementTemp.AutomationDesignation = this.Designation;

                                        //Copy the image data
                                        if (null != multiMeasurMethod)
                                        {
                                            IMethodAOI tempMethodAOI = multiMeasurMethod as IMethodAOI;
                                            if ((null != tempMethodAOI) && tempMethodAOI.MultipleObjects && (!doingTest)) //copy the image result of the method only once
                                            {
                                                //Copy the method images
                                                tempMethodAOI.CopyResultImage(runSettings.PicturePath, measurementTemp.SampleNr, measurementTemp.SequenceNr);
                                                doingTest = true; //don't copy it a second time
                                            }
                                        }

                                        if(null != warning)
                                        {
                                            // Each list measurement that fails the SPC warnings,
                                            // judged with this entry's correlation factor, adds
                                            // one to the run's failed count.
                                            if(warning.CheckIfValuesAreFail(measurementTemp.TestResults, this.CorrelationFactor))
                                            {
                                                runStorage.TotalNrFailedMeasLastRun++;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (testExceptionOccured && (null != result) && (result.Item1 == false) && (null != result.Item2))
                            {
                                // A single result is prepared only when execution returned
                                // normally with a false flag and a measurement.
                                IMeasurement measurementSingle = result.Item2;

                                if(null != measurementSingle)
                                {
                                    // Here the counter is incremented before the cancel check, and
                                    // a break at this point leaves the whole repeat loop, not only
                                    // this branch.
                                    currentSampleDefinition.IncrementLastSequenceNumberForSampleNr(currentSampleDefinition.GetCurrentSampleNr());

                                    if (runSettings.CancelAutomation())
                                    {
                                        break;
                                    }

                                    //Measurement returns one object
                                    //Use normal measurement save method here
                                    measurementSingle.User = runSettings.CurrentUser;
                                    measurementSingle.SampleNr = currentSampleDefinition.GetCurrentSampleNr();
                                    measurementSingle.SequenceNr = currentSampleDefinition.CurrentSequenceNrForSampleNr(measurementSingle.SampleNr);
                                    measurementSingle.SensorAssembly = tempMeasUnit;
                                    measurementSingle.Remark = runSettings.Remark;
                                    measurementSingle.AutomationDesignation = this.Designation;
                                    // Only single measurements carry the start and end points
                                    // passed into ExecuteTestAsync.
                                    measurementSingle.StartPoint = startPoint;
                                    measurementSingle.EndPoint = endPoint;

                                    //Copy the image data
                                    IMethodAOI tempMethodAOI = method as IMethodAOI;
                                    // For AOI methods the result image is copied under this
                                    // measurement's sample and sequence numbers on every pass.
                                    if(null != tempMethodAOI)
                                    {
                                        //Copy the method images
                                        tempMethodAOI.CopyResultImage(runSettings.PicturePath, measurementSingle.SampleNr, measurementSingle.SequenceNr);
                                    }
                                    
                                    if(null != warning)
                                    {
                                        // The outcome is kept in methodFailed for the WhenFailed
                                        // picture decision after saving.
                                        methodFailed = warning.CheckIfValuesAreFail(measurementSingle.TestResults, this.CorrelationFactor);
                                        if(methodFailed)
                                        {
                                            runStorage.TotalNrFailedMeasLastRun++;
                                        }
                                    }

                                    // When the sample definition has a default result code, it is
                                    // assigned as the measurement's result code index.
                                    if (currentSampleDefinition.DefaultResultCodeNr != null)
                                    {
                                        measurementSingle.ResultcodeIndex = currentSampleDefinition.DefaultResultCodeNr.Value;
                                    }

                                    if (runSettings.CancelAutomation())
                                    {
                                        break;
                                    }
                                }
                            }


                            // results is only non-null on the multiple-object path; an empty list
                            // falls through to the else branch, where result is null, so nothing
                            // is saved.
                            if((null != results) && (results.Count > 0))
                            {
                                //Automation method emitted multiple measurements. Store them in a special way
                                if(runSettings.CancelAutomation())
                                {
                                    break;
                                }

                                // Waits one second before every batch save, whereas the single
                                // path waits only on sequence number 1.
                                await Task.Delay(1000).ConfigureAwait(false);
                                // The whole list is saved in one call with the list id, run
                                // number, export flag and a filter postfix built from the current
                                // cell and matrix, and the run total then grows by the list size.
                                runSettings.BaseControl.AutomationMeasurementSave(results,
                                                                                this.CorrelationFactor,
                                                                                automationListId,
                                                                                runStorage.RunNr,
                                                                                this.Export,
                                                                                MatrixEntry.CreateFilterPostFix(Parent.GetCurrentCellAndMatrixPostfix()));
                                runStorage.TotalNrMeasurements += results.Count;

                                // A multiple-object AOI method closes its current sample after
                                // each saved batch, whatever its fill level.
                                if(methodAOI != null && methodAOI.MultipleObjects)
                                {
                                    await AutomationServices.CloseSampleAsync(currentSampleDefinition, runSettings, tester, automationListId, currentSampleDefinition.HasLocation()).ConfigureAwait(false);
                                }
                            }
                            else
                            {
                                //Automation method performed single measurement. Store it into a measurement file
                                IMeasurement measurementSingle = result?.Item2;

                                // The single save runs whenever this pass left a measurement in
                                // result.
                                if (null != measurementSingle)
                                {
                                    if(measurementSingle.SequenceNr == 1)
                                    {
                                        // Added delay for a reported timing issue
                                        await Task.Delay(1000).ConfigureAwait(false);
                                    }

                                    IMethodWithAutoReplace methodWithAutoReplace;
                                    // The save returns the stored SPC measurement and a saved
                                    // state; only Saved leads on to pictures, counting and the
                                    // OCAP check.
                                    Tuple<ISPCMeasurement, ENMeasurementSavedStates> savedMeasurementState = runSettings.BaseControl.AutomationMeasurementSave(measurementSingle,
                                                                                                    this.CorrelationFactor,
                                                                                                    automationListId,
                                                                                                    runStorage.RunNr, this.Export,
                                                                                                    MatrixEntry.CreateFilterPostFix(Parent.GetCurrentCellAndMatrixPostfix()));
                                    if(savedMeasurementState.Item2 == ENMeasurementSavedStates.Saved)
                                    {
                                        // The temporary picture is copied to the measurement's
                                        // file name and deleted; clearing pictureFileName means
                                        // only the first saved measurement of the call receives
                                        // it, as the picture is taken once before the loop.
                                        if((PictureMode == ENPictureModes.BeforeTest || PictureMode == ENPictureModes.BeforeAndAfter) && !String.IsNullOrEmpty(pictureFileName)) //beforeTest picture is saved - find object and rename it
                                        {
                                            string nameOfMeasurement = runSettings.BaseControl.GetMeasurementFileNameWithAdditionalInfo(currentSampleDefinition.GetCurrentSampleNr(), currentSampleDefinition.CurrentSequenceNrForSampleNr(currentSampleDefinition.GetCurrentSampleNr()));

                                            if(!string.IsNullOrEmpty(nameOfMeasurement))
                                            {
                                                // File.Copy without the overwrite argument throws an
                                                // IOException if the target file already exists.
                                                File.Copy(pictureFileName, nameOfMeasurement);
                                                File.Delete(pictureFileName);
                                                pictureFileName = null;
                                                SetLogAutomationMessage($"Rename picture before measurement. Picture name:{Path.GetFileName(nameOfMeasurement)}.");
                                            }
                                        }

                                        // A picture after the measurement is taken for AfterTest
                                        // and BeforeAndAfter on every saved single measurement,
                                        // and for WhenFailed only when the SPC check above flagged
                                        // it.
                                        if (this.PictureMode == ENPictureModes.AfterTest || this.PictureMode == ENPictureModes.BeforeAndAfter || (this.PictureMode == ENPictureModes.WhenFailed && methodFailed))
                                        {
                                            pictureFileName = runSettings.BaseControl.GetMeasurementFileNameWithAdditionalInfo(currentSampleDefinition.GetCurrentSampleNr(), currentSampleDefinition.CurrentSequenceNrForSampleNr(currentSampleDefinition.GetCurrentSampleNr()));

                                            if (!string.IsNullOrEmpty(pictureFileName))
                                            {
                                                runSettings.LogAutomationMessage = $"Make picture after measurement. Measurement failed: {methodFailed}, Picture name:{Path.GetFileName(pictureFileName)}.";
                                                // Unless the touchdown provider measures the clamp
                                                // distance, the method derives the picture position
                                                // from the measurement, and that position then also
                                                // stays in positionForPicture for later passes.
                                                if (!tester.MeasurementUnit.TouchdownProviderMeasuresClampDistance)
                                                {
                                                    positionForPicture = method.GetPositionForMakingPicture(measurementSingle, tester.HeadMovesWithXAxis);
                                                }
                                                await TakePictureDuringAutomationService.TakePictureAsync(tester, pictureFileName, runSettings, positionForPicture).ConfigureAwait(false);

                                                //we will block if the picture is not completely stored.
                                                //We must prevent writing the run master with out this picture.
                                                PauseIfRequested();
                                                pictureFileName = null;
                                            }
                                        }

                                        // Only measurements that were actually saved count towards
                                        // the run total.
                                        runStorage.TotalNrMeasurements++;

                                        // When the OCAP condition holds after this measurement the
                                        // sample is closed at once; ExecuteAsync checks the same
                                        // condition before starting and then returns early.
                                        if(method.OCAPConditionOkay())
                                        {
                                            await AutomationServices.CloseSampleAsync(currentSampleDefinition, runSettings, tester, automationListId, currentSampleDefinition.HasLocation()).ConfigureAwait(false);

                                            if(runSettings.CancelAutomation())
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else if(savedMeasurementState.Item2 == ENMeasurementSavedStates.NotSaved && currentSampleDefinition.CountSampleNumbers() > 0)
                                    {
                                        // A NotSaved result with existing sample numbers takes
                                        // back the sequence number claimed above, so the next
                                        // measurement reuses it; any other state leaves the
                                        // counter as it is.
                                        currentSampleDefinition.DecrementLastSequenceNumberForSampleNr(currentSampleDefinition.GetCurrentSampleNr());
                                    }

                                    //If the abort is requested we wait for the next command. Some methods can issue this command and otherwise the message will followup.
                                    if(tester.AbortInProgress)
                                    {
                                        // This check sits before auto-replacement, so an abort in
                                        // progress skips the replacement.
                                        throw new ResolvableRunAutomationException("Test aborted", AutomationApplicationErrors.TestAborted);
                                    }

                                    // Auto-replacement runs after each single measurement that
                                    // gets this far, for methods that implement
                                    // IMethodWithAutoReplace.
                                    methodWithAutoReplace = method as IMethodWithAutoReplace;

                                    //execute autoreplacement
                                    methodWithAutoReplace?.PerformAutoReplace(tester);
                                }
                            }

                            //If the abort is requested we wait for the next command. Some methods can issue this command and otherwise the message will followup.
                            if(tester.AbortInProgress)
                            {
                                // Repeated at the end of every pass, which also covers the
                                // multiple-result path that has no abort check of its own.
                                throw new ResolvableRunAutomationException("Test aborted", AutomationApplicationErrors.TestAborted);
                            }

                            // A cancel request ends the loop once the current pass has been fully
                            // stored.
                            if (runSettings.CancelAutomation())
                            {
                                break;
                            }

                            result = null;
                            results = null;
                        }
                    }
                }
            }
        }
    }
}
