/*
 * Runs one camera window. On load it reads the camera's id, serial number and name, switches the
 * camera to software trigger where it can, and probes which image formats ImageGet can deliver. It
 * then builds the settings tree and its hidden child windows. Images reach the screen by two
 * paths: a single ImageGet from the Image button, or a stream whose callback runs outside the UI
 * thread, clones each frame and queues it on the dispatcher. Both paths copy pixels into the
 * shared m_writeableBitmap and show it in image1 or in the full-screen window, choosing under
 * m_lockFullScreen. Frame-drop callbacks lower the pixel clock and flash a red marker for about
 * 100 ms. Code that changes controls must set INIT_NoEvents around the change so the change
 * handlers return early, and closing tears down the child windows, notifies the owner unless
 * CloseCameraWindow started the close, and stops a running stream.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Threading;
using VFU;
using VFU.Streaming;
using VFU.M033;
using VFU.V024;
using WELRORA.UtilsManaged;
using System.Management;
using System.ComponentModel;
using System.Runtime.Remoting.Channels;
using PixelFormat = System.Windows.Media.PixelFormat;

namespace VFUWpfDemoApp
{
    /// <summary>
    /// Interaction logic for CameraWindow.xaml
    /// </summary>
    public partial class CameraWindow : Window
    {
        #region private classes

        /// <summary>
        /// Signature used to marshal a frame-dropped notification onto the UI dispatcher;
        /// FrameDroppedCallback wraps Callback_UpdateUI_FrameDropped in it so the UI work runs on
        /// the window's thread.
        /// </summary>
        public delegate void UpdateDisplayDelegate_FrameDropped();
        /// <summary>
        /// Signature used by ImageCallbackMethod to hand a cloned VfImage to
        /// Callback_UpdateUI_Image through Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void UpdateDisplayDelegate_Raw(VfImage imageData);
        /// <summary>
        /// Signature used by the clearing thread to run Callback_UpdateUI_ClearFrameDroppedBox
        /// synchronously on the UI thread through Dispatcher.Invoke.
        /// </summary>
        private delegate void Clear_FrameDroppedBox();
        #endregion

        #region public classes

        /// <summary>
        /// Callback type the owner passes to the constructor; Window_Closing calls it with this
        /// window unless the close was started through CloseCameraWindow.
        /// </summary>
        public delegate void WindowClosingDelegate(CameraWindow cameraWindow);

        #endregion

        #region Variables & constants

        /// <summary>
        /// Times a run of 20 displayed frames for MeasureFramerate: started when the counter is 0,
        /// then stopped, read and reset when the counter reaches 21.
        /// </summary>
        private Stopwatch MESS_watch_time_WaitTime = new Stopwatch();
        /// <summary>
        /// Camera every handler in this window talks to; it is assigned in the constructor and
        /// first used in Window_Loaded.
        /// </summary>
        public IVFUCam m_vfuCameraObject;
        /// <summary>
        /// Filled by CamIdGet in Window_Loaded.
        /// </summary>
        public int m_CameraId;
        /// <summary>
        /// Delegates bound to this window's methods, created once in the constructor and passed to
        /// StreamStart on every stream start; the fields keep them referenced by the window for its
        /// whole lifetime.
        /// </summary>
        private StreamCallbackDelegate delImageCallback;
        private StreamFrameDroppedCallbackDelegate m_frameDroppedDelegate;
        private WindowBrightnessControl m_WindowBrightnessControl;
        private WindowCameraSettings m_WindowCameraSettings;
        private WindowImageRoi m_WindowImageRoi;
        private WindowFullScreen m_windowFullScreen;
        private WindowWhiteBalance m_WindowWhiteBalance;
        private WindowUserFlash m_WindowUserFlash;
        private WindowSensorHDR m_WindowSensorHdr;

        /// <summary>
        /// True by default so that closing the window notifies the owner; CloseCameraWindow sets it
        /// to false before closing, which skips that notification.
        /// </summary>
        private bool m_pingBack = true;
        /// <summary>
        /// Set to true as the first teardown step in Window_Closing, before any child window is
        /// closed.
        /// </summary>
        public bool m_CloseCameraWindows;
        /// <summary>
        /// Display buffer shared by both image paths: reallocated by the Image button and by stream
        /// start, written by ConvertVfImageToBitmapSource, and saved by MenuItem_SaveAs.
        /// </summary>
        private WriteableBitmap m_writeableBitmap;
        /// <summary>
        /// While true, the trigger, timeout, trigger button and ROI preset handlers return at once,
        /// so code that sets those controls does not start camera calls.
        /// </summary>
        bool INIT_NoEvents;
        /// <summary>
        /// Duration in milliseconds of the last measured run of 20 frames; MeasureFramerate derives
        /// the shown fps from it.
        /// </summary>
        long MESS_time_ms;
        /// <summary>
        /// Count of frames displayed in the current measurement run, from 0 to 21, where it resets
        /// to 0.
        /// </summary>
        int m_FPS20;
        public string m_cameraName;
        /// <summary>
        /// Background thread that waits 100 ms and then turns frameDroppedBox white again.
        /// </summary>
        Thread t_ClearFrameDroppedBox;
        /// <summary>
        /// Lock object for m_sync_FrameDrop; every read and write of that flag takes this lock,
        /// because the flag is written on the clearing thread and read on the UI thread.
        /// </summary>
        object syncOnlyOneFrameDrop = new object();
        /// <summary>
        /// True from the moment a clearing thread starts until its finally block runs; while it is
        /// true, a new frame drop does not start another clearing thread.
        /// </summary>
        bool m_sync_FrameDrop = false;

        /// <summary>
        /// Guards the choice between image1 and the full-screen window as the display target; taken
        /// by both image paths, the stretch handler and the full-screen checkbox handlers.
        /// </summary>
        object m_lockFullScreen = new object();

        /// <summary>
        /// Owner callback from the constructor, invoked in Window_Closing with this window.
        /// </summary>
        private WindowClosingDelegate m_WindowClosing;

        //tree view strings
        const string c_treeViewString_CameraSettings = "Camera Settings";
        /// <summary>
        /// The tree items and the click switch in treeView_PreviewMouseLeftButtonUp both use these
        /// constants, so the displayed header text is also the lookup key for the window to show.
        /// </summary>
        const string c_treeViewString_ImageSettings = "Image Settings";
        const string c_treeViewString_Hdr = "High Dynamic Range";
        const string c_treeViewString_BrightnessControl = "Brightness Control";
        const string c_treeViewString_WhiteBalance = "White Balance";
        const string c_treeViewString_UserFlash = "User Flash";
        const string c_treeViewString_HdrM033 = "HDR";

        /// <summary>
        /// Texts shown in comboBox_ImageFormatSelector; StringToVfImageFormat maps each one back to
        /// its VfImageFormat, so a text changed here must stay unique and in step with that switch.
        /// </summary>
        const string c_VfImageFormatRaw8 = "Raw 8";
        const string c_VfImageFormatGrey8 = "Grey8";
        const string c_VfImageFormatRawBayer8RG = "Raw Bayer 8 RG";
        const string c_VfImageFormatRawBayer8GR = "Raw Bayer 8 GR";
        const string c_VfImageFormatRawBayer8BG = "Raw Bayer 8 BG";
        const string c_VfImageFormatRawBayer8GB = "Raw Bayer 8 GB";
        const string c_VfImageFormatBGR888 = "BGR 888";
        const string c_VfImageFormatRGB888 = "RGB 888";

        const string c_VfImageFormatRaw10 = "Raw 10";
        const string c_VfImageFormatGrey10 = "Grey 10";
        const string c_VfImageFormatRawBayer10RG = "Raw Bayer 10 RG";
        const string c_VfImageFormatRawBayer10GR = "Raw Bayer 10 GR";
        const string c_VfImageFormatRawBayer10BG = "Raw Bayer 10 BG";
        const string c_VfImageFormatRawBayer10GB = "Raw Bayer 10 GB";
        const string c_VfImageFormatBGR101010 = "BGR 101010";
        const string c_VfImageFormatRGB101010 = "RGB 101010";
        const string c_VfImageFormatGrey101010 = "Grey 101010";

        const string c_VfImageFormatBitmap = "Bitmap";
        const string c_VfImageFormatBitmapGrey = "Grey Bitmap";


        /// <summary>
        /// button_Stream's content doubles as the stream state: button_Stream_Click compares the
        /// content with these strings to decide whether to start or stop.
        /// </summary>
        const string c_StreamStart = "Stream Start";
        const string c_StreamStop = "Stream Stop";
        /// <summary>
        /// Recorded only after StreamStart returns without throwing, so it holds the format of the
        /// last stream that started successfully.
        /// </summary>
        internal VfImageFormat m_lastStreamFormat;
        /// <summary>
        /// Last dispatcher operation queued for a streamed frame; while it is still pending,
        /// ImageCallbackMethod drops new frames instead of queueing more UI work.
        /// </summary>
        private DispatcherOperation m_uiDispatcherOperation = null;

        #endregion Variables

        /// <summary>
        /// Only stores the camera and owner callback and creates the stream delegates; no camera
        /// call is made here, all of that waits for Window_Loaded.
        /// </summary>
        public CameraWindow(IVFUCam vfuCam, WindowClosingDelegate windowClosingDelegate)
        {
            try
            {
                // Builds the XAML controls; it must run before any named control is used.
                InitializeComponent();
                this.m_vfuCameraObject = vfuCam;
                this.m_WindowClosing = windowClosingDelegate;

                // Delegate instances are created once here, so each stream start passes the same
                // pair of callbacks to the camera.
                this.delImageCallback = new StreamCallbackDelegate(ImageCallbackMethod);
                this.m_frameDroppedDelegate = new StreamFrameDroppedCallbackDelegate(FrameDroppedCallback);
            }
            catch (Exception ex)
            {
                // A failure here is reported, and the window object is still returned to the
                // caller with whatever fields were set before the exception.
                MessageBox.Show("Camera Error: " + ex.Message);
            }
        }

        #region WindowLoaded / Closed

        /// <summary>
        /// Initializes the window against the camera in this order: brightness, identity and title,
        /// trigger mode, format probing, settings tree and child windows, then ROI presets. An
        /// exception in any section not wrapped by its own try ends the method through the outer
        /// catch, and the later sections do not run.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    // If auto brightness cannot be enabled, a message is shown and loading
                    // continues.
                    m_vfuCameraObject.AutoBrightnessEnableSet(true);
                }
                catch (Exception)
                {
                    MessageBox.Show("Could not enable auto brightness.");
                }

                #region get cam infos

                // Camera id and serial number are read without their own handler, so a failure in
                // either call ends loading through the outer catch.
                m_vfuCameraObject.CamIdGet(out m_CameraId);
                string serialNumber;
                m_vfuCameraObject.CameraInfoSerialNumberGet(out serialNumber);
                // Default name that stays in place if CameraNameGet throws before assigning its
                // out value; the error is shown and loading continues.
                string camName = "camera (no Name)";
                try
                {
                    m_vfuCameraObject.CameraNameGet(out camName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: " + ex);
                }
                // Appends camera name and serial number to the XAML title, for example "Title |
                // Camera: cam1 | 12345".
                Title = Title + " | Camera: " + camName + " | " + serialNumber;

                m_cameraName = camName;

                #endregion

                #region TriggerModeSet m_CameraId

                // INIT_NoEvents is raised so that setting checkBoxTriggerMode.IsChecked below does
                // not run the Checked or Unchecked handlers, which would call TriggerModeSet again
                // and change control visibility.
                INIT_NoEvents = true;
                // Tries to switch to software trigger; the out value reports whether the camera
                // can do so, and when it cannot, the trigger checkbox is hidden.
                m_vfuCameraObject.TriggerModeSet(TriggerMode.TriggerMode_Software, out bool capable);
                if (capable == true)
                {
                    VFU.TriggerMode mode;
                    // The mode is read back rather than assumed; Off unchecks and Software checks
                    // the box, and any other mode throws NotImplementedException, which the outer
                    // catch reports.
                    m_vfuCameraObject.TriggerModeGet(out mode);
                    switch (mode)
                    {
                        case TriggerMode.TriggerMode_Off:
                            checkBoxTriggerMode.IsChecked = false;
                            break;
                        case TriggerMode.TriggerMode_Software:
                            checkBoxTriggerMode.IsChecked = true;
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                }
                else
                {
                    checkBoxTriggerMode.Visibility = Visibility.Hidden;
                }
                INIT_NoEvents = false;

                #endregion

                #region ImageFormat support test
                // One VfImage is reused for every probe; only each call's success flag is kept,
                // and the probed image data is not displayed.
                VfImage vfImage = new VfImage();
                // Slots are filled by position in the order of the calls below; slots 17 and 18
                // hold the two bitmap formats.
                bool[] successfulVfImageFormats = new bool[19]; //see VfImageEnums for VfImageFormats

                // Each ImageGet call here grabs a real image from the camera, so probing costs one
                // capture per format.
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_RAW_8, vfImage, out successfulVfImageFormats[0]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_GREY_8, vfImage, out successfulVfImageFormats[1]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_RAW_BAYER_8_RG, vfImage, out successfulVfImageFormats[2]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_RAW_BAYER_8_GR, vfImage, out successfulVfImageFormats[3]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_RAW_BAYER_8_BG, vfImage, out successfulVfImageFormats[4]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_RAW_BAYER_8_GB, vfImage, out successfulVfImageFormats[5]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_BGR_888, vfImage, out successfulVfImageFormats[6]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_RGB_888, vfImage, out successfulVfImageFormats[7]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_RAW_10, vfImage, out successfulVfImageFormats[8]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_GREY_10, vfImage, out successfulVfImageFormats[9]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_RAW_BAYER_10_RG, vfImage, out successfulVfImageFormats[10]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_RAW_BAYER_10_GR, vfImage, out successfulVfImageFormats[11]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_RAW_BAYER_10_BG, vfImage, out successfulVfImageFormats[12]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_RAW_BAYER_10_GB, vfImage, out successfulVfImageFormats[13]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_BGR_101010, vfImage, out successfulVfImageFormats[14]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_RGB_101010, vfImage, out successfulVfImageFormats[15]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_BITMAP, vfImage, out successfulVfImageFormats[17]);
                m_vfuCameraObject.ImageGet(VfImageFormat.VFI_BITMAP_GREY, vfImage, out successfulVfImageFormats[18]);

                // Only formats whose probe succeeded are added to the selector, always in this
                // fixed order, 8-bit formats first, then 10-bit, then the bitmap formats.
                if (successfulVfImageFormats[0])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatRaw8);
                }
                if (successfulVfImageFormats[1])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatGrey8);
                }
                if (successfulVfImageFormats[2])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatRawBayer8RG);
                }
                if (successfulVfImageFormats[3])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatRawBayer8GR);
                }
                if (successfulVfImageFormats[4])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatRawBayer8BG);
                }
                if (successfulVfImageFormats[5])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatRawBayer8GB);
                }
                if (successfulVfImageFormats[6])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatBGR888);
                }
                if (successfulVfImageFormats[7])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatRGB888);
                }

                if (successfulVfImageFormats[8])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatRaw10);
                }
                if (successfulVfImageFormats[9])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatGrey10);
                }
                if (successfulVfImageFormats[10])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatRawBayer10RG);
                }
                if (successfulVfImageFormats[11])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatRawBayer10GR);
                }
                if (successfulVfImageFormats[12])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatRawBayer10BG);
                }
                if (successfulVfImageFormats[13])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatRawBayer10GB);
                }
                if (successfulVfImageFormats[14])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatBGR101010);
                }
                if (successfulVfImageFormats[15])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatRGB101010);
                }
                if (successfulVfImageFormats[17])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatBitmap);
                }
                if (successfulVfImageFormats[18])
                {
                    comboBox_ImageFormatSelector.Items.Add(c_VfImageFormatBitmapGrey);
                }

                // Always try to set Bitmap as default
                if (comboBox_ImageFormatSelector.Items.Contains(c_VfImageFormatBitmap))
                {
                    // Bitmap is preselected when offered; otherwise nothing is selected, the
                    // selection text then matches no case in StringToVfImageFormat, and Image or
                    // Stream report NotImplementedException until the user picks a format.
                    int intIndexBMP = comboBox_ImageFormatSelector.Items.IndexOf(c_VfImageFormatBitmap);
                    comboBox_ImageFormatSelector.SelectedIndex = intIndexBMP;
                }


                #endregion

                #region "TreeView of CameraControlWindows

                // Five tree items are always added; the HDR items below depend on the runtime
                // camera class.
                treeView.Items.Add(new TreeViewItem() { Header = c_treeViewString_ImageSettings });
                treeView.Items.Add(new TreeViewItem() { Header = c_treeViewString_BrightnessControl });
                treeView.Items.Add(new TreeViewItem() { Header = c_treeViewString_WhiteBalance });
                treeView.Items.Add(new TreeViewItem() { Header = c_treeViewString_CameraSettings });
                treeView.Items.Add(new TreeViewItem() { Header = c_treeViewString_UserFlash });

                // M033 cameras get the "HDR" header, and V024 cameras get "High Dynamic Range",
                // the only HDR header that treeView_PreviewMouseLeftButtonUp maps to a window.
                if (m_vfuCameraObject is M033Cam)
                {
                    treeView.Items.Add(new TreeViewItem() { Header = c_treeViewString_HdrM033 });
                }

                if (m_vfuCameraObject is V024Cam)
                {
                    treeView.Items.Add(new TreeViewItem() { Header = c_treeViewString_Hdr });
                }

                // Each settings window is created once, owned by this window, and hidden at once;
                // tree clicks later only make it visible again, so their state persists between
                // openings.
                m_WindowBrightnessControl = new WindowBrightnessControl(this);
                m_WindowBrightnessControl.Hide();

                m_WindowCameraSettings = new WindowCameraSettings(this);
                m_WindowCameraSettings.Hide();

                m_WindowImageRoi = new WindowImageRoi(this);
                m_WindowImageRoi.Hide();

                m_WindowWhiteBalance = new WindowWhiteBalance(this);
                m_WindowWhiteBalance.Hide();

                m_WindowUserFlash = new WindowUserFlash(this);
                m_WindowUserFlash.Hide();

                // The sensor HDR window takes the camera cast to V024Cam instead of this window,
                // and it is created only for V024 cameras, so m_WindowSensorHdr stays null for
                // every other camera.
                if (m_vfuCameraObject is V024Cam)
                {
                    m_WindowSensorHdr = new WindowSensorHDR(m_vfuCameraObject as V024Cam);
                }


                // Preset names come from the ROI window, so that window must be constructed before
                // this loop.
                for (int i = 0; i < m_WindowImageRoi.PresetNames.Length; i++)
                {
                    comboBox_ImageRoiPresetsSelector.Items.Add(m_WindowImageRoi.PresetNames[i]);
                }

                // When at least one preset exists, the first one is applied to the camera and
                // shown as the selector text; with no presets, the selector stays empty and no ROI
                // change is made.
                if (m_WindowImageRoi.PresetNames.Length > 0)
                {
                    m_WindowImageRoi.UpdatePreset(m_WindowImageRoi.PresetNames[0]);
                    comboBox_ImageRoiPresetsSelector.Text = m_WindowImageRoi.PresetNames[0];
                }
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Camera Error: " + ex.Message);
            }
        }
       
        #endregion

        #region FrameDroppedCallBack
        /// <summary>
        /// Registered through StreamStart and called by the camera library when a frame is dropped;
        /// it only queues Callback_UpdateUI_FrameDropped on the dispatcher at Send priority and
        /// returns without waiting, so the caller's thread never touches controls.
        /// </summary>
        private void FrameDroppedCallback()
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new UpdateDisplayDelegate_FrameDropped(Callback_UpdateUI_FrameDropped));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Camera Error: " + ex.Message);
            }
        }
        
        private void Callback_UpdateUI_FrameDropped()
        {
            try
            {
                m_vfuCameraObject.CameraInfoCameraTypeGet(out string camType);
                if (camType == "VFU3-P031" || camType == "VFU3-J003")
                {
                    m_vfuCameraObject.ImageRoiGet(out var imageRoi);
                }

                // Every reported drop lowers the pixel clock through the camera settings window,
                // even while the red marker from an earlier drop is still showing.
                m_WindowCameraSettings.ReducePixelClock(); //reduce Pixel Clock for avoiding FrameDrops

                bool frameDropActive;
                // The flag is copied under the lock and tested outside it; if a clearing thread is
                // already active, the marker stays red and no second thread is started.
                lock (syncOnlyOneFrameDrop)
                {
                    frameDropActive = m_sync_FrameDrop;
                }
                if (frameDropActive == false)
                {
                    // The marker turns red on the UI thread, and a separate thread turns it back,
                    // so the UI thread never sleeps.
                    frameDroppedBox.Fill = Brushes.Red;
                    this.t_ClearFrameDroppedBox = new Thread(new ThreadStart(ClearFrameDroppedBox_Thread));
                    this.t_ClearFrameDroppedBox.Name = "Clear frameDroppedBox Thread";
                    this.t_ClearFrameDroppedBox.Start();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Camera Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the busy flag, sleeps 100 ms, then uses Dispatcher.Invoke, which blocks until the
        /// UI thread has painted the box white; only then does the finally block clear the flag,
        /// which happens even if the invoke throws.
        /// </summary>
        private void ClearFrameDroppedBox_Thread()
        {
            try
            {
                lock (syncOnlyOneFrameDrop)
                {
                    m_sync_FrameDrop = true;
                }
                Thread.Sleep(100);
                this.Dispatcher.Invoke(DispatcherPriority.Send, new Clear_FrameDroppedBox(Callback_UpdateUI_ClearFrameDroppedBox));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Camera Error: " + ex.Message);
            }
            finally
            {
                lock (syncOnlyOneFrameDrop)
                {
                    m_sync_FrameDrop = false;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke from the clearing thread.
        /// </summary>
        private void Callback_UpdateUI_ClearFrameDroppedBox()
        {
            frameDroppedBox.Fill = Brushes.White;
        }

        #endregion FrameDroppedCallBack

        #region "SaveImage"
        /// <summary>
        /// Saves the cached bitmap only while no stream is running; during streaming the bitmap is
        /// rewritten on each frame, so the request is refused with a message. With no bitmap yet,
        /// nothing is saved.
        /// </summary>
        private void MenuItem_SaveAs(object sender, RoutedEventArgs e)
        {
            if (m_writeableBitmap != null)
            {
                m_vfuCameraObject.IsStreamRunning(out bool runnig);
                if (runnig == false)
                {
                    SaveBitmapSourceAsFile(m_writeableBitmap);
                }
                else
                {
                    MessageBox.Show("Saving image while streaming is not allowed.");
                }
            }
            else
            {
                MessageBox.Show("No image cached.");
            }
        }

        /// <summary>
        /// Asks the user for a path, converts the bitmap to Bgr32, and encodes it with an encoder
        /// picked from the file extension; cancelling the dialog writes nothing, and any failure,
        /// including an unknown extension, is shown as a "Save error" message.
        /// </summary>
        public static void SaveBitmapSourceAsFile(System.Windows.Media.Imaging.WriteableBitmap bmpScr)
        {
            try
            {
                // Configure save file dialog box
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
                {
                    DefaultExt = ".bmp", // Default file extension
                    Filter = "BMP (*.bmp)|*.bmp|JPG (*.jpg)|*.jpg|GIF (*.gif)|*.gif|PNG (*.png)|*.png|TIFF (*.tiff)|*.tif" // Filter files by extension
                };

                // Converting to Bgr32 gives every encoder the same 32-bit layout, whether the
                // source bitmap is Gray8, Bgr24 or Rgb24.
                System.Windows.Media.Imaging.FormatConvertedBitmap newFormatedBitmapSource = new FormatConvertedBitmap();
                newFormatedBitmapSource.BeginInit();
                newFormatedBitmapSource.Source = bmpScr;
                newFormatedBitmapSource.DestinationFormat = System.Windows.Media.PixelFormats.Bgr32;
                newFormatedBitmapSource.EndInit();

                BitmapEncoder encoder;

                // Show save file dialog box
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    // Save document as
                    string filePath = dlg.FileName;
                    // The extension is upper-cased before matching, so "Shot.png" gives ".PNG" and
                    // a PngBitmapEncoder; a name ending in ".tiff" gives ".TIFF", which has no
                    // case and throws NotSupportedException.
                    string extension = System.IO.Path.GetExtension(filePath).ToUpper();
                    switch (extension)
                    {

                        case ".BMP": encoder = new BmpBitmapEncoder();
                            break;

                        case ".JPG":
                            encoder = new JpegBitmapEncoder();
                            break;

                        case ".GIF":
                            encoder = new GifBitmapEncoder();
                            break;

                        case ".PNG":
                            encoder = new PngBitmapEncoder();
                            break;

                        case ".TIF":
                            encoder = new TiffBitmapEncoder();
                            break;

                        default:
                            throw new NotSupportedException("Unknown bitmap format " + extension + " selected.");
                    }



                    // FileMode.Create replaces an existing file of the same name.
                    System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create);

                    // The image is written as a single frame, which every one of these encoders
                    // accepts.
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(newFormatedBitmapSource));

                    encoder.Save(fs);
                    fs.Close();
                    fs.Dispose();

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Save error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        #region "About"
        /// <summary>
        /// Shows the camera information window modally, owned by this window.
        /// </summary>
        private void MenuItem_About(object sender, RoutedEventArgs e)
        {
            Window_CameraInfos cameraInfos = new Window_CameraInfos(this);
            cameraInfos.ShowDialog();
        }
        #endregion

        #region "Image"
        /// <summary>
        /// Grabs one image in the selected format, copies it into a freshly allocated bitmap, and
        /// shows it in the current display target.
        /// </summary>
        private void button_Image_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string stringVfImageFormat = (string)comboBox_ImageFormatSelector.SelectionBoxItem;
                VfImageFormat vfImageFormat = StringToVfImageFormat(stringVfImageFormat);
                PixelFormat gdiplusPixelFormat;
                // Maps the camera format to the WPF pixel format of the display bitmap. 10-bit
                // formats map to 8-bit WPF formats because their ushort samples are reduced to
                // bytes by UshortToByte before writing, and Bayer formats are refused because they
                // cannot be shown.
                switch (vfImageFormat)
                {
                    case VfImageFormat.VFI_RAW_8:
                        gdiplusPixelFormat = PixelFormats.Gray8;
                        break;

                    case VfImageFormat.VFI_GREY_8:
                        gdiplusPixelFormat = PixelFormats.Gray8;
                        break;

                    case VfImageFormat.VFI_BGR_888:
                        gdiplusPixelFormat = PixelFormats.Bgr24;
                        break;

                    case VfImageFormat.VFI_RGB_888:
                        gdiplusPixelFormat = PixelFormats.Rgb24;
                        break;

                    case VfImageFormat.VFI_RAW_10:
                        gdiplusPixelFormat = PixelFormats.Gray8;
                        break;

                    case VfImageFormat.VFI_GREY_10:
                        gdiplusPixelFormat = PixelFormats.Gray8;
                        break;

                    case VfImageFormat.VFI_BGR_101010:
                        gdiplusPixelFormat = PixelFormats.Bgr24;
                        break;

                    case VfImageFormat.VFI_RGB_101010:
                        gdiplusPixelFormat = PixelFormats.Rgb24;
                        break;

                    case VfImageFormat.VFI_BITMAP:
                        gdiplusPixelFormat = PixelFormats.Bgr24;
                        break;

                    case VfImageFormat.VFI_BITMAP_GREY:
                        gdiplusPixelFormat = PixelFormats.Bgr24;
                        break;

                    case VfImageFormat.VFI_RAW_BAYER_8_RG:
                    case VfImageFormat.VFI_RAW_BAYER_8_GR:
                    case VfImageFormat.VFI_RAW_BAYER_8_BG:
                    case VfImageFormat.VFI_RAW_BAYER_8_GB:
                    case VfImageFormat.VFI_RAW_BAYER_10_RG:
                    case VfImageFormat.VFI_RAW_BAYER_10_GR:
                    case VfImageFormat.VFI_RAW_BAYER_10_BG:
                    case VfImageFormat.VFI_RAW_BAYER_10_GB:
                        throw new NotSupportedException("ImageFormat is only for information purposes.");

                    default:
                        throw new NotImplementedException();
                }

                // The bitmap is sized from the returned image itself, so it always matches the
                // frame that is written into it.
                m_vfuCameraObject.ImageGet(vfImageFormat, out VfImage image);
                AllocWriteableBitmap(image.ImageWidth, image.ImageHeight, 96, 96, gdiplusPixelFormat, null, out m_writeableBitmap);
                ConvertVfImageToBitmapSource(image, ref m_writeableBitmap);
                // Drops this method's reference to the pixel array once it has been copied into
                // the bitmap.
                image.ImageData = null;

                // The display target is chosen under the lock shared with the full-screen checkbox
                // handlers.
                lock (m_lockFullScreen)
                {
                    if (this.m_windowFullScreen != null)
                    {
                        this.m_windowFullScreen.imageFullScreen.Source = m_writeableBitmap;
                    }
                    else
                    {
                        this.image1.Source = m_writeableBitmap;
                    }
                }
            }
            catch (FrameDroppedException ex)
            {
                // A dropped frame during a single grab shows only the exception message; other
                // errors show the full exception text.
                MessageBox.Show("Error: " + ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }


        #endregion

        #region "Stream"

        /// <summary>
        /// Toggles the stream based on button_Stream's text: Start allocates the display bitmap and
        /// starts streaming, and Stop stops it and re-enables single grabs and format changes.
        /// </summary>
        private void button_Stream_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string buttonContent = (string)button_Stream.Content;
                if (buttonContent == c_StreamStart)
                {
                    #region start stream

                    // Only the ROI rectangle and the two skip factors are used; the subsampling
                    // mode is read and ignored.
                    m_vfuCameraObject.ImageRoiGet(out System.Drawing.Rectangle imageOutputSize, out SubsamplingMode dummy2, out SkipFactor dummy3, out SkipFactor dummy4);

                    // Output size is the ROI size divided by the skip factors; for example, a
                    // 1280x960 ROI with x2 horizontal and x4 vertical skipping gives a 640x240
                    // bitmap.
                    int width = imageOutputSize.Width / ConvertSkipFactorToByte(dummy3);
                    int height = imageOutputSize.Height / ConvertSkipFactorToByte(dummy4);
                    VfImageFormat vfImageFormat;
                    PixelFormat gdiplusPixelFormat;

                    string stringVfImageFormat = (string)comboBox_ImageFormatSelector.SelectionBoxItem;

                    vfImageFormat = StringToVfImageFormat(stringVfImageFormat);
                    switch (vfImageFormat)
                    {
                        case VfImageFormat.VFI_RAW_8:
                            gdiplusPixelFormat = PixelFormats.Gray8;
                            break;

                        case VfImageFormat.VFI_GREY_8:
                            gdiplusPixelFormat = PixelFormats.Gray8;
                            break;

                        case VfImageFormat.VFI_BGR_888:
                            gdiplusPixelFormat = PixelFormats.Bgr24;
                            break;

                        case VfImageFormat.VFI_RGB_888:
                            gdiplusPixelFormat = PixelFormats.Rgb24;
                            break;

                        case VfImageFormat.VFI_RAW_10:
                            gdiplusPixelFormat = PixelFormats.Gray8;
                            break;

                        case VfImageFormat.VFI_GREY_10:
                            gdiplusPixelFormat = PixelFormats.Gray8;
                            break;

                        case VfImageFormat.VFI_BGR_101010:
                            gdiplusPixelFormat = PixelFormats.Bgr24;
                            break;

                        case VfImageFormat.VFI_RGB_101010:
                            gdiplusPixelFormat = PixelFormats.Rgb24;
                            break;

                        case VfImageFormat.VFI_BITMAP:
                            gdiplusPixelFormat = PixelFormats.Bgr24;
                            break;

                        case VfImageFormat.VFI_BITMAP_GREY:
                            gdiplusPixelFormat = PixelFormats.Bgr24;
                            break;

                        case VfImageFormat.VFI_RAW_BAYER_8_RG:
                        case VfImageFormat.VFI_RAW_BAYER_8_GR:
                        case VfImageFormat.VFI_RAW_BAYER_8_BG:
                        case VfImageFormat.VFI_RAW_BAYER_8_GB:
                        case VfImageFormat.VFI_RAW_BAYER_10_RG:
                        case VfImageFormat.VFI_RAW_BAYER_10_GR:
                        case VfImageFormat.VFI_RAW_BAYER_10_BG:
                        case VfImageFormat.VFI_RAW_BAYER_10_GB:
                            throw new NotSupportedException("ImageFormat is only for information purposes.");

                        default:
                            throw new NotImplementedException();
                    }

                    // The bitmap is allocated before StreamStart, so the first frame already has a
                    // buffer; ConvertVfImageToBitmapSource writes the whole bitmap rectangle, so
                    // each streamed frame must have this size.
                    AllocWriteableBitmap(width, height, 96, 96, gdiplusPixelFormat, null, out m_writeableBitmap);

                    try
                    {
                        // Passes the frame, frame-dropped and error callbacks; the frame and drop
                        // callbacks are the delegates kept in fields.
                        m_vfuCameraObject.StreamStart(vfImageFormat, delImageCallback, m_frameDroppedDelegate, StreamErrorCallback);

                        m_lastStreamFormat = vfImageFormat;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error: " + ex);
                    }

                    // The software trigger button is shown only while streaming with trigger mode
                    // checked.
                    if (checkBoxTriggerMode.IsChecked.HasValue)
                        if (checkBoxTriggerMode.IsChecked.Value)
                            buttonTrigger.Visibility = Visibility.Visible;

                    // Single grabs and format changes are locked while streaming, because both
                    // would replace the bitmap and format the stream is writing.
                    button_Image.IsEnabled = false;
                    comboBox_ImageFormatSelector.IsEnabled = false;
                    button_Stream.Content = c_StreamStop;

                    #endregion
                }
                else if (buttonContent == c_StreamStop)
                {
                    #region stop Stream

                    try
                    {
                        // Trace lines bracket StreamStop and are flushed at once, so a log shows
                        // whether the call returned.
                        Trace.WriteLine("About to call m_vfuCameraObject.StreamStop()");
                        Trace.Flush();
                        m_vfuCameraObject.StreamStop();
                        Trace.WriteLine("Called m_vfuCameraObject.StreamStop()");
                        Trace.Flush();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error: " + ex);
                    }

                    if (checkBoxTriggerMode.IsChecked.HasValue)
                        if (checkBoxTriggerMode.IsChecked.Value)
                            buttonTrigger.Visibility = Visibility.Hidden;

                    button_Image.IsEnabled = true;
                    comboBox_ImageFormatSelector.IsEnabled = true;
                    // Clears the fps readout, which only MeasureFramerate updates.
                    label_fps.Content = "";
                    button_Stream.Content = c_StreamStart;

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Errors outside the inner try blocks, such as a Bayer format or an unmatched
                // format text, go to Utils.HandleException instead of a message box.
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Inverse of the selector texts: each constant maps to one VfImageFormat, and any other
        /// text, including an empty selection, throws NotImplementedException.
        /// </summary>
        private VfImageFormat StringToVfImageFormat(string stringVfImageFormat)
        {
            switch (stringVfImageFormat)
            {
                #region Normal Image Formats

                case c_VfImageFormatRaw8:
                    return VfImageFormat.VFI_RAW_8;

                case c_VfImageFormatGrey8:
                    return VfImageFormat.VFI_GREY_8;

                case c_VfImageFormatBGR888:
                    return VfImageFormat.VFI_BGR_888;

                case c_VfImageFormatRGB888:
                    return VfImageFormat.VFI_RGB_888;

                case c_VfImageFormatRaw10:
                    return VfImageFormat.VFI_RAW_10;

                case c_VfImageFormatGrey10:
                    return VfImageFormat.VFI_GREY_10;

                case c_VfImageFormatBGR101010:
                    return VfImageFormat.VFI_BGR_101010;

                case c_VfImageFormatRGB101010:
                    return VfImageFormat.VFI_RGB_101010;

                case c_VfImageFormatBitmap:
                    return VfImageFormat.VFI_BITMAP;


                #endregion

                case c_VfImageFormatBitmapGrey:
                    return VfImageFormat.VFI_BITMAP_GREY;

                #region information only Image Formats

                case c_VfImageFormatRawBayer8RG:
                    return VfImageFormat.VFI_RAW_BAYER_8_RG;

                case c_VfImageFormatRawBayer8GR:
                    return VfImageFormat.VFI_RAW_BAYER_8_GR;

                case c_VfImageFormatRawBayer8BG:
                    return VfImageFormat.VFI_RAW_BAYER_8_BG;

                case c_VfImageFormatRawBayer8GB:
                    return VfImageFormat.VFI_RAW_BAYER_8_GB;

                case c_VfImageFormatRawBayer10RG:
                    return VfImageFormat.VFI_RAW_BAYER_10_RG;

                case c_VfImageFormatRawBayer10GR:
                    return VfImageFormat.VFI_RAW_BAYER_10_GR;

                case c_VfImageFormatRawBayer10BG:
                    return VfImageFormat.VFI_RAW_BAYER_10_BG;

                case c_VfImageFormatRawBayer10GB:
                    return VfImageFormat.VFI_RAW_BAYER_10_GB;


                #endregion
                default:
                    throw new NotImplementedException();
            }
        }
        #endregion

        #region "StreamErrorCallback"
        /// <summary>
        /// Stream errors are written only to the console; the stream button and other controls keep
        /// their current state.
        /// </summary>
        private void StreamErrorCallback(Exception exception)
        {
            Console.WriteLine("Error: Stream. ExceptionMessage: " + exception.Message);
            return;
        }
        #endregion

        #region "ConvertSkipFactorToByte"
        /// <summary>
        /// Turns a skip factor into its divisor for the stream size calculation, for example
        /// SkipFactor_x4 into 4; any other value throws NotImplementedException.
        /// </summary>
        private static byte ConvertSkipFactorToByte(SkipFactor skipfactorIn)
        {
            switch (skipfactorIn)
            {
                case SkipFactor.SkipFactor_x1:
                    return 1;
                case SkipFactor.SkipFactor_x2:
                    return 2;
                case SkipFactor.SkipFactor_x4:
                    return 4;
                case SkipFactor.SkipFactor_x8:
                    return 8;
                case SkipFactor.SkipFactor_x16:
                    return 16;
                case SkipFactor.SkipFactor_x32:
                    return 32;
                default:
                    throw new NotImplementedException();
            }
        }

        #endregion

        #region "ConvertVfImageToBitmapSource"
        //##################################################################################

        private void ConvertVfImageToBitmapSource(VfImage image, ref WriteableBitmap imageBitmapSource)
        {
            #region if image byte array
            // Chooses a copy path from the runtime type of ImageData. For a byte array, the whole
            // bitmap rectangle is written with the stride from StrideCalculate, so the array must
            // hold at least stride times height bytes; Bgr24 at 640 pixels wide gives a stride of
            // 1920.
            if (image.ImageData is byte[])
            {
                Array imageDataArray = (Array)image.ImageData;
                int stride = this.StrideCalculate(image);
                imageBitmapSource.WritePixels(new Int32Rect(0, 0, imageBitmapSource.PixelWidth, imageBitmapSource.PixelHeight), imageDataArray, stride, 0);
            }
            #endregion

            #region if image ushort array
            else if (image.ImageData is ushort[])
            {
                //ushort values
                Array imageDataArray = Array.ConvertAll((ushort[])image.ImageData, UshortToByte);
                // Each ushort sample becomes one byte through UshortToByte before writing, so the
                // stride counts one byte per channel, the same as the 8-bit formats.
                int stride = this.StrideCalculate(image);
                imageBitmapSource.WritePixels(new Int32Rect(0, 0, imageBitmapSource.PixelWidth, imageBitmapSource.PixelHeight), imageDataArray, stride, 0);
            }
            #endregion

            #region if image bitmap
            else if (image.ImageData is System.Drawing.Bitmap)
            {
                // The bitmap path ignores StrideCalculate and uses the stride GDI+ reports for the
                // locked data, which includes any row padding.
                System.Drawing.Bitmap bmp = (System.Drawing.Bitmap)image.ImageData;

                // Lock the bitmap's bits.  
                System.Drawing.Rectangle rect;

                rect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);

                // Locking as Format24bppRgb makes GDI+ deliver 24-bit pixels whatever the bitmap's
                // own format; that layout stores bytes in blue, green, red order, which matches
                // the Bgr24 display bitmap the bitmap formats map to.
                BitmapData bmpData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                // The buffer size passed is stride * height, so the padded rows of the locked data
                // are covered. For example, 640x480 gives 1920 * 480 = 921600 bytes.
                imageBitmapSource.WritePixels(new Int32Rect(0, 0, imageBitmapSource.PixelWidth, imageBitmapSource.PixelHeight), bmpData.Scan0, bmpData.Stride * bmp.Height, bmpData.Stride);

                // Unlock the bits.  
                bmp.UnlockBits(bmpData);
            }
            #endregion

            #region other
            else
            {
                // Any other ImageData type throws NotSupportedException, which both callers report
                // as an error.
                throw new NotSupportedException();
            }
            #endregion
        }

        //##################################################################################
        #endregion

        #region "AllocWritableBitmap"
        private void AllocWriteableBitmap(int pixelWidth, int pixelHeight, int dpix, int dpiy, PixelFormat pixelFormat, BitmapPalette bitmapPalette, out WriteableBitmap imageBitmap)
        {
            // Thin wrapper around the WriteableBitmap constructor; callers pass 96 dpi and a null
            // palette, which the Gray8, Bgr24 and Rgb24 formats used here do not need.
            imageBitmap = new WriteableBitmap(pixelWidth, pixelHeight, dpix, dpiy, pixelFormat, bitmapPalette);
        }
        #endregion

        #region ConvertBitmapToBitmapSource

        private BitmapSource ConvertDrawingBitmapToBitmapSource(System.Drawing.Bitmap source)
        {
            // Builds a WPF BitmapSource from a GDI bitmap handle for the whole image, with no
            // cropping or scaling.
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(source.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        #endregion
        //##################################################################################

        #region "Stride Calculate"
        public int StrideCalculate(VfImage image)
        {
            // Returns bytes per row after every channel has been reduced to one byte, with no row
            // padding. For example, RGB_888 or BGR_101010 at 640 pixels wide gives 1920, and
            // GREY_10 at 640 pixels gives 640, since its ushort samples are reduced to bytes
            // first.
            switch (image.ImageFormat)
            {
                case VfImageFormat.VFI_RAW_BAYER_8_RG:
                case VfImageFormat.VFI_RAW_BAYER_8_GR:
                case VfImageFormat.VFI_RAW_BAYER_8_BG:
                case VfImageFormat.VFI_RAW_BAYER_8_GB:
                case VfImageFormat.VFI_GREY_8:
                case VfImageFormat.VFI_BITMAP:
                case VfImageFormat.VFI_BITMAP_GREY:
                    return image.ImageWidth;

                case VfImageFormat.VFI_RGB_888:
                case VfImageFormat.VFI_BGR_888:
                case VfImageFormat.VFI_INTERLEAVED_BGR_RAW_10:
                    return image.ImageWidth * 3;

                case VfImageFormat.VFI_RAW_BAYER_10_RG:
                case VfImageFormat.VFI_RAW_BAYER_10_GR:
                case VfImageFormat.VFI_RAW_BAYER_10_BG:
                case VfImageFormat.VFI_RAW_BAYER_10_GB:
                case VfImageFormat.VFI_GREY_10:
                    return image.ImageWidth;

                case VfImageFormat.VFI_RGB_101010:
                case VfImageFormat.VFI_BGR_101010:
                    return image.ImageWidth * 3;

                case VfImageFormat.VFI_RAW_8:
                case VfImageFormat.VFI_RAW_10:
                    // RAW_8 and RAW_10 have no stride here and throw NotSupportedException; any
                    // other value not listed throws ArgumentOutOfRangeException.
                    throw new NotSupportedException("ImageFormat is invalid for use in VfImage structure.");

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        #region Helper Methods


        /// <summary>
        /// Reduces a sample to one byte by integer division by 4, so 1023 becomes 255, 512 becomes
        /// 128 and 3 becomes 0; a value of 1024 or more gives 256 or more, and the unchecked cast
        /// keeps only the low 8 bits.
        /// </summary>
        private byte UshortToByte(ushort value)
        {
            if (value == 0)
                return (byte)value;
            else
                return (byte)(value / 4);
        }

        #endregion

        #region "ImageCallback "
        /// <summary>
        /// Called by the camera library for every streamed frame. It queues a frame for the UI only
        /// when no earlier frame is still pending, so a slow UI shows fewer frames instead of
        /// building a backlog.
        /// </summary>
        private void ImageCallbackMethod(VFU.VfImage vfImage)
        {
            try
            {
                if (this.m_uiDispatcherOperation == null ||
                   this.m_uiDispatcherOperation.Status == DispatcherOperationStatus.Completed)
                {
                    // Copies the size and format into a new VfImage, so the queued UI work refers
                    // only to this copy and not to the camera's image object.
                    VfImage imageReference = new VfImage
                    {
                        ImageWidth = vfImage.ImageWidth,
                        ImageHeight = vfImage.ImageHeight,
                        ImageFormat = vfImage.ImageFormat,
                    };
                    switch (vfImage.ImageFormat)
                    {
                        case VfImageFormat.VFI_RAW_BAYER_8_RG:
                        case VfImageFormat.VFI_RAW_BAYER_8_GR:
                        case VfImageFormat.VFI_RAW_BAYER_8_BG:
                        case VfImageFormat.VFI_RAW_BAYER_8_GB:
                        case VfImageFormat.VFI_RGB_888:
                        case VfImageFormat.VFI_BGR_888:
                        case VfImageFormat.VFI_GREY_8:
                        case VfImageFormat.VFI_INTERLEAVED_BGR_RAW_10:
                            // Clone makes a separate array, so the pixel data handed to the UI
                            // thread stays valid after this callback returns.
                            imageReference.ImageData = ((byte[])vfImage.ImageData).Clone();
                            break;

                        case VfImageFormat.VFI_RAW_BAYER_10_RG:
                        case VfImageFormat.VFI_RAW_BAYER_10_GR:
                        case VfImageFormat.VFI_RAW_BAYER_10_BG:
                        case VfImageFormat.VFI_RAW_BAYER_10_GB:
                        case VfImageFormat.VFI_RGB_101010:
                        case VfImageFormat.VFI_BGR_101010:
                        case VfImageFormat.VFI_GREY_10:
                            // 10-bit formats arrive as ushort arrays and are cloned the same way;
                            // UshortToByte reduces them later on the UI thread.
                            imageReference.ImageData = ((ushort[])vfImage.ImageData).Clone();
                            break;

                        case VfImageFormat.VFI_BITMAP:
                        case VfImageFormat.VFI_BITMAP_GREY:
                            // The bitmap clone belongs to the UI update, which disposes it in its
                            // finally block.
                            imageReference.ImageData = ((System.Drawing.Bitmap)vfImage.ImageData).Clone();
                            break;

                        case VfImageFormat.VFI_RAW_8:
                        case VfImageFormat.VFI_RAW_10:
                            // RAW_8 and RAW_10 frames are refused, and the exception ends up in
                            // the message box below.
                            throw new NotSupportedException("ImageFormat is invalid for use in VfImage structure.");

                        default:
                            throw new NotImplementedException();

                    }
                    // Storing the operation is what lets the next callback see whether this frame
                    // is still pending; Send is the dispatcher's highest priority.
                    this.m_uiDispatcherOperation = Dispatcher.BeginInvoke(DispatcherPriority.Send, new UpdateDisplayDelegate_Raw(Callback_UpdateUI_Image), imageReference);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Camera Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread for each queued frame: copies pixels into m_writeableBitmap,
        /// points the current display target at it, and counts the frame for the fps readout. A
        /// bitmap clone carried in the frame is disposed in the finally block, even when the copy
        /// fails.
        /// </summary>
        private void Callback_UpdateUI_Image(VfImage vfImage)
        {
            try
            {
                // The frame must match the size of the bitmap allocated at stream start, because
                // the whole bitmap rectangle is written.
                ConvertVfImageToBitmapSource(vfImage, ref m_writeableBitmap);

                lock (m_lockFullScreen)
                {
                    if (this.m_windowFullScreen != null)
                    {
                        this.m_windowFullScreen.imageFullScreen.Source = m_writeableBitmap;
                    }
                    else
                    {
                        this.image1.Source = m_writeableBitmap;
                    }
                }

                #region measure frame rate

                MeasureFramerate();
                #endregion
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Camera Error: " + ex.Message);
            }
            finally
            {
                (vfImage.ImageData as System.Drawing.Bitmap)?.Dispose();
            }
        }

        /// <summary>
        /// Starts the stopwatch on the first frame of a run and stops it when the counter reaches
        /// 21, so the time covers 20 frame intervals. For example, 1000 ms gives 20000 / 1000 =
        /// 20.00 fps, shown with two decimals.
        /// </summary>
        private void MeasureFramerate()
        {
            if (m_FPS20 == 0)
            {
                this.MESS_watch_time_WaitTime.Start();
            }
            m_FPS20++;
            if (m_FPS20 == 21)
            {
                this.MESS_watch_time_WaitTime.Stop();
                MESS_time_ms = MESS_watch_time_WaitTime.ElapsedMilliseconds;
                MESS_watch_time_WaitTime.Reset();
                m_FPS20 = 0;

                double FPS = (20000.0 / MESS_time_ms);
                this.label_fps.Content = String.Format("{0:f}", FPS);
            }
        }

        #endregion

        #region triggering Features dependet on m_vfuCameraObject TriggerModeGet 
        /// <summary>
        /// Applies the chosen ROI preset. If the ROI window rejects it, the selection is set back
        /// to the combo box's Text, with INIT_NoEvents raised so the reset does not run this
        /// handler again.
        /// </summary>
        private void comboBox_ImageRoiPreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (INIT_NoEvents == true) return;
            bool success;
            success = m_WindowImageRoi.UpdatePreset(this.comboBox_ImageRoiPresetsSelector.SelectedValue.ToString());
            if (success == false)
            {
                INIT_NoEvents = true;
                this.comboBox_ImageRoiPresetsSelector.SelectedValue = ((ComboBox)e.Source).Text;
                INIT_NoEvents = false;
            }
        }

        /// <summary>
        /// Shows the settings window whose constant matches the clicked tree header; the windows
        /// already exist and are only made visible. Any header without a case shows a "not
        /// supported" message.
        /// </summary>
        private void treeView_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var tvi = treeView.SelectedItem as TreeViewItem;
            if (tvi == null) return;
            switch ((string)tvi.Header)
            {
                case c_treeViewString_ImageSettings:
                    m_WindowImageRoi.Visibility = Visibility.Visible;
                    break;
                case c_treeViewString_BrightnessControl:
                    this.m_WindowBrightnessControl.Visibility = Visibility.Visible;
                    break;
                case c_treeViewString_CameraSettings:
                    this.m_WindowCameraSettings.Visibility = Visibility.Visible;
                    break;
                case c_treeViewString_WhiteBalance:
                    this.m_WindowWhiteBalance.Visibility = Visibility.Visible;
                    break;
                case c_treeViewString_UserFlash:
                    this.m_WindowUserFlash.Visibility = Visibility.Visible;
                    // The user flash controls are refreshed from the camera each time the window
                    // is shown, not only when it is created.
                    this.m_WindowUserFlash.UpdateControls();
                    break;
                case c_treeViewString_Hdr:
                    // This item is added only for V024 cameras, the same condition under which
                    // m_WindowSensorHdr is created.
                    this.m_WindowSensorHdr.Visibility = Visibility.Visible;
                    break;
                default:
                    MessageBox.Show("Window is not supported.");
                    break;
            }
        }


        /// <summary>
        /// Applies the chosen Stretch to whichever image control currently displays the bitmap;
        /// while the window is not visible the change is ignored, and an unmatched text keeps
        /// Stretch.None.
        /// </summary>
        private void comboBox_Stretch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                ComboBoxItem cbi = this.comboBox_Stretch.SelectedItem as ComboBoxItem;
                if (cbi != null)
                {
                    string buttonString = (string)cbi.Content;
                    Stretch stretch = Stretch.None;
                    switch (buttonString)
                    {
                        case "None":
                            stretch = Stretch.None;
                            break;
                        case "Uniform":
                            stretch = Stretch.Uniform;
                            break;
                        case "UniformToFill":
                            stretch = Stretch.UniformToFill;
                            break;
                    }

                    lock (m_lockFullScreen)
                    {
                        if (this.m_windowFullScreen != null)
                        {
                            this.m_windowFullScreen.imageFullScreen.Stretch = stretch;
                        }
                        else
                        {
                            this.image1.Stretch = stretch;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Switches the camera to software trigger. It shows the timeout checkbox, shows the
        /// timeout box and label only if that checkbox is checked, and shows the trigger button
        /// only if a stream is already running.
        /// </summary>
        private void checkBoxTriggerMode_Checked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents == true) return;

            checkBox_TimeOutGetImage.Visibility = Visibility.Visible;
            if (checkBox_TimeOutGetImage.IsChecked == true)
            {
                textBox_timeOutTriggerImage.Visibility = Visibility.Visible;
                label_TimeOutImageGet.Visibility = Visibility.Visible;
            }
            else
            {
                textBox_timeOutTriggerImage.Visibility = Visibility.Hidden;
                label_TimeOutImageGet.Visibility = Visibility.Hidden;
            }

            m_vfuCameraObject.IsStreamRunning(out bool isRunning);
            if (isRunning == true)
            {
                buttonTrigger.Visibility = Visibility.Visible;
            }
            try
            {
                // A failure to set the mode is reported, but the checkbox stays checked and the
                // controls shown above stay visible.
                m_vfuCameraObject.TriggerModeSet(TriggerMode.TriggerMode_Software);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        /// <summary>
        /// Switches the camera back to free running, hides the timeout controls, and always hides
        /// the trigger button, even if TriggerModeSet throws.
        /// </summary>
        private void checkBoxTriggerMode_Unchecked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents == true) return;

            try
            {
                checkBox_TimeOutGetImage.Visibility = Visibility.Hidden;
                textBox_timeOutTriggerImage.Visibility = Visibility.Hidden;
                label_TimeOutImageGet.Visibility = Visibility.Hidden;
                m_vfuCameraObject.TriggerModeSet(TriggerMode.TriggerMode_Off);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
            buttonTrigger.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Fires one software trigger; the button is visible only while streaming in trigger mode.
        /// </summary>
        private void buttonTrigger_Click(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents == true) return;
            try
            {
                m_vfuCameraObject.SoftwareTriggerPerform();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        /// <summary>
        /// Only toggles visibility of the timeout box and label; the timeout value is read
        /// elsewhere.
        /// </summary>
        private void checkBox_TimeOutGetImage_Checked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents == true) return;
            try
            {
                textBox_timeOutTriggerImage.Visibility = Visibility.Visible;
                label_TimeOutImageGet.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        /// <summary>
        /// Hides the timeout box and label again; camera settings are not changed.
        /// </summary>
        private void checkBox_TimeOutGetImage_Unchecked(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents == true) return;
            try
            {
                textBox_timeOutTriggerImage.Visibility = Visibility.Hidden;
                label_TimeOutImageGet.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        #endregion

        /// <summary>
        /// Opens a new full-screen window each time the box is checked, under the display lock so
        /// frame updates see a consistent target. An existing image moves to it and image1 is
        /// cleared; with no image yet, later frames go there directly.
        /// </summary>
        private void checkBoxFullScreen_Checked(object sender, RoutedEventArgs e)
        {
            lock (m_lockFullScreen)
            {
                this.m_windowFullScreen = new WindowFullScreen(this);
                this.m_windowFullScreen.Show();

                if (m_writeableBitmap != null)
                {
                    this.m_windowFullScreen.imageFullScreen.Source = m_writeableBitmap;
                    this.image1.Source = null;
                }
            }
        }

        /// <summary>
        /// Moves the image back to image1 when one exists. The full-screen window is closed and the
        /// field cleared only while that window is still visible.
        /// </summary>
        private void checkBoxFullScreen_Unchecked(object sender, RoutedEventArgs e)
        {
            lock (m_lockFullScreen)
            {
                if (m_writeableBitmap != null)
                {
                    this.m_windowFullScreen.imageFullScreen.Source = null;
                    this.image1.Source = m_writeableBitmap;
                }

                if (this.m_windowFullScreen.IsVisible == true)
                {
                    this.m_windowFullScreen.Close();
                    this.m_windowFullScreen = null;
                }
            }
        }


        /// <summary>
        /// Tears the window down in order: HDR window cleanup, the shutdown flag, every child
        /// window that exists, the owner notification, and finally a stream stop.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_vfuCameraObject is V024Cam && this.m_WindowSensorHdr != null)
            {
                this.m_WindowSensorHdr.CloseCameraWindow();
            }

            m_CloseCameraWindows = true;

            if (m_windowFullScreen != null)
            {
                m_windowFullScreen.Close();
            }

            if (m_WindowBrightnessControl != null)
            {
                m_WindowBrightnessControl.Close();
            }

            if (m_WindowCameraSettings != null)
            {
                m_WindowCameraSettings.Close();
            }

            if (m_WindowImageRoi != null)
            {
                m_WindowImageRoi.Close();
            }

            if (m_WindowUserFlash != null)
            {
                m_WindowUserFlash.Close();
            }

            if (m_WindowWhiteBalance != null)
            {
                m_WindowWhiteBalance.Close();
            }
            
            if (m_WindowSensorHdr != null)
            {
                m_WindowSensorHdr.Close();
            }

            // The owner is told about the close only when the user or other code closed the window
            // directly; CloseCameraWindow clears m_pingBack to skip this.
            if (m_pingBack == true)
            {
                if (m_WindowClosing != null)
                    m_WindowClosing(this);
            }

            try
            {
                bool isRunning;
                // The stream state is checked with two IsStreamRunning overloads before stopping,
                // and StreamStop runs only if both report a running stream.
                m_vfuCameraObject.IsStreamRunning(false, out isRunning);
                if (isRunning)
                {
                    m_vfuCameraObject.IsStreamRunning(out var dummyStreamRunning);
                    if (dummyStreamRunning)
                    {
                        m_vfuCameraObject.StreamStop();
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Usage = m_vfuCameraObject.StreamStop() after m_vfuCameraObject.Dispose()
                // Ignored. That's not our fault.
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        /// <summary>
        /// Closes the window without calling the owner's closing callback, by clearing m_pingBack
        /// before Close so Window_Closing skips the notification.
        /// </summary>
        public void CloseCameraWindow()
        {
            m_pingBack = false;
            this.Close();
        }


        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
    }
}
