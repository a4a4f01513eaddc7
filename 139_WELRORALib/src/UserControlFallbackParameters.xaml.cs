/*
 * Code-behind for a WPF control that edits fallback parameters. When the DataContext becomes a
 * FallbackParameters object, the clean-surface speed box is bound to its cleanSurfaceParameters.
 * After any DataContext change and each click of the enable box, EvaluateControls enables the
 * speed box only while the box is checked.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Lib
{
    /// <summary>
    /// Interface logic for UserControlFallbackParameters.xaml
    /// </summary>
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public partial class UserControlFallbackParameters : System.Windows.Controls.UserControl
    {
        #region Ctors
        public UserControlFallbackParameters() 
				{
						InitializeComponent();

						DataContextChanged += new DependencyPropertyChangedEventHandler( UserControlFallbackParameters_DataContextChanged );
				}

				void UserControlFallbackParameters_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
				{
						FallbackParameters parameters = DataContext as FallbackParameters;
						if ( parameters != null )
						{
								tbCleanSurfaceSpeed.DataContext = parameters.cleanSurfaceParameters;
						}

						EvaluateControls();
				}
        #endregion Ctors

				private void cbEnableCleanSurface_Click( object sender, RoutedEventArgs e )
				{
						Trace.WriteLine(this.GetType().Name + ".cbEnableCleanSurface_Click");
						EvaluateControls();
				}

				private void EvaluateControls()
				{
						// An unchecked or indeterminate (null) box disables the speed field.
						tbCleanSurfaceSpeed.IsEnabled = cbEnableCleanSurface.IsChecked.GetValueOrDefault() == true;
				}
    }
}
