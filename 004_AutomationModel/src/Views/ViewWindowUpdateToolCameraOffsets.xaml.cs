using System.Windows;
using System.Windows.Controls;
using AutomationModel.Helpers;
using WELRORA.AutoFocus.Interfaces;
using WELRORA.SharedClasses;

namespace AutomationModel.Views
{
    public partial class ViewWindowUpdateToolCameraOffsets : Window, IView
    {
        /// <summary>
        /// Builds the window declared as an IView; its markup holds no controls.
        /// </summary>
        public ViewWindowUpdateToolCameraOffsets()
        {
            InitializeComponent();
        }
    }
}
