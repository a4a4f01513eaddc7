/*
 * A WPF control for a measurement unit: it holds the unit, a head and the machine parameters,
 * binds the head to a group box, and on a button click opens the unit's own editing dialog.
 * MUPropertiesChanged is raised only when that dialog is confirmed.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using WELRORA.Lib;

namespace WELRORA.CondorDevices
{
#pragma warning disable 612, 618
    /// <summary>
    /// UI for the measurementunit 
    /// </summary>
    public partial class UserControlBaseMU : UserControl
    {

        public event EventHandler<EventArgs> MUPropertiesChanged;
        protected virtual void OnMUPropertiesChanged(EventArgs e)
        {
            // The delegate is copied to a local so the null check and the call use the same
            // subscriber list.
            EventHandler<EventArgs> handler = MUPropertiesChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        /// <summary>
        /// IBaseMeasurementUnit measurement unit connected.
        /// </summary>
        public IBaseMeasurementUnit Mu { get; set; }


        private IHead _iHead;
        public IHead Head
        {
            get { return _iHead; }
            set
            {
                _iHead = value;
                // Assigning Head also rebinds groupControllerBoardHead, so the group box's
                // bindings follow the new head.
                groupControllerBoardHead.DataContext = _iHead;
            }
        }

        /// <summary>
        /// Measurementsmachine parameters
        /// </summary>
        public MachineParameters MachineParameters { get; set; }

        /// <summary>
        /// UserControlBaseMU
        /// </summary>
        public UserControlBaseMU()
        {
            InitializeComponent();
        }


        /// <summary>
        /// btnEditMUProperties_Click
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void btnEditMUProperties_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(WELRORA.UtilsManaged.Utils.Timestamp + " btnEditMUProperties_Click");
            try
            {
                // With no Mu assigned, the click does nothing.
                if (Mu != null)
                {
                    Window window = Mu.GetWindowForEditingMU(_iHead, WELRORA.UtilsManaged.Utils.GetParentWindow(this), MachineParameters);
                    // ShowDialog returns a nullable bool; only true raises the event, and false or
                    // null does not.
                    if (window.ShowDialog() == true)
                    {
                        // Handlers receive null as EventArgs and must not read e.
                        OnMUPropertiesChanged(null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from building or showing the window is only traced.
                Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(ex));
            }
        }
    }
}
