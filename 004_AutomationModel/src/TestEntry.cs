/*
 * Runs one measurement step of an automation sequence for the sample definition it points to.
 * Execute checks that a sample definition exists, then unspreads the tester and positions the tool
 * before ExecuteTest does the work. ExecuteTest opens a sample if needed, picks the sensor and can
 * wait for the joystick. It then repeats the method, taking pictures, counting failures, saving
 * each measurement and rolling over to a new sample when a fixed sample size is full. TakePicture
 * drives the camera and always returns the stage to the measurement position. The property setters
 * also write into static fields shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Point = System.Windows.Point;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using Path = System.IO.Path;
using Image = System.Windows.Controls.Image;
using WELRORA.UtilsManaged;
using AutomationModel.Services;
using WELRORA.UtilsManaged45;


namespace AutomationModel
{
	/// <summary>
	/// Automation entry that holds the test settings and stays serializable together with its
	/// sample definition.
	/// </summary>
	[Serializable]

	public class TestEntry : AutomationEntryWithSampleDefinition
	{		
		/// <summary>
	 	/// Get the type name of the entry.
	 	/// </summary>
	    [System.Xml.Serialization.XmlIgnore]
	    public override string TypeName
	    {
	        // The display name comes from the Resources class rather than from stored data, and
	        // the property is excluded from XML serialization.
	        get { return Resources.Test; }
	    }
		
		
		/// <summary>
		/// SupportEditAction
		/// </summary>
	    [System.Xml.Serialization.XmlIgnore]
	    public bool SupportEditAction
		{
			// Always true, so a test entry always offers an edit action.
			get { return true; }
		}
		
		private bool _SemiAutomatic;
		
		
		/// <summary>
		/// A semi automatic test is started by pressing the Test button on the joystick
		/// </summary>
		public bool SemiAutomatic
		{
			get { return _SemiAutomatic;}
			set 
			{ 
				// Like the other tracked setters, this one acts only on a real change. It updates
				// the field, copies the value into the shared static, and raises PropertyChanged.
				bool val = value;
				if (val != _SemiAutomatic)
				{
					_SemiAutomatic = val;
					LatestSemiAutomatic = val;
					OnPropertyChanged("SemiAutomatic");
				}
			}
		}
		
		
		/// <summary>
		/// Defaults to 1 so a new entry runs once. The loop in ExecuteTest runs i from 1 to Repeat,
		/// so 0 or a negative value performs no test.
		/// </summary>
		private int _Repeat = 1;
		
		/// <summary>
		/// How many times the test will be executed
		/// </summary>
		public int Repeat
		{
			get { return _Repeat;}
			set 
			{ 
				int val = value;
				if (val != _Repeat)
				{
					_Repeat = val;
					LatestRepeat = val;
					OnPropertyChanged("Repeat");
				}
			}
		}
		
		
		
		private ENPictureModes _PictureMode;
		
		
		/// <summary>
		/// Defines if a picture of the sample will be made.
		/// </summary>
		public ENPictureModes PictureMode
		{
			get { return _PictureMode;}
			set 
			{ 
				if (value != _PictureMode)
				{
					_PictureMode = value;
					LatestPictureMode = value;
					OnPropertyChanged("PictureMode");
				}
			}
		}

		
		
		/// <summary>
		/// A factor of 1 leaves results unscaled. It is passed both to the SPC fail check and to
		/// AutomationMeasurementSave.
		/// </summary>
		private double _CorrelationFactor = 1;
		
		/// <summary>
		/// Multipication factor for the corelation test results
		/// </summary>
		public double CorrelationFactor
		{
			get { return _CorrelationFactor;}
			set 
			{ 
				// Exact double comparison, so any different value, however small the difference,
				// triggers the update and notification.
				if (value != _CorrelationFactor)
				{
					_CorrelationFactor = value;
					LatestCorrelationFactor = value;
					OnPropertyChanged("CorrelationFactor");
				}
			}
		}
		
		
		/// <summary>
		/// Defaults to true and is handed to AutomationMeasurementSave as its export flag. Unlike
		/// the other settings, it is not copied into a shared static.
		/// </summary>
		private bool _export = true;
		/// <summary>
		/// To indicate whether the measurement is to export or not
		/// </summary>
		public bool Export
		{
			get
			{
				return _export;
			}
			set
			{
				if (_export != value)
				{
					_export = value;
					OnPropertyChanged("Export");
				}
			}
		}

		public TestEntry()
		{
			CommandType = 1;
		}

				
		/// <summary>
		/// Executes a test
		/// </summary>
		public override void Execute(bool safeZHeight = true)
		{
			// Without a sample definition the entry does nothing; otherwise the tester is unspread
			// and the tool positioned before the test runs.
			SampleDefinition currentSampleDefinition = GetSampleDefinition();
			if (currentSampleDefinition != null)
			{
				TesterServices.UnSpread(GetTester(), GetActiveRunSettings());
				Parent.ToolPosition(false);
				ExecuteTest(currentSampleDefinition);
			}
		}
		
		
	    /// <summary>
	    /// Builds a single Grid holding a label with the method name and a blue arrow, placed at
	    /// position.x/position.y. The position argument is read but not changed.
	    /// </summary>
	    internal override List<FrameworkElement> GetVisualisation(ref Position position, Position parentPosition)
        {
            Grid ret = new Grid();
            // Rotates by p + 180 degrees around (5,15), the arrow's base, then mirrors x about the
            // origin. With p = 0, the tip drawn at (5,0) turns to (5,30) and is then mirrored to
            // (-5,30).
            ret.RenderTransform = new TransformGroup
                {
                    Children = new TransformCollection
                        {
                            new RotateTransform(position.p + 180, 5, 15),                       
                            new ScaleTransform(-1, 1),
                        }
                };
            ret.Margin = new Thickness(position.x, position.y, 0, 0);

            var fes = new List<FrameworkElement>();
                              
            var method = GetSampleDefinition()?.Method?.MethodType;
            // TrimStart with a char array strips any leading characters from the set I, M, e, t,
            // h, o, d rather than the literal prefix. "IMethodTensile" becomes "Tensile". With no
            // sample definition or method, the label content is null.
            var label = new Label{FontSize = 15, Content = method?.Name.TrimStart("IMethod".ToCharArray())};
            ret.Children.Add(label);

            // Tag stores this entry on the arrow element.
            var arrow = new Arrow
            {
                Stroke = Brushes.Blue,
                StrokeThickness = 2,
                X1 = 5,
                X2 = 5,
                Y1 = 15,
                Y2 = 0,
                HeadHeight = 5,
                HeadWidth = 5,
                Tag = this
            };
            ret.Children.Add(arrow);

            fes.Add(ret);
            return fes;
        }

        public override UIElement GetEditControl()
        {
            // The edit control receives this entry and the same choices dictionary that Parameters
            // uses for the method name.
            return new UserControlTestParameters(this, GetChoices());
        }

        public override string ToString()
        {
            return string.Format("Test entry, {0}", Parameters());
        }

        internal string Parameters()
        {
            // When the definition number is missing or there are no choices, the name stays empty.
            // A failed TryGetValue sets it to null, which string.Format prints as empty.
            var methodName = string.Empty;
            var choices = GetChoices();
            if (this.DefinitionNr != null && choices != null)
            {
                choices.TryGetValue(this.DefinitionNr.Value, out methodName);
            }

            return string.Format("Sample definition: {0}, Semi automatic: {1}, Repeat: {2}, Picture mode: {3}, Correlation factor {4}",
                methodName, this.SemiAutomatic, this.Repeat, this.PictureMode, this.CorrelationFactor);
        }


		
		
		private void ExecuteTest(SampleDefinition currentSampleDefinition)
		{
			Utils.LogFunctionCall(this,
				Utils45.GetNameOfCallingFunction("ExecuteTest") );
			
			var runSettings = GetActiveRunSettings();
			var remoteHostParameters = runSettings.RemoteHostParameters;
			var runStorage = GetRunStorage();
			var tester = GetTester();

			// The whole test, including sample creation, is skipped in skip-test mode. With no
			// method or measurement unit it also returns silently.
			if (!runSettings.SkipTestMode)
			{
				var method = currentSampleDefinition.Method;
			    var mu = tester.MeasurementUnit;
				if (method != null && mu != null)
				{
					//Create new sample if not available already
					if (currentSampleDefinition.SampleNr == 0)
					{
                        // SampleNr 0 means no sample is open yet. If NewCurrentSample returns
                        // null, SampleNr stays 0 and measurements are tagged with sample 0.
                        var nr = runSettings.BaseControl.NewCurrentSample(method,
						        currentSampleDefinition.FormNr, 
						        currentSampleDefinition.AutoscanBarcode, 
						        currentSampleDefinition.ExternalBarcodeScanner,
						        remoteHostParameters == null ? null : remoteHostParameters.formName, 
						        remoteHostParameters == null ? null : remoteHostParameters.formKeyValuePairs, 
                                 null);
                        
					    if (nr != null)
						    currentSampleDefinition.SampleNr = nr.Value;
					}
					
					
					//Set active AutoHook Parameters if available
					var methodPull = method as IMethodPull;
					// Only a pull method with auto-hook enabled copies its parameters into the
					// run's active auto-hook parameters. This happens only when those active
					// parameters exist.
					if (methodPull != null)
					{
						var methodAutoHookParameters = methodPull.AutoHookParameters;
						if (methodAutoHookParameters != null)
						{
							if (methodAutoHookParameters.EnableAutoHook)
							{
								var activeAutoHookParameters = runSettings.ActiveAutohookParameters;
								if (activeAutoHookParameters != null)
									AutoHookParameters.Copy(methodAutoHookParameters, activeAutoHookParameters, true);
							}
						}
					}
					
					//Select correct sensor
					int? sensorPosition = TesterServices.GetSensorPosition(tester, method, runSettings, currentSampleDefinition.ForceRange);
                    // The sensor changes only when a position is returned and differs from the
                    // active one. The current position is saved first and restored after
                    // selection.
                    if (sensorPosition != null && sensorPosition != mu.PositionIndexActiveSensor)
					{
                        var position = tester.GetPosition(true);
                        TesterServices.PerformSensorSelection(tester, runSettings, sensorPosition.Value);
                        TesterServices.GotoAbsPosition(tester, position, runSettings.MaxSpeed);
					}
					
					//Wait on the joystick input
					if (SemiAutomatic)
					{
						// Any failure while waiting is logged and rethrown as a resolvable error.
						// The finally clears the user prompt whether the wait succeeds, fails or
						// is cancelled.
						try
						{
							TesterServices.WaitOnJoystickTestButton(tester, runSettings, Resources.Semi_automatic_test, true, runSettings.Cancellation);
						}
						catch(Exception exception)
						{
							Utils.HandleException(exception);
						    throw new ResolvableRunAutomationException("Error while waiting for joystick button",
						                                               AutomationApplicationErrors.ErrorWhileWaitingForJoystickButton,
						                                               exception);
						}
						finally
						{
							SetUserActionRequiredMessage("");
						}
					}
					
					
					//Make a picture before the test if requested
					string tempPicturePath = null;
					// The before-test picture goes to a fixed temporary file, renamed after the
					// first measurement. It needs an active sensor assembly.
					if (tester.CurrentlyActiveSensorAssembly != null && !runSettings.SkipTestMode)
					{
					    if (PictureMode == ENPictureModes.BeforeTest || PictureMode == ENPictureModes.BeforeAndAfter)
					    {
					        //Make a temporary name: "temp.png"
					        tempPicturePath = Path.Combine(runSettings.PicturePath, "temp.png");
					        runSettings.LogAutomationMessage = string.Format("Make picture before measurement. Picture saved as: {0}", Path.GetFileName(tempPicturePath));
					        // TakePicture handles camera errors itself and deletes the file, so
					        // the rename step later checks that the file exists.
					        TakePicture(tester, tempPicturePath, runSettings);
					    }
					}
					
					for (int i = 1; i <= Repeat; i++)
					{
					    // Garbage collection runs before every repetition, ahead of the safety
					    // check.
					    Utils.CollectGarbage();
					    string message;
						// When the tester reports it is unsafe to start, the message is shown.
						// That iteration is skipped without the inter-test wait, and the loop
						// continues.
						if (tester.VerifySafeToStartTest(out message))
						{
							if (!runSettings.SkipTestMode)
							{
								SetLogAutomationMessage(string.Format("Perform test {0}/{1} ", i, Repeat) + method.ToString().Replace(Environment.NewLine, "; ")); 
								//Execute the test
								IMeasurement measurement = null;
								try
								{
									// Any exception from the method is wrapped as a resolvable
									// error with an Unknown code, ending this entry's run.
									measurement = tester.ExecMethod(method, false);
								}
								catch (Exception exception)
								{
									ResolvableRunAutomationException runAutomationException = new ResolvableRunAutomationException(exception.Message,
										AutomationApplicationErrors.Unknown, exception);
								    throw runAutomationException;
								}					
							
								// A null measurement is neither saved nor counted, but the wait
								// between tests still happens.
								if (measurement != null)
								{
									//Start new sample if needed
									if (currentSampleDefinition.FixedSampleSize && currentSampleDefinition.LastSequenceNr >= currentSampleDefinition.SampleSize)
									{									    
									    if (currentSampleDefinition.PerformPictureRunWhenClosed)
									    {
											runSettings.BaseControl.PictureRun(currentSampleDefinition.SampleNr, runSettings.CameraPosition);
									    }
										
										runSettings.BaseControl.CloseCurrentSample(currentSampleDefinition.SampleNr);
                                        int? nr = null;
                                        nr = runSettings.BaseControl.NewCurrentSample(
											currentSampleDefinition.Method,
											currentSampleDefinition.FormNr, 
											currentSampleDefinition.AutoscanBarcode, 
											currentSampleDefinition.ExternalBarcodeScanner,
											remoteHostParameters == null ? null : remoteHostParameters.formName, 
											remoteHostParameters == null ? null : remoteHostParameters.formKeyValuePairs, 
                                            string.Empty);
										if (nr != null)
											currentSampleDefinition.SampleNr = nr.Value;
										
										currentSampleDefinition.LastSequenceNr = 0;
									}
									
									//Set measurement parameters without losing performance
									currentSampleDefinition.LastSequenceNr++;
									measurement.User = runSettings.CurrentUser;
									measurement.SampleNr = currentSampleDefinition.SampleNr;
									measurement.SequenceNr = currentSampleDefinition.LastSequenceNr;
								    // The run's Remark takes precedence; without one, the parent's
								    // current cell postfix is used, or null if there is no parent.
								    if (runSettings.Remark != null)
								        measurement.Remark = runSettings.Remark;
								    else
								        measurement.Remark = Parent?.GetCurrentCellPostfix();

									if (currentSampleDefinition.DefaultResultCodeNr != null)
										measurement.ResultcodeIndex = currentSampleDefinition.DefaultResultCodeNr.Value;
									
									// The temporary picture is moved only once, since
									// tempPicturePath becomes null. Later repetitions get no
									// before-test picture.
									if (PictureMode == ENPictureModes.BeforeTest || PictureMode == ENPictureModes.BeforeAndAfter)
									{
										if (tempPicturePath != null && System.IO.File.Exists(tempPicturePath))
										{
											string picturePath = BaseMeasurement.SuggestFileName(runSettings.PicturePath, 
												currentSampleDefinition.SampleNr, 
												currentSampleDefinition.LastSequenceNr, "png");
											
											// File.Copy without overwrite throws if a picture with
											// the suggested name already exists.
											System.IO.File.Copy(tempPicturePath, picturePath);
											System.IO.File.Delete(tempPicturePath);
											tempPicturePath = null;
											SetLogAutomationMessage(string.Format("Rename picture before measurement. Picture name:{0}.", Path.GetFileName(picturePath)));
										}
									}

									// A measurement counts as failed only when the method has SPC
									// warnings. The check applies CorrelationFactor to the
									// results.
									bool measurementFailed = false;
									var methodSpcWarnings = method.SPCWarnings;
									if (methodSpcWarnings != null)
									{
										measurementFailed = methodSpcWarnings.CheckIfValuesAreFail(measurement.TestResults, CorrelationFactor);
										if (measurementFailed)
											runStorage.TotalNrFailedMeasLastRun += 1;
									}

									//Make a picture after the test if requested
									if (PictureMode == ENPictureModes.AfterTest ||
									    PictureMode == ENPictureModes.BeforeAndAfter ||
									    (PictureMode == ENPictureModes.WhenFailed && measurementFailed)
									    )
									{
									    // The after-test picture is taken after moving back to the
									    // measurement's start position. It is named by sample and
									    // sequence number like the before-test one.
									    var picturePath = BaseMeasurement.SuggestFileName(runSettings.PicturePath, currentSampleDefinition.SampleNr, currentSampleDefinition.LastSequenceNr, "png");
									    runSettings.LogAutomationMessage = string.Format("Make picture after measurement. Measurement failed: {1}, Picture name:{0}.",
									                                                     Path.GetFileName(picturePath), measurementFailed);
										TesterServices.GotoPosition(tester, runSettings, null, measurement.StartPosition, runSettings.MaxSpeed, false, false, false, true);
										TakePicture(tester, picturePath, runSettings);
									}


									// A missing form number is saved as 0.
									var activeFormNr = 0;
									if(currentSampleDefinition.FormNr != null)
										activeFormNr = (int)currentSampleDefinition.FormNr;
									int activeMeasurementUnit;
									string activeUserName;
									GetAutomationData(out activeMeasurementUnit, out activeUserName);
                                    runSettings.BaseControl.AutomationMeasurementSave(measurement,
										CorrelationFactor, 
										activeMeasurementUnit,
										method.Nr,
										activeFormNr,
										this.Export,
										remoteHostParameters == null ? null : remoteHostParameters.formName,
										remoteHostParameters == null ? null : remoteHostParameters.formKeyValuePairs);
                                    // Every saved measurement is counted, failed or not, so the
                                    // failed total never exceeds this one for a run.
                                    runStorage.TotalNrMeasurements += 1;

									// Abort is checked only after saving, so the measurement just
									// taken is kept before the run stops.
									if (tester.AbortInProgress)
									{
										throw new ResolvableRunAutomationException("Test aborted",
                                                                                   AutomationApplicationErrors.TestAborted);
									}
								}
								
								// Waits after every executed repetition, including the last one.
								System.Threading.Thread.Sleep(TimeSpan.FromSeconds(runSettings.TimeToWaitBetweenTwoTests));
							}
							else
							{
								SetLogAutomationMessage(string.Format("Skip test {0}/{1} ", i, Repeat) + method.ToString()); 
								System.Threading.Thread.Sleep(TimeSpan.FromSeconds(runSettings.TimeToWaitBetweenTwoTests));
							}
						}
						else
						{
						    // The message box is shown through WpfControlExtensions.Invoke. Any
						    // error while showing it is only handled, so the loop goes on.
						    WpfControlExtensions.Invoke((Action)(() =>
					                                             {
																     try
																     {
						                                                 Utils.MessageBoxImpl.MessageBoxShow(null,
						                                                                                     message,
						                                                                                     MessageBoxButton.OK,
						                                                                                     MessageBoxImage.Exclamation,
						                                                                                     MessageBoxResult.OK,
						                                                                                     false);
																     }
																     catch(Exception exception)
																     {
																         Utils.HandleException(exception);
																     }
					                                             }));
						}
					}
				}
			}
		}	


        /// <summary>
        /// Shared by all instances and written by the setters of SemiAutomatic, Repeat, PictureMode
        /// and CorrelationFactor.
        /// </summary>
        private static bool LatestSemiAutomatic = false;
        private static int LatestRepeat = 1;
        private static ENPictureModes LatestPictureMode = ENPictureModes.None;
        private static double LatestCorrelationFactor = 1;


		private void TakePicture(ITester tester, string pathName, RunSettings runSettings)
		{
			// NoStage falls back to the tester's stage for pictures after measurement. The choice
			// is written back into the run settings, so later pictures use it too.
			if (runSettings.CameraPosition == StagePosition.NoStage)
				runSettings.CameraPosition = tester.StagePositionForPicturesAfterMeasurement;

			// The tester must implement ICameraControl, otherwise the cast throws. A null camera
			// ends with a non-resolvable RunAutomationException.
			ICameraApi cameraApi = ((ICameraControl)tester).CameraFromStagePosition(runSettings.CameraPosition);
			if (cameraApi == null)
			{
				throw new RunAutomationException(string.Format("Camera not available at position {0}. Please check the automation", runSettings.CameraPosition),
					AutomationApplicationErrors.NoCameraAtThisStagePosition);
			}
			else
			{
				// Any old file at the target path is removed so the new picture does not meet a
				// stale one.
				if (System.IO.File.Exists(pathName))
				{
					System.IO.File.Delete(pathName);
				}
				
				// The camera is activated only if it was inactive and deactivated afterwards only
				// in that case. Exposure is applied, then the stage moves, focuses and captures.
				// Errors delete the file and are handled, not rethrown. The finally always returns
				// the stage to Measurement at the safe Z height.
				try
				{
					cameraApi.KeepAlive = true;
					bool isActive = cameraApi.IsActive;
					if (!isActive)
						cameraApi.Activate();

					if (runSettings.CameraExposure != null)
						cameraApi.ApplyExposureParameters(runSettings.CameraExposure);

					((ICameraControlBasic)tester).ToStagePosition(runSettings.CameraPosition, runSettings.SafeZHeight);
					((ICameraControlBasic)tester).FindFocusIfConfigured(cameraApi, System.Threading.CancellationToken.None);
					cameraApi.TakePicture(pathName);

					if (!isActive)
						cameraApi.DeActivate();
					cameraApi.KeepAlive = false;
				}
				catch(Exception exception)
				{
					System.IO.File.Delete(pathName);
					pathName = null;
					Utils.HandleException(exception);
				}
				finally
				{
					((ICameraControlBasic)tester).ToStagePosition(StagePosition.Measurement, runSettings.SafeZHeight);
				}
			}
		}
	}
}
