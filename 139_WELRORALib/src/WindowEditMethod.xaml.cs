using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    /// <summary>
    /// Interaction logic for WindowEditMethod.xaml
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class WindowEditMethod : Window
    {
        private BaseMethod method = null;
        private string dirForMethods = null;

        /// <summary>
        /// initializes a new instance of the <see cref="WindowEditMethod"/> class.
        /// </summary>
        /// <param name="ownerWindow">the owner window</param>
        /// <param name="baseMethod">the method to edit</param>
        /// <param name="dirForMethods">the owners method dir</param>
        /// <param name="machineParameters">the machine parameters</param>
        public WindowEditMethod(Window ownerWindow, BaseMethod baseMethod, string dirForMethods, MachineParameters machineParameters)
        {
            InitializeComponent();

            Utils.CopyWindowStyle(this, ownerWindow);
            this.method = baseMethod;
            // The title shows the quoted method name, then the concrete method type name in
            // brackets.
            this.Title = string.Format("'{0}' [{1}]", baseMethod.Name, baseMethod.GetType().Name);
            this.dirForMethods = dirForMethods;

            // add methodspecific UserControl
            UserControl uc = method.GetUserControlMethod( ownerWindow, machineParameters );
			// A method may supply no control; the window then shows only the Save and Cancel
			// buttons.
			if ( uc != null ) {
				placeHolderAnyUserControl.Children.Add( uc );
			}

            // A WPF element can have only one parent, so the method's control is detached on
            // unload. Without this, a control handed out again could not be added to another
            // window.
            this.Unloaded += delegate (object s, RoutedEventArgs e)
            {
                placeHolderAnyUserControl.Children.Clear();
            };

			// shows a nice transparent grey overlay (made with a semi transparent grey bitmap) instead of the default black and white overlay that appeared when the cursor moved over this window dialog.
			Activated += delegate(object s, EventArgs e)
			{
				Utils.IndicateShowingDialog(this, false);
			};

			Deactivated += delegate(object s, EventArgs e)
			{
				Utils.IndicateShowingDialog(this, true);
			};
        }

        /// <summary>
        /// MANDATORY! Copies all changes from the UI to the backing source for binding in this window.<br/>
        /// Don't forget to name all filled in values and name the control while in view, or else buttons won't be able to copy changes from the UI to the backing source, and will feature disappearing updated text.
        /// </summary>
        private void DoDataExchangeUpdateDataContext()
        {
            Utils.DoDataExchangeUpdateDataContext( this );
        }

		private void btnSave_Click( object sender, RoutedEventArgs e )
		{
            Trace.WriteLine(this.GetType().Name + ".btnSave_Click");
			try
			{
				SaveFileDialog dlg = new SaveFileDialog();
				dlg.Filter = "Measurement Template (*.xml)|*.xml";
				dlg.FileName = method.Name;
				// Falls back to Utils.BaseDir when no method directory is given or it no longer
				// exists.
				if ( !string.IsNullOrEmpty( dirForMethods ) && System.IO.Directory.Exists( dirForMethods ) )
				{
					dlg.InitialDirectory = dirForMethods;
				}
				else
				{
					dlg.InitialDirectory = Utils.BaseDir;
				}

				bool? dialogResult = dlg.ShowDialog();
				// Only an explicit OK from the file dialog saves; a false or null result counts as
				// cancel.
				if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
				{
					// The method is renamed to the chosen file name before writing, so the saved
					// XML carries that name. The rename stays in place even if the write throws.
					method.Name = System.IO.Path.GetFileNameWithoutExtension(dlg.FileName);
					Utils.XmlWrite( dlg.FileName, method, null, "WELRORA Measurement Method");
					// Setting DialogResult closes the window and makes ShowDialog return true. WPF
					// allows this only when the window was shown with ShowDialog.
					DialogResult = true;
				}
				else
				{
					// the user cancelled saving: close the window
					Close();					
				}
			}
			catch( Exception exc )
			{
				// After an exception the window stays open and DialogResult stays unset.
				Utils.HandleException( exc );
			}
		}
	}
}
