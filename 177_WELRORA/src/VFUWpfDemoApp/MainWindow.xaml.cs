using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using VFU;


namespace VFUWpfDemoApp
{

    using System.ComponentModel;
    using System.Reflection;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /**
     * Start of the MainWindow class. The class contains the main window of the VFUWpfDemoApp.
     */
    public partial class MainWindow : System.Windows.Window
    {
        // Create the list of all cameras
        public List<IVFUCam> m_VfuCameraList = new List<IVFUCam>();

        // Create the list of all camera windows
        List<CameraWindow> m_cameraWindowList = new List<CameraWindow>();

        // Variables used for Plug&Play feature
        private CameraWindow.WindowClosingDelegate m_closingWindowDelegate;
        private PlugAction m_plugAction;
        private IVFUCam[] m_pnpVfuCameraObjects;
        private int m_node;

        // Maps each raw device from the manager to the wrapper stored in m_VfuCameraList
        private Dictionary<IVFUCam, IVFUCam> m_wrappedCameras = new Dictionary<IVFUCam, IVFUCam>();

        // Delegate for refresh of the treeView
        private delegate void RefreshTreeViewDelegate();

        // Object for the synchronization
        private object syncObject = new object();


        // The main window constructor
        public MainWindow()
        {
            InitializeComponent();

            // Actions for the Plug&Play feature
            // Create the PlugInOutCallback																
            VfuCameraManager.Init(PlugInOutCallbackMethod);
            // Start in the plug-in state with the manager's current camera list, so the first
            // RefreshTreeView adds every camera already connected at start-up.
            m_plugAction = PlugAction.Plugin;
            m_pnpVfuCameraObjects = VfuCameraManager.VFUCameraObjects;
            m_closingWindowDelegate = CameraWindowClosingCallback;

            // Refresh TreeView
            RefreshTreeView();
        }

        ///<summary>
        /// Required for the Plug&Play action:
        /// This callback will be called by the DLL, when a camera is connected/disconnected
        /// See also: PlugInOutCallbackDelegate
        ///</summary>
        public void PlugInOutCallbackMethod(PlugAction plugAction, IVFUCam[] pnpVfuCameraObjects)
        {
            try
            {
                lock (syncObject)
                {
                    m_plugAction = plugAction;
                    m_pnpVfuCameraObjects = pnpVfuCameraObjects;
                    // The DLL can call this from a thread other than the UI thread, and the tree
                    // view may only be touched on the UI thread. Invoke waits until the refresh is
                    // done while the lock is held, so a second callback cannot overwrite
                    // m_plugAction or m_pnpVfuCameraObjects in the middle of a refresh.
                    this.Dispatcher.Invoke(DispatcherPriority.Send, new RefreshTreeViewDelegate(RefreshTreeView));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Camera Error: " + ex.Message);
            }
        }

        ///<summary>
        /// The method refreshTreeView() refreshes the list of cameras, e.g. after a manual camera access
        /// or after connecting/disconnecting a camera.
        ///</summary>
        private void RefreshTreeView()
        {
            try
            {

                int cameraNumber = 0;

                // Actions for the Plug&Play feature
                // Add new cameras or delete cameras
                if (m_plugAction == PlugAction.Plugout) // The camera is disconnected
                {
                    // For each removed device, close the windows showing it before dropping it
                    // from the camera list.
                    foreach (var device in m_pnpVfuCameraObjects)
                    {
                        IVFUCam wrappedDevice;
                        if (!m_wrappedCameras.TryGetValue(device, out wrappedDevice))
                        {
                            continue;
                        }
                        m_wrappedCameras.Remove(device);

                        foreach (CameraWindow cameraWindow in m_cameraWindowList)
                        {
                            if (cameraWindow.m_vfuCameraObject.Equals(wrappedDevice))
                            {
                                cameraWindow.CloseCameraWindow();
                            }
                        }

                        m_VfuCameraList.Remove(wrappedDevice);
                    }
                }
                else if (m_plugAction == PlugAction.Plugin) // A new camera is connected
                {
                    foreach (var device in m_pnpVfuCameraObjects)
                    {
                        // Each new device is stored wrapped in vEyeCameraWithLogging, so the list
                        // holds wrappers rather than the raw manager objects.
                        IVFUCam wrappedDevice = new WELRORA.vEye_v1_1.vEyeCameraWithLogging(device);
                        m_wrappedCameras[device] = wrappedDevice;
                        m_VfuCameraList.Add(wrappedDevice);
                    }
                }

                // Count all connected cameras
                cameraNumber = m_VfuCameraList.Count;

                // Refresh the cameras list
                treeView.Items.Clear();
                // Items are added in m_VfuCameraList order. treeView_SelectedItemChanged maps an
                // item's index straight back into m_VfuCameraList, so the two orders must match.
                foreach (IVFUCam VfuCameraObject in m_VfuCameraList)
                {
                    try
                    {
                        // Get the CameraId
                        int tempCamID;
                        VfuCameraObject.CamIdGet(out tempCamID);

                        // Get the camera name
                        string camName = "";
                        VfuCameraObject.CameraNameGet(out camName);
                        // An empty name would give an item with no visible header.
                        if (camName == "")
                        {
                            camName = "Camera (no name)";
                        }

                        // Add camera name to list of cameras
                        TreeViewItem item = new TreeViewItem() { Header = camName, Tag = tempCamID };
                        treeView.Items.Add(item);
                    }
                    catch (Exception)
                    {
                        // Keep the tree aligned with m_VfuCameraList when a camera cannot be read.
                        treeView.Items.Add(new TreeViewItem() { Header = "Camera (unavailable)" });
                    }
                }

                // ui - indication for camera found
                if (cameraNumber > 0)
                {
                    // ui - green circle
                    LinearGradientBrush grad = new LinearGradientBrush(Colors.PaleGreen, Colors.DarkGreen, 120.0);
                    connectionStatus.Fill = grad;

                    // Singular and plural messages differ, so one camera is handled on its own.
                    if (cameraNumber > 1)
                    {
                        label2.Content = cameraNumber.ToString() + " cameras found.";
                    }
                    else
                    {
                        label2.Content = "1 camera found.";
                    }
                }
                else // ui - indication for no camera found
                {
                    // ui - red circle
                    LinearGradientBrush grad = new LinearGradientBrush(Colors.Red, Colors.DarkRed, 120.0);
                    connectionStatus.Fill = grad;

                    label2.Content = "no cameras found.";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Application Error: " + ex.Message, MethodBase.GetCurrentMethod().ToString());
            }
        }



        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = treeView.SelectedItem as TreeViewItem;
            if (item != null)
            {
                // The position of the item in the tree is used as the index into m_VfuCameraList.
                m_node = this.treeView.Items.IndexOf(this.treeView.SelectedItem);
                // Clearing the selection lets the same camera be picked again later, because
                // SelectedItemChanged fires only when the selection changes. The handler is raised
                // again here with no selected item, and the null check above skips that call.
                item.IsSelected = false;
                treeView.Focus();

                // Open the camera window
                CameraWindow newCameraWindow = new CameraWindow(m_VfuCameraList[m_node], m_closingWindowDelegate);

                // Check if window of selected camera is already open
                int newCameraWindowCameraID = newCameraWindow.m_CameraId;

                // The window is built first only to read its camera id. If a window for that id is
                // already open, the new one is closed without being shown, so there is at most one
                // window per camera id.
                for (int i = 0; i < m_cameraWindowList.Count; i++)
                {
                    int cameraWindowCameraID = m_cameraWindowList[i].m_CameraId;
                    if (newCameraWindowCameraID == cameraWindowCameraID)
                    {
                        newCameraWindow.Close();
                        return;
                    }
                }

                // Register the window before showing it so that CameraWindowClosingCallback can
                // find it and remove it.
                m_cameraWindowList.Add(newCameraWindow);

                // Show window
                newCameraWindow.Show();
            }
        }

        // Function is called when closing the MainWindow
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Close all open camera windows
            try
            {
                foreach (CameraWindow cameraWindow in m_cameraWindowList)
                {
                    if (cameraWindow != null)
                    {
                        cameraWindow.CloseCameraWindow();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERROR " + ex);
            }

            // Deinitialize camera management
            VfuCameraManager.Dispose();

        }

        // Will be called after closing the camera window
        private void CameraWindowClosingCallback(CameraWindow cameraWindow)
        {
            // Passed to every CameraWindow through m_closingWindowDelegate. Removing the window
            // lets its camera be opened again from the tree.
            m_cameraWindowList.Remove(cameraWindow);
        }

        private void MenuItem_About_Click(object sender, RoutedEventArgs e)
        {
            Window_Infos window1 = new Window_Infos();
            window1.ShowDialog();
        }


    }
}
