namespace WELRORA.FrontEnd
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Microsoft.Win32;
    using WELRORA.SigmaInterfaces;
    using WELRORA.MeasurementUnitInterface;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    /// <summary>
    /// Display control that will let the operator read and program the registers on the ADC FrontEnd
    /// </summary>
    internal partial class UserControlADCFrontEnd : UserControl, IDisposable
    {
        private ADCFrontEndEeprom eeprom;
        private ADCFrontEndEeprom defaultEeprom;
        private ADCFrontEnd adcFrontEnd;
        private IFrontEndCommunicator frontEndCommunicator;
        private IImageStoreForFrontEndData imageStore;
        private UserControlFrontEndSchematicDiagram userControlFrontEndSchematicDiagram;
        private INameProviderFrontEnd nameProviderFrontEnd;
        private IMachineParametersSensors machineParameters;

        /// <summary>
        /// Constructor - basic initialization
        /// </summary>
        public UserControlADCFrontEnd()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Set all necessary data
        /// </summary>
        /// <param name="eeprom">as read from the subsystem</param>
        /// <param name="defaultEeprom">as desired (defaults)</param>
        /// <param name="frontEndCommunicator">The object used for frontend communication</param>
        /// <param name="imageStore">Where to store the frontend register settings</param>
        /// <param name="forceReader">The object we need in order to read the load cell (for driver FE startup functionality)</param>
        /// <param name="applyLoadProvider">Passed on to the schematic diagram</param>
        /// <param name="nameProviderFrontEnd">Who can provide useful names for this?</param>
        /// <param name="machineParameters">Sensor directory region</param>
        /// <param name="frontEndEditorParameters">Necessary to pick the schematic diagram that matches this frontend</param>
        public UserControlADCFrontEnd(
            ADCFrontEndEeprom eeprom,
            ADCFrontEndEeprom defaultEeprom,
            IFrontEndCommunicator frontEndCommunicator,
            IImageStoreForFrontEndData imageStore,
            IForceReader forceReader,
            IApplyLoadProvider applyLoadProvider,
            INameProviderFrontEnd nameProviderFrontEnd,
            IMachineParametersSensors machineParameters,
            FrontEndEditorParameters frontEndEditorParameters)
            : this()
        {
            this.eeprom = eeprom;
            this.defaultEeprom = defaultEeprom;
            this.adcFrontEnd = new ADCFrontEnd();
            this.imageStore = imageStore;
            this.nameProviderFrontEnd = nameProviderFrontEnd;
            this.machineParameters = machineParameters;
            // Register controls bind to adcFrontEnd, while the temperature compensation panel
            // binds to the eeprom model instead.
            this.DataContext = this.adcFrontEnd;

            this.frontEndCommunicator = frontEndCommunicator;

            if (frontEndCommunicator == null)
            {
                System.Diagnostics.Trace.WriteLine("frontEndCommunicator = null");
            }

            this.uiElementFETemperatureCompensation.DataContext = eeprom;

            if (this.tabControlFrontEnd.Style != null)
            {
                this.CorrectForegroundColorsTabItemHeadersOnly();
            }

            // The eeprom editor shares the same ADCFrontEnd instance that the register controls
            // bind to.
            this.placeHolderEeprom.Content = this.eeprom.GetUserControlFrontEndEeprom(this.adcFrontEnd);

            // The schematic diagram is created only when a force reader is supplied. Later
            // handlers check userControlFrontEndSchematicDiagram for null.
            if (forceReader != null)
            {
                this.userControlFrontEndSchematicDiagram = new UserControlFrontEndSchematicDiagram(this.adcFrontEnd, this.eeprom, frontEndCommunicator, forceReader, applyLoadProvider, frontEndEditorParameters);
                this.gbRegistersSchematicDiagram.Content = this.userControlFrontEndSchematicDiagram;
            }

            ScrollViewer scrollViewer = new ScrollViewer
            {
                Content = this.adcFrontEnd.GetRegisterControl(),
                MaxHeight = 110,
            };
            this.placeHolderRegisterControl.Content = scrollViewer;

            // Progress events are subscribed while the control is loaded and unsubscribed in
            // Unloaded, so a control that is not loaded receives no progress text.
            this.Loaded += (s, e) =>
            {
                Utils.ProgressChanged += this.Utils_ProgressChanged;

                // Hardware access runs off the UI thread. Only the grid assignment is marshalled
                // back with QueueInvoke.
                Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "UserControlADCFrontEnd.Loaded", "UpdateRegisters");
                    try
                    {
                        if (frontEndCommunicator != null)
                        {
                            // Registers are read before the test pin is forced high, because the
                            // read needs the pin low and restores its earlier state afterwards.
                            this.ReadAllRegistersWithValuesCopiedFromEeprom();

                            // Ensure that testpin is high, so that we can read and write frontend registers at will
                            if (!frontEndCommunicator.GetTestPin())
                            {
                                string reason = "Preparing manual manipulation of the FE registers";
                                frontEndCommunicator.SetTestPin(true, reason);
                            }
                        }

                        // The stored image is read even when there is no communicator. It feeds
                        // both the eeprom model and the raw word grid.
                        byte[] bytesFromEeprom = imageStore.RetrieveFrontEndData();
                        this.eeprom.FromBytes(bytesFromEeprom);

                        RegisterEditHelper[] hexView = GetAsIndexedRegisters(bytesFromEeprom);
                        this.QueueInvoke(() =>
                        {
                            this.dataGridRegisters.ItemsSource = hexView;
                        });
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                });
            };

            // Leaving the control drops the test pin again. If SetTestPin throws, the progress
            // handler stays subscribed, because it is only removed after that call.
            this.Unloaded += (s, e) =>
            {
                try
                {
                    if (frontEndCommunicator != null)
                    {
                        string reason = "No longer need manual manipulation of FE registers";
                        frontEndCommunicator.SetTestPin(false, reason);
                    }

                    Utils.ProgressChanged -= this.Utils_ProgressChanged;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
        }

        /// <summary>
        /// When a style is applied to the tab control, the tab item headers are rendered on a dark background,
        /// so their foreground color is set to white.
        /// </summary>
        private void CorrectForegroundColorsTabItemHeadersOnly()
        {
            TextBlock[] controls = new TextBlock[]
            {
                this.tabTbManuallyControlFE,
                this.tabTbDirectViewFERegisters,
                this.tabTbEepromConfiguration,
                this.tabTbEepromMemoryLayout,
            };

            foreach (var control in controls)
            {
                control.Foreground = Brushes.White;
            }
        }

        private static RegisterEditHelper[] GetAsIndexedRegisters(byte[] bytes)
        {
            // Two bytes per row, so an odd trailing byte gets no row of its own. For example, 128
            // bytes give 64 rows. The loop below would still reach that last byte, with ToUInt16
            // reading from it.
            RegisterEditHelper[] retVal = new RegisterEditHelper[bytes.Length / 2];

            for (int i = 0; i < bytes.Length; i += 2)
            {
                int index = i / 2;
                retVal[index] = new RegisterEditHelper
                {
                    ByteIndex = i,
                    WordIndex = index,
                    Value = $"{ADCFrontEndEeprom.ToUInt16(bytes, i):X4}",
                };
            }

            return retVal;
        }

        /// <summary>
        /// SetRegisterValue is skipped when there is no communicator. Failures go to the exception
        /// handler instead of the click handler.
        /// </summary>
        private void SafeSetRegister(FrontEndRegister frontEndRegister, UInt16 newValue)
        {
            Utils45.LogFunctionCall(this);

            try
            {
                if (this.frontEndCommunicator != null)
                {
                    frontEndCommunicator.SetRegisterValue((int)frontEndRegister, newValue);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void Utils_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Progress can arrive from background threads, so the text is updated through
            // QueueInvoke.
            this.QueueInvoke(() => this.progressInfo.Text = (e.UserState as String));
        }

        private void ListView_RegisterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
        }

        /// <summary>
        /// This function is part of a workaround that handles the case where the UserControl somehow has created an 
        /// eeprom image that differs from what is actually in the FE.
        /// 
        /// In this case a 'backup/restore to/from file' will differ from what they expect.
        /// 
        /// To circumvent that, we make sure that the correct value reside in the imageStore prior to doing 
        /// the actual 'backup to file.
        /// 
        /// </summary>
        /// <param name="eepromAsDisplayed">The eeprom as displayed in the front end manipulation software</param>
        private void StoreIfDifferentFromWhatIsBeingDisplayed(ADCFrontEndEeprom eepromAsDisplayed)
        {
            System.Diagnostics.Trace.WriteLine(System.Reflection.MethodBase.GetCurrentMethod().Name);

            // UpdateOutput is suspended for the compare and store, and restored in finally even if
            // storing throws.
            bool updateOutput = this.userControlFrontEndSchematicDiagram?.UpdateOutput ?? false;
            if (this.userControlFrontEndSchematicDiagram != null)
            {
                this.userControlFrontEndSchematicDiagram.UpdateOutput = false;
            }

            try
            {
                byte[] asDisplayed = eepromAsDisplayed.ToBytes();
                byte[] storedData = this.imageStore.RetrieveFrontEndData();
                ADCFrontEndEeprom onDisk = ADCFrontEndEeprom.ToADCFrontEndEeprom(storedData);
                // The store is written only when the bytes differ, so an unchanged eeprom is not
                // reprogrammed.
                if (!Utils.Compare(storedData, asDisplayed))
                {
                    System.Diagnostics.Trace.WriteLine("The frontend's eeprom differs from what is on display");
                    this.imageStore.StoreFrontEndData(asDisplayed);
                }
            }
            finally
            {
                if (this.userControlFrontEndSchematicDiagram != null)
                {
                    this.userControlFrontEndSchematicDiagram.UpdateOutput = updateOutput;
                }
            }
        }

        /// <summary>
        /// Restore frontend settings / registers from the given file
        /// </summary>
        /// <param name="fileName">
        /// Ends with the file extension created by <see cref="ADCFrontEndEeprom.mkBackup(string)"/>
        /// </param>
        private void RestoreFrontEnd(string fileName)
        {
            var methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            System.Diagnostics.Trace.WriteLine($"{methodName}('{fileName}')");
            // A missing file fails before anything on the front end is changed.
            if (!File.Exists(fileName))
            {
                throw new ApplicationException($"'{fileName}' does not exists");
            }
            WELRORA.UtilsManaged.Utils.ReportProgress($"Restoring frontend registers from '{Path.GetFileName(fileName)}'");

            // Write the register file values to realtively local precvious eeprom read
            using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(fileName))
            {
                ADCFrontEndEeprom eepromFromDisk = new ADCFrontEndEeprom();

                eepromFromDisk.ReadXml(xmlReader);
                byte[] bytes = eepromFromDisk.ToBytes();
                // The eeprom is written and verified first. The registers are written from the
                // restored model only afterwards.
                this.WriteEeprom(bytes);
                // Storing the image and reloading the register model happen under the
                // communicator's sync object, so other communicator users do not interleave with
                // this update.
                lock (this.frontEndCommunicator.syncObjectFECommunication)
                {
                    this.imageStore.StoreFrontEndData(bytes);
                    WELRORA.UtilsManaged.Utils.ReportProgress($"Frontend registers have been restored from '{Path.GetFileName(fileName)}'");
                    this.adcFrontEnd.FromEEprom(eepromFromDisk);
                }

                // Pushes the model loaded from the file into the live registers, so they match the
                // eeprom that was just restored.
                this.WriteAllRegisters();
            }
        }

        /// <summary>
        /// Write the given eeprom image to the front end.
        /// 
        /// Signals progress with subtitle updates
        /// </summary>
        /// <param name="bytes">To be written to eeprom</param>
        private void WriteEeprom(byte[] bytes)
        {
            if (this.frontEndCommunicator == null)
            {
                throw new WELRORAApplicationException("The PC software only allows programming the front end of the selected sensor");
            }

            bool isUpdateOutput = this.userControlFrontEndSchematicDiagram?.UpdateOutput ?? false;
            if (this.userControlFrontEndSchematicDiagram != null)
            {
                this.userControlFrontEndSchematicDiagram.UpdateOutput = false;
            }

            try
            {
                // Programming requires the test pin to be high already. This method never raises it
                // itself, and the check runs after UpdateOutput has been turned off.
                if (!this.frontEndCommunicator.GetTestPin())
                {
                    throw new WELRORAApplicationException("Test pin must be high prior to writing eeprom");
                }

                // Register communication is inhibited while the eeprom is written. This flag and
                // UpdateOutput are restored in the finally block, even if storing or verifying throws.
                this.adcFrontEnd.InhibitCommunicationUntilFEHasReadAllEeproms = true;
                WELRORA.UtilsManaged.Utils.ReportProgress("Writing eeprom ...");
                this.imageStore.StoreFrontEndData(bytes);
                WELRORA.UtilsManaged.Utils.ReportProgress("Verifying ...");
                byte[] verifyBytes = this.imageStore.RetrieveFrontEndData();
                // Reads the image back and compares it with what was written, so a write that did not
                // take throws before success is reported.
                WELRORA.UtilsManaged.Utils.ThrowIfNotEqual(bytes, verifyBytes);
                WELRORA.UtilsManaged.Utils.ReportProgress("Verification successful");

                // The communication inhibit is held for one second after the verified write, before it
                // is released. Moving the release before the sleep would let register traffic resume
                // immediately after the eeprom write.
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
            }
            finally
            {
                this.adcFrontEnd.InhibitCommunicationUntilFEHasReadAllEeproms = false;
                if (this.userControlFrontEndSchematicDiagram != null)
                {
                    this.userControlFrontEndSchematicDiagram.UpdateOutput = isUpdateOutput;
                }
            }
        }

        /// <summary>
        /// Read all registers from the front end.
        /// 
        /// Signals progress with subtitle updates
        /// </summary>
        private void ReadAllRegistersWithValuesCopiedFromEeprom()
        {
            if (this.frontEndCommunicator == null)
            {
                throw new WELRORAApplicationException("The PC software only allows reading front end registers for the selected sensor");
            }

            bool isTestPinHigh = this.frontEndCommunicator.GetTestPin();
            // The test pin is dropped for the read and then put back only if it was high on entry.
            // A pin that was low stays low.
            if (isTestPinHigh)
            {
                // Testpin must be low during read/write of fe registers - otherwise the read will not produce valid results.
                this.frontEndCommunicator.SetTestPin(false, "About to read all registers");
                // Gives the DSP a short pause after the pin changes, before registers are read.
                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(20)); // WELRORA-UR73N6: Allow Dsp time to act
            }

            // Output updates from the schematic diagram are suspended while registers are read,
            // then restored to the previous setting. An exception from ReadAllRegisters leaves
            // them off.
            bool isUpdateOutput = this.userControlFrontEndSchematicDiagram?.UpdateOutput ?? false;
            if (this.userControlFrontEndSchematicDiagram != null)
            {
                this.userControlFrontEndSchematicDiagram.UpdateOutput = false;
            }
            this.adcFrontEnd.ReadAllRegisters(this.frontEndCommunicator);
            if (this.userControlFrontEndSchematicDiagram != null)
            {
                this.userControlFrontEndSchematicDiagram.UpdateOutput = isUpdateOutput;
            }

            if (isTestPinHigh)
            {
                this.frontEndCommunicator.SetTestPin(true, "Restoring the state before reading all registers");
            }
        }

        /// <summary>
        /// Write all registers to the front end.
        /// 
        /// Signals progress with subtitle updates
        /// </summary>
        private void WriteAllRegisters()
        {
            if (this.frontEndCommunicator == null)
            {
                throw new WELRORAApplicationException("The PC software only allows writing front end registers for the selected sensor");
            }
            bool isUpdateOutput = this.userControlFrontEndSchematicDiagram?.UpdateOutput ?? false;
            if (this.userControlFrontEndSchematicDiagram != null)
            {
                this.userControlFrontEndSchematicDiagram.UpdateOutput = false;
            }
            this.adcFrontEnd.WriteAllRegisters(this.frontEndCommunicator);
            if (this.userControlFrontEndSchematicDiagram != null)
            {
                this.userControlFrontEndSchematicDiagram.UpdateOutput = isUpdateOutput;
            }
        }

        /// <summary>
        /// Respond to 'Set register - 1' button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetReg01_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetRegister(FrontEndRegister.Reg01_ZeroDAC, this.adcFrontEnd.Reg01_ZeroDAC);
        }

        /// <summary>
        /// Respond to 'Set register - 2' button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetReg02_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetRegister(FrontEndRegister.Reg02_GainDAC, this.adcFrontEnd.Reg02_GainDAC);
        }

        /// <summary>
        /// Respond to 'Set register - 3' button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetReg03_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetRegister(FrontEndRegister.Reg03_RefLin, this.adcFrontEnd.Reg03_RefLin);
        }

        /// <summary>
        /// Respond to 'Set register - 4' button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetReg04_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetRegister(FrontEndRegister.Reg04_GainVosCfg1, this.adcFrontEnd.Reg04_GainVosCfg1);
        }

        /// <summary>
        /// Respond to 'Set register - 5' button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetReg05_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetRegister(FrontEndRegister.Reg05_Cfg2OverUnder, this.adcFrontEnd.Reg05_Cfg2OverUnder);
        }

        /// <summary>
        /// Respond to 'Set register - 6' button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetReg06_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetRegister(FrontEndRegister.Reg06_Cfg3, this.adcFrontEnd.Reg06_Cfg3);
        }

        /// <summary>
        /// Respond to 'Set register - 7' button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetReg07_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.SafeSetRegister(FrontEndRegister.Reg07_OutEnblCounter, this.adcFrontEnd.Reg07_OutEnblCounter);
        }

        /// <summary>
        /// Respond to 'Read all' button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReadAllRegisters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            void DoReadAllRegisters()
            {
                Utils45.LogStartBackgroundTask(this, "Read all registers");
                try
                {
                    this.ReadAllRegistersWithValuesCopiedFromEeprom();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }

            Task.Factory.StartNew(() => DoReadAllRegisters());
        }

        /// <summary>
        /// Respond to 'Write all' button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWriteAllRegisters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            void DoWriteAllRegisters()
            {
                Utils45.LogStartBackgroundTask(this, "Write all registers");
                try
                {
                    this.WriteAllRegisters();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }

            Task.Factory.StartNew(() => DoWriteAllRegisters());
        }

        /// <summary>
        /// Respond to 'Read EEprom' button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReadEeprom_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.gbButtons.IsEnabled = false;

            WindowModalPleaseWait w = new WindowModalPleaseWait(Window.GetWindow(this), "Please wait while the front end's eeprom is being read");
            w.doAction(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Read eeprom");
                try
                {
                    bool isUpdateOutput = this.userControlFrontEndSchematicDiagram?.UpdateOutput ?? false;
                    if (this.userControlFrontEndSchematicDiagram != null)
                    {
                        this.userControlFrontEndSchematicDiagram.UpdateOutput = false;
                    }
                    byte[] bytes = this.imageStore.RetrieveFrontEndData();
                    this.eeprom.FromBytes(bytes);
                    this.adcFrontEnd.InitializeFromADCFrontEndEeprom(this.eeprom);
                    if (this.userControlFrontEndSchematicDiagram != null)
                    {
                        this.userControlFrontEndSchematicDiagram.UpdateOutput = isUpdateOutput;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });

            this.gbButtons.IsEnabled = true;
        }

        /// <summary>
        /// Respond to 'Write EEprom' button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWriteEeprom_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.gbButtons.IsEnabled = false;

            WindowModalPleaseWait w = new WindowModalPleaseWait(Window.GetWindow(this), "Please wait while the front end's eeprom is being programmed");
            w.doAction(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Write eeprom");
                try
                {
                    string fileName = Utils.mkValidFileName(nameProviderFrontEnd.SuggestFilename());
                    // The date and time are inserted so each automatic backup gets a new file name
                    // and earlier backups are not overwritten.
                    fileName = Utils.InsertDateTime(fileName);
                    string autoBackupDir = Path.Combine(this.machineParameters.SensorDir, "AutomaticBackups");
                    Utils.CreateDirectories(new string[]
                    {
                        autoBackupDir,
                    });
                    string fullnameOfAutoBackup = Path.Combine(autoBackupDir, fileName);
                    // Builds the image from the registers currently shown, together with the
                    // existing temperature coefficient table.
                    ADCFrontEndEeprom eepromAsDisplayed = ADCFrontEndEeprom.FromFrontEndRegisterValues(this.adcFrontEnd, this.eeprom.TempCoefficientLookupTable);

                    // Due to persisting problems WELRORA-DP13KA WELRORA-UKML2P, in which the UserControl is not synced with what's in the eeprom,
                    // we'll make an automated backup, prior to the write so that the original contents can be extracted
                    eepromAsDisplayed.mkBackup(fullnameOfAutoBackup);

                    byte[] registerBytes = eepromAsDisplayed.ToBytes();
                    w.UpdateSubTitle("Writing eeprom");
                    this.WriteEeprom(registerBytes);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                finally
                {
                    // The buttons are re-enabled on the UI thread whether the write succeeded or
                    // failed.
                    this.QueueInvoke(() => this.gbButtons.IsEnabled = true);
                }
            });
        }

        /// <summary>
        /// Erase the eeporm
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void miClearEeprom_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.gbButtons.IsEnabled = false;

            WindowModalPleaseWait w = new WindowModalPleaseWait(Window.GetWindow(this), "Please wait while the eeprom is cleared");

            w.doAction(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Clear eeprom");
                try
                {
                    // The cleared image is 128 bytes, all set to 0xff.
                    byte[] blank = new byte[128];
                    for(int i = 0; i < blank.Length; ++i)
                    {
                        blank[i] = 0xff;
                    }
                    w.UpdateSubTitle("Clearing eeprom");
                    this.WriteEeprom(blank);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            });

            // This progress message is reported whatever the outcome of the clear, including when
            // WriteEeprom threw.
            WELRORA.UtilsManaged.Utils.ReportProgress(string.Format("PGA eeprom has been cleared"));
            this.gbButtons.IsEnabled = true;
        }

        /// <summary>
        /// Respond to 'Restore frontend' button. Opens a file dialog and proceeds to restore the chosen
        /// frontend settings (PGA) from the given file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRestoreFrontEnd_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.gbButtons.IsEnabled = false;
            // UpdateOutput is restored in finally, even when the dialog is cancelled or the
            // restore fails.
            bool isUpdateOutput = this.userControlFrontEndSchematicDiagram?.UpdateOutput ?? false;
            if (this.userControlFrontEndSchematicDiagram != null)
            {
                this.userControlFrontEndSchematicDiagram.UpdateOutput = false;
            }

            try
            {
                // Configure open file dialog box
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = this.nameProviderFrontEnd.FileFilterFrontEnd;
                dlg.InitialDirectory = this.machineParameters.SensorDir; ;

                // Show open file dialog box
                if (dlg.ShowDialog() == true)
                {
                    WindowModalPleaseWait w = new WindowModalPleaseWait(Window.GetWindow(this), "Please wait while the frontend data is being restored");
                    w.doAction(() =>
                    {
                        Utils45.LogStartBackgroundTask("Restoring frontend data");
                        try
                        {
                            this.RestoreFrontEnd(dlg.FileName);
                        }
                        catch (Exception ex)
                        {
                            // Restore failures are reported with the file name attached, rather
                            // than passed to the generic handler.
                            Utils.ReportError(new WELRORAApplicationException($"restoring Frontend registers from '{dlg.FileName}' failed", ex));
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                this.gbButtons.IsEnabled = true;
                if (this.userControlFrontEndSchematicDiagram != null)
                {
                    this.userControlFrontEndSchematicDiagram.UpdateOutput = isUpdateOutput;
                }
            }
        }

        /// <summary>
        /// Respond to 'Backup frontend' button. Creates a file dialog and stores the frontend registers 
        /// (PGA) in the given file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBackupFrontEnd_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.gbButtons.IsEnabled = false;

            // Configure save file dialog box
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = this.nameProviderFrontEnd.FileFilterFrontEnd;
            dlg.FileName = Utils.mkValidFileName(this.nameProviderFrontEnd.SuggestFilename());
            dlg.InitialDirectory = this.machineParameters.SensorDir;

            // Show save file dialog box
            if (dlg.ShowDialog() == true)
            {
                WindowModalPleaseWait w = new WindowModalPleaseWait(Window.GetWindow(this), "Please wait until the frontend registers have been backed up");
                w.doAction(() =>
                {
                    Utils45.LogStartBackgroundTask("Backing up the frontend registers");
                    try
                    {
                        ADCFrontEndEeprom eepromAsDisplayed = ADCFrontEndEeprom.FromFrontEndRegisterValues(this.adcFrontEnd, this.eeprom.TempCoefficientLookupTable);
                        // The image store is brought in line with the displayed values before the
                        // backup file is written, so file and eeprom agree.
                        this.StoreIfDifferentFromWhatIsBeingDisplayed(eepromAsDisplayed);
                        eepromAsDisplayed.mkBackup(dlg.FileName);
                    }
                    catch (Exception ex)
                    {
                        Utils.ReportError(new WELRORAApplicationException($"Backup Frontend registers to '{dlg.FileName}' failed", ex));
                    }
                });
            }
            this.gbButtons.IsEnabled = true;
        }


        /// <summary>
        /// Respond to 'default settings / apply' button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            this.gbButtons.IsEnabled = false;

            WindowModalPleaseWait w = new WindowModalPleaseWait(Window.GetWindow(this), "Please wait while default settings are applied to the front end's eeprom");
            w.doAction(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Initialize to default and write all registers");
                try
                {
                    // Defaults follow the same order as a restore: eeprom first, then the model,
                    // then the live registers.
                    byte[] bytes = this.defaultEeprom.ToBytes();
                    this.WriteEeprom(bytes);
                    this.adcFrontEnd.InitializeFromADCFrontEndEeprom(this.defaultEeprom);
                    this.WriteAllRegisters();
                    WELRORA.UtilsManaged.Utils.ReportProgress("Default settings applied");
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                finally
                {
                    this.QueueInvoke(() => this.gbButtons.IsEnabled = true);
                }
            });
        }

        private int _previouslySelectedIndex = -1;

        /// <summary>
        /// Manage the testpin logic depending upon the selected folder
        /// </summary>
        /// <param name="sender">the TabControl</param>
        /// <param name="e">Selection changed event</param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.frontEndCommunicator == null)
            {
                return;
            }
            TabControl tabControl = sender as TabControl;
            // Repeated SelectionChanged events for the same tab are ignored. Events bubbling up
            // from inner selectors, such as the ListView, can raise this handler too.
            if (_previouslySelectedIndex == tabControl.SelectedIndex)
            {
                return;
            }

            _previouslySelectedIndex = tabControl.SelectedIndex;
            var currentMethod = MethodBase.GetCurrentMethod().Name;
            Utils45.OperatorLogSend(this);

            try
            {
                // The cached TestPin value is a cheap pre-check. The background task queries the
                // pin again before setting it high.
                if (!this.frontEndCommunicator.TestPin)
                {
                    Task.Factory.StartNew(() =>
                    {
                        Utils45.LogStartBackgroundTask(this, "Set Testpin");
                        try
                        {
                            if (!this.frontEndCommunicator.GetTestPin())
                            {
                                string reason = "Tab selection changed";
                                this.frontEndCommunicator.SetTestPin(true, reason);
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnViewLogfile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                WELRORA.UtilsManaged.Utils.ViewLogfile();
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex);
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // Detect redundant calls

        /// <summary>
        /// Dispose releases the schematic diagram once. Later calls do nothing because
        /// disposedValue is already set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects).
                    this.userControlFrontEndSchematicDiagram?.Dispose();
                }

                this.userControlFrontEndSchematicDiagram = null;
                this.disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            this.Dispose(true);
        }
        #endregion
    }

    public class RegisterEditHelper
    {
        public int ByteIndex { get; set; }
        public int WordIndex { get; set; }
        public string Value { get; set; }
    }
}
