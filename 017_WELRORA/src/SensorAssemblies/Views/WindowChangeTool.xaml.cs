/*
 * Dialog around ViewModelChangeTool. It can also add tool-to-camera offset controls and a tweezer
 * control, each shown in its own group only when supplied. When the window closes with unsaved
 * changes, the user must confirm. Any answer other than Yes keeps the window open, while Yes rolls
 * the tool and axis back through Cancel.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SensorAssemblies.ViewModels;
using WELRORA.UtilsManaged;

namespace WELRORA.SensorAssemblies.Views
{
    /// <summary>
    /// Interaction logic for WindowChangeTool.xaml
    /// </summary>
    public partial class WindowChangeTool : Window
    {
        /// <summary>
        /// Set only by the three-argument constructor and read in Window_Closing.
        /// </summary>
        ViewModelChangeTool _viewmodel;
        
        public WindowChangeTool()
        {
            InitializeComponent();
        }

        public WindowChangeTool(ViewModelChangeTool viewmodel, List<UserControl> toolToCameraControls, UIElement changeTweezerControl)
            : this()
        {
            _viewmodel = viewmodel;

            DataContext = viewmodel;

            // A null or empty list leaves the offset group's visibility as the XAML sets it.
            if (toolToCameraControls != null && toolToCameraControls.Count > 0)
            {
                Group_ToolToCameraOffset.Visibility = Visibility.Visible;
                
                foreach (var control in toolToCameraControls)
                {
                    Panel_ToolToCameraOffset.Children.Add(control);
                }
            }

            if (changeTweezerControl != null)
            {
                Group_TweezerSettings.Visibility = Visibility.Visible;

                Panel_TweezerSettings.Children.Add(changeTweezerControl);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_viewmodel.UnsavedChanges)
            {
                // No is the default button, so the window closes only on an explicit Yes.
                if (MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(GetWindow(this), "Are you sure you want to cancel? Changes will not be saved.",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
                {
                    e.Cancel = true;
                }
                else
                {
                    _viewmodel.Cancel();
                }
            }
        }
    }
}
