using System;
using System.Windows;
using System.Windows.Controls;
using HalconDotNet;
using System.Reflection.Emit;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.PatternRecognition
{
    public partial class UserControlImageProcessingMonitor : UserControl
    {
        //---------------------------------------------------------- Properties
        HWindow halconControl;
        //---------------------------------------------------------- Constructor
        public UserControlImageProcessingMonitor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Caches the control's Halcon window once it reports initialization; until this runs,
        /// GetImageProcessingMonitor returns null.
        /// </summary>
        public void hWindowControlWPF_HInitWindow(object sender, EventArgs e)
        {
            try
            {
                if (windowHalconControl != null)
                {
                    halconControl = windowHalconControl.HalconWindow;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Returns the window cached at initialization, or null if initialization has not run yet.
        /// </summary>
        public HWindow GetImageProcessingMonitor()
        {
            return halconControl;
        }

        public void SetPictureAreaHeight(double aspectratio)
        {
            // Invoke runs the resize on the UI thread and blocks until it finishes, so worker
            // threads can call this method.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Scales the current height rather than setting a fixed one, so repeated calls
                // compound: a height of 300 with ratio 0.75 becomes 225, then 168.75.
                windowHalconControl.Height = windowHalconControl.Height * aspectratio;
            }));
        }
    }
}
