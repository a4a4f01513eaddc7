/*
 * Lets the user view and edit the configuration of a measurement unit and move it between files,
 * built-in defaults and a device EEPROM through muInfoSaver. Every configuration reaches the
 * screen only through UpdateMUInfo, which stores the object and queues a rebuild of the editor
 * inside placeHolderUserControlMUInfo. Device transfers run as delegates started with BeginInvoke
 * on a thread-pool thread. Each transfer first disables the whole control. Its completion callback
 * either re-enables the control, or, after a write, chains into a background reload from the
 * device that re-enables it when done. Progress events from the saver are subscribed while the
 * control is loaded and forwarded to the progress bar and status text.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using WELRORA.Lib;
using System.Diagnostics;
using Microsoft.Win32;
using WELRORA.UtilsManaged;
using System.ComponentModel;

namespace WELRORA.CondorDevices
{
    /// <summary>
    /// Interaction logic for UserControlFlashEeprom.xaml
    /// </summary>
    public partial class UserControlFlashEeprom : UserControl
    {
        /// <summary>
        /// Assigned by the owner after construction; every device transfer is skipped without a
        /// message while this is null, and its ProgressChanged event is joined on Loaded and left
        /// on Unloaded.
        /// </summary>
        public IMuInfoSaver muInfoSaver;
        /// <summary>
        /// Configuration currently shown in the editor; UpdateMUInfo replaces it only with non-null
        /// values. The XML import calls XmlReadMuInfo on this instance, so that import needs a
        /// value here first.
        /// </summary>
        public BaseMUInfo muInfo;
        /// <summary>
        /// Passed unchanged, together with machineParameters, to GetUserControlEditMUInfo whenever
        /// the editor is rebuilt.
        /// </summary>
        public IToolHolder toolHolder;

        /// <summary>
        /// Type of measurement unit that goes with muInfo; file imports and device reloads pass the
        /// current value back in, and only loading a default replaces it with the type chosen in
        /// the menu.
        /// </summary>
        public Type muType;
        public MachineParameters machineParameters;

        /// <summary>
        /// Three description|pattern pairs shared by the open and save dialogs; the .bin and .xml
        /// endings matter because the file import and btnSaveToFile switch on the extension.
        /// </summary>
        const string fileFilter = "binary EEProm dump file (MU_*.bin)|MU_*.bin|Measurement Unit Configuration Data (MU*.xml)|MU*.xml|binary EEProm dump file  (empty_MU*.bin)|empty_MU*.bin";

        public UserControlFlashEeprom()
        {
            InitializeComponent();

            // Each type gets one menu item, and the Type itself rides in Tag so mi_Click can read
            // it back without a lookup by name.
            var muTypes = Factories.GetAllMUTypes();

            this.splitbtnMuTypes.ContextMenu = new ContextMenu();
            foreach (var muType in muTypes)
            {
                var mi = new MenuItem();
                mi.Header = muType.Name;
                mi.Tag = muType;
                mi.Click += new RoutedEventHandler(mi_Click);
                this.splitbtnMuTypes.ContextMenu.Items.Add(mi);
            }
            // Subscription and first display wait for Loaded because the public fields have no
            // initializers and are still null in the constructor; the owner must assign them
            // before the control is loaded.
            this.Loaded += new RoutedEventHandler((s, e) =>
            {
                try
                {
                    if (muInfoSaver != null)
                    {
                        muInfoSaver.ProgressChanged += new ProgressChangedEventHandler(muInfoSaver_ProgressChanged);
                    }
                    UpdateMUInfo(muInfo, muType);
                }
                catch (Exception exc)
                {
                    Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(exc));
                }
            });
            this.Unloaded += new RoutedEventHandler((s, e) =>
            {
                if (muInfoSaver != null)
                {
                    // A new delegate for the same instance and method compares equal to the one
                    // added in Loaded, so this removes that subscription and the saver stops
                    // holding a reference to the control.
                    muInfoSaver.ProgressChanged -= new ProgressChangedEventHandler(muInfoSaver_ProgressChanged);
                }
            });
        }

        /// <summary>
        /// One of the default types of measurement units was selected
        /// </summary>
        private void mi_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi != null)
            {
                var repr = mi.Tag as Type;
                if (repr != null)
                {
                    // Choosing from the menu only labels the split button and stores the type in
                    // its Tag; nothing is loaded until splitbtnLoadDefault_Click reads that Tag.
                    this.splitbtnMuTypes.Content = "Load default " + repr.Name;
                    this.splitbtnMuTypes.Tag = repr;
                    this.splitbtnMuTypes.ToolTip = this.splitbtnMuTypes.Content;
                }
            }
        }

        private void btnDialogFromFile_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = fileFilter;
            if (openFileDialog.ShowDialog() == true)
            {
                BaseMUInfo newMuInfo = null;

                // Import by extension: .xml is parsed by the current muInfo, .bin is read as a
                // V3xHeadTable dump and converted. The switch compares case-sensitively, so an
                // ending such as .XML matches neither case and newMuInfo stays null.
                var extension = Path.GetExtension(openFileDialog.FileName);
                switch (extension)
                {
                    case ".xml":
                        try
                        {
                            // Without a current configuration the XML branch does nothing, and the
                            // null newMuInfo then leaves the field muInfo unchanged in
                            // UpdateMUInfo.
                            if (this.muInfo != null)
                            {
                                newMuInfo = this.muInfo.XmlReadMuInfo(openFileDialog.FileName);
                            }
                        }
                        catch (Exception exc)
                        {

                            Trace.WriteLine(UtilsManaged.Utils.DescribeException(exc));
                            // A parsing error is traced and shown, then control still falls
                            // through to UpdateMUInfo with a null value.
                            Utils.MessageBoxShow(Window.GetWindow(this), String.Format("Loading '{0}' failed. Unexpected format?", openFileDialog.FileName), MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                        }
                        break;
                    case ".bin":
                        try
                        {
                            V3xHeadTable v3xHeadTable = null;

                            v3xHeadTable = V3xHeadTable.LoadFromDumpFile(openFileDialog.FileName);
                            if (v3xHeadTable != null)
                            {
                                newMuInfo = v3xHeadTable.GetMUInfo();
                            }
                        }
                        catch (Exception exc)
                        {

                            Trace.WriteLine(UtilsManaged.Utils.DescribeException(exc));
                            Utils.MessageBoxShow(Window.GetWindow(this), String.Format("Loading '{0}' failed. Unexpected format?", openFileDialog.FileName), MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                        }
                        break;
                }

                // The current muType is passed back in, so importing a file never changes it.
                UpdateMUInfo(newMuInfo, muType);
            }
        }

        private void splitbtnLoadDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BaseMUInfo muInfoInstance = null;

                var repr = this.splitbtnMuTypes.Tag as Type;    // that is the selected MU type ..
                if (repr != null)
                {
                    // Maps the selected measurement-unit type to its configuration class; both a
                    // null mapping and a constructed object that is not a BaseMUInfo end in the
                    // not-yet-implemented message.
                    var type = Factories.MuTypeToMuInfoType(repr);
                    if (type != null)
                    {
                        muInfoInstance = Utils.ConstructObject(type) as BaseMUInfo;
                    }
                    if (muInfoInstance != null)
                    {
                        // Unlike the file and device paths, this passes the selected type, so
                        // muType changes together with muInfo.
                        UpdateMUInfo(muInfoInstance, repr);
                    }
                    else
                    {
                        Utils.MessageBoxNotYetImplemented(Window.GetWindow(this));
                    }
                }
                else
                {
                    Utils.MessageBoxFail(Window.GetWindow(this), "First select the type of Measurement Unit whose default you would like to load (press the arrow)");
                }
            }
            catch (Exception exc)
            {

                Trace.WriteLine(Utils.DescribeException(exc));
            }
        }

        private void btnDeviceFromFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = fileFilter;
                if (openFileDialog.ShowDialog() == true)
                {
                    {
                        Action bgWork = null;
                        // The file is read on the UI thread before the worker starts, so a read
                        // error lands in the outer catch and is only traced. 32768 is the same
                        // size as the image btnClear_Click builds. The array is captured by the
                        // worker delegate.
                        var mudump = UtilsManaged.Utils.ReadAllBytes(openFileDialog.FileName, 32768);
                        if (this.muInfoSaver != null)
                        {
                            bgWork = new Action(() =>
                            {
                                    try
                                    {
                                        // Writes and verifies the raw image. The success box goes
                                        // through QueueInvoke because this runs on a worker
                                        // thread. ExceptionForUI carries a message meant for the
                                        // user; any other failure is only traced.
                                        this.muInfoSaver.StoreVerifyImage(mudump);
                                        this.QueueInvoke(new Action(() => Utils.MessageBoxShow(Window.GetWindow(this), "Ready flashing eeprom, verification OK", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK)));
                                    }
                                    catch (ExceptionForUI exc)
                                    {
                                        ShowErrorMsg(exc.ErrorMsg);
                                    }
                                    catch (Exception exc)
                                    {
                                        Trace.WriteLine(Utils.DescribeException(exc));
                                    }
                            });
                            EnableButtons(false);
                            // Action.BeginInvoke runs the delegate on a thread-pool thread. When
                            // it finishes, the callback reloads the configuration from the device
                            // so the editor shows what was written, and that reload re-enables the
                            // control.
                            bgWork.BeginInvoke(new AsyncCallback(this.DataTransferAndReloadCompleted), null);           // async/bg
                        }
                    }
                }
            }
            catch (Exception exc)
            {

                Trace.WriteLine(Utils.DescribeException(exc));
            }
        }

        private void btnDialogToDevice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                {
                    Action bgWork = null;
                    if (this.muInfoSaver != null)
                    {
                        bgWork = new Action(() =>
                            {
                                    try
                                    {
                                        // Only a true result gets the confirmation box; false, or
                                        // an exception other than ExceptionForUI, leaves the user
                                        // with only the reload that follows.
                                        if (muInfoSaver.SaveVerifyMuInfoToDevice( this.muInfo))
                                        {
                                            this.QueueInvoke(new Action(() => Utils.MessageBoxShow(Window.GetWindow(this), "Ready flashing eeprom", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK)));
                                        }
                                    }
                                    catch (ExceptionForUI exc)
                                    {
                                        ShowErrorMsg(exc.ErrorMsg);
                                    }
                                    catch (Exception exc)
                                    {
                                        Trace.WriteLine(Utils.DescribeException(exc));
                                    }
                            });
                        EnableButtons(false);
                        bgWork.BeginInvoke(new AsyncCallback(this.DataTransferAndReloadCompleted), null);           // async/bg
                    }
                }
            }
            catch (Exception exc)
            {

                Trace.WriteLine(Utils.DescribeException(exc));
            }
        }

        private void btnDeviceToFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                {
                    Action bgWork = null;
                    var dlg = new Microsoft.Win32.SaveFileDialog();
                    dlg.Filter = fileFilter;
                    if (this.muInfo != null)
                    {
                        // The suggested name has no extension, so the dialog's selected filter
                        // supplies the pattern; the bytes retrieved below are written as they are.
                        dlg.FileName =   "MU_" + this.muInfo.SerialNumber;
                    }
                    var result = dlg.ShowDialog();
                    if (result == true)
                    {
                        if (muInfoSaver != null)
                        {
                            bgWork = new Action(() =>
                            {
                                    try
                                    {
                                        byte[] barr = muInfoSaver.RetrieveImage();
                                        // dlg is captured by the closure and its FileName is read
                                        // on the worker thread. Errors, including a failed write,
                                        // are only traced, with no message to the user.
                                        File.WriteAllBytes(dlg.FileName, barr);
                                    }
                                    catch (Exception exc)
                                    {
                                        Trace.WriteLine(Utils.DescribeException(exc));
                                    }
                            });

                            EnableButtons(false);
                            // Reading leaves the device unchanged, so the plain completion only
                            // re-enables the control and skips the reload.
                            bgWork.BeginInvoke(new AsyncCallback(this.DataTransferCompleted), null);           // async/bg
                        }
                    }
                }
            }
            catch (Exception exc)
            {

                Trace.WriteLine(Utils.DescribeException(exc));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                {
                    Action bgWork = null;
                    // Builds a full 32768-byte image with every byte set to 0xFF and stores it
                    // through the same call as a file image. Failures are only traced, and the
                    // reload after it shows what the device then returns.
                    var barr = new byte[32768];
                    for (int i = 0; i < barr.Length; i++)
                    {
                        barr[i] = 0xFF;
                    }
                    if (this.muInfoSaver != null)
                    {
                        bgWork = new Action(() =>
                        {
                                try
                                {
                                    this.muInfoSaver.StoreVerifyImage(  barr );
                                }
                                catch (Exception exc)
                                {
                                    Trace.WriteLine(Utils.DescribeException(exc));
                                }
                        });
                        EnableButtons(false);
                        bgWork.BeginInvoke(new AsyncCallback(DataTransferAndReloadCompleted), null);           // async/bg
                    }
                }
            }
            catch (Exception exc)
            {

                Trace.WriteLine(Utils.DescribeException(exc));
            }
        }

        [Obsolete]
        private void btnDialogFromDevice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts the same background reload that follows every write.
                SafelyReloadMuInfoInBgAfterProgramming();
            }
            catch (Exception exc)
            {

                Trace.WriteLine(Utils.DescribeException(exc));
            }
        }

        /// <summary>
        ///  Serialization method for MU Type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [Obsolete]
        private void btnSaveToFile(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exports the in-memory configuration, not the device content: .xml goes through
                // XmlWrite, and .bin goes through a V3xHeadTable built from muInfo. Any other
                // extension writes nothing.
                if (this.muInfo != null)
                {
                    var dlg = new Microsoft.Win32.SaveFileDialog();
                    dlg.Filter = fileFilter;
                    dlg.FileName = "MU_" + this.muInfo.SerialNumber;

                    var result = dlg.ShowDialog();
                    if (result == true)
                    {
                        var extension = Path.GetExtension(dlg.FileName);
                        switch (extension)
                        {
                            case ".xml":
                                UtilsManaged.Utils.XmlWrite(dlg.FileName, this.muInfo, null, "Configuration Data for WELRORA Measurement Unit '" + this.muInfo.Name + "'");
                                break;
                            case ".bin":
                                // The as cast yields null when the conversion returns another
                                // type, and then no file is written.
                                var v3xHeadTable = this.muInfo.V3xHeadTableFromMUInfo() as V3xHeadTable;
                                if (v3xHeadTable != null)
                                {
                                    v3xHeadTable.DumpToFile(dlg.FileName);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(Utils.DescribeException(exc));
            }
        }

        /// <summary>
        /// Loads the configuration from the device on a worker thread and hands it to UpdateMUInfo;
        /// a null result keeps the old muInfo. Because this is also the tail of every write, its
        /// DataTransferCompleted callback is what re-enables the control after writes.
        /// </summary>
        private void SafelyReloadMuInfoInBgAfterProgramming()
        {
            Action bgWork = null;
            if (muInfoSaver != null)
            {
                bgWork = new Action(() =>
                    {
                            try
                            {
                                var muInfoLoadedFromDevice = this.muInfoSaver.LoadMuInfoFromDevice();
                                this.UpdateMUInfo( muInfoLoadedFromDevice, this.muType);
                            }
                            catch (CheckSumException exc)
                            {
                                // A checksum mismatch is logged as an expected case, not as a
                                // failure. UpdateMUInfo is never reached, so the editor keeps its
                                // previous content.
                                Trace.WriteLine(Utils.DescribeExpectedException(exc));
                            }
                            catch (Exception exc)
                            {
                                Trace.WriteLine(Utils.DescribeException(exc));
                            }
                        });
                EnableButtons(false);
                bgWork.BeginInvoke(new AsyncCallback(this.DataTransferCompleted), null);           // async/bg
            }
        }

        private void muInfoSaver_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState becomes null when it is not a string, and the status text is then set to
            // null.
            ReportProgress(e.ProgressPercentage, e.UserState as string);
        }

        private void ReportProgress(int percentage, string state)
        {

            // The saver's methods run on the worker thread inside the transfer delegates, so the
            // control updates are queued through QueueInvoke instead of being made here.
            Action action = new Action(() =>
            {
                this.progressBar.Value = percentage;
                this.status.Text = state;


            });
            this.QueueInvoke(action);
        }
        private void ShowErrorMsg(ErrorMsgExtended msg)
        {
            Action action = new Action(() =>
            {
                // A null message shows nothing. Otherwise the failure box is shown, and the
                // progress bar is reset to 0 with the error as the status text.
                if (msg != null)
                {
                    Utils.MessageBoxFail(Window.GetWindow(this), msg.ErrorString);
                    ReportProgress(0, msg.ErrorString);
                }


            });
            this.QueueInvoke(action);
        }
        private void EnableButtons(bool enable)
        {
            Action action = new Action(() =>
            {
                // Disabling the UserControl disables every child through WPF's inherited
                // IsEnabled, which keeps a second transfer from starting while one runs.
                this.IsEnabled = enable;

            });
            this.QueueInvoke(action);
        }
        private void DataTransferCompleted(IAsyncResult result)
        {
            // Runs on the thread-pool thread as the BeginInvoke callback; EnableButtons queues its
            // change, so calling it from here is allowed.
            Utils.LogFunctionCall(this, System.Reflection.MethodBase.GetCurrentMethod().Name);
            EnableButtons(true);
        }
        private void DataTransferAndReloadCompleted(IAsyncResult result)
        {
            Utils.LogFunctionCall(this, System.Reflection.MethodBase.GetCurrentMethod().Name);
            // The reload disables the control again and re-enables it only when it finishes, so
            // the control stays unusable through both the write and the reload.
            SafelyReloadMuInfoInBgAfterProgramming();   // load async/in background
        }

        private void UpdateMUInfo(BaseMUInfo muInfo, Type muType)
        {
            // The field changes only for a non-null argument. The queued action tests the
            // parameter, so a new editor is built only when one was passed.
            if (muInfo != null)
            {
                this.muInfo = muInfo;
            }

            // Called from worker threads as well as from UI handlers, so the control changes are
            // queued through QueueInvoke. muType is stored inside that queued action, after muInfo
            // has already been set here.
            Action action = new Action(() =>
                {
                    try
                    {
                        this.placeHolderUserControlMUInfo.Children.Clear();
                        this.muType = muType;       // sets the type for that known/selected measurement unit
                        if (muInfo != null)
                        {
                            // The configuration object supplies its own editor control, built with
                            // the toolHolder and machineParameters given to this control.
                            var userControlEditMUInfo = muInfo.GetUserControlEditMUInfo(toolHolder, machineParameters);
                            this.placeHolderUserControlMUInfo.Children.Add(userControlEditMUInfo);
                        }
                    }
                    catch (Exception exc)
                    {

                        Trace.WriteLine(Utils.DescribeException(exc));
                    }
                });
            this.QueueInvoke(action);
        }


    } // class
} // namespace
