/*
 * Dialog that hosts the editor control supplied by a BaseMethod and lets the user save that method
 * as an XML template. The constructor embeds the control, and the save handler names the method
 * after the chosen file before writing it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using WELRORA.UtilsManaged;
using System.IO;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public partial class WindowEditMethod : Window
    {
        private BaseMethod method;
        private string dirForMethods;

        public WindowEditMethod(Window ownerWindow, BaseMethod baseMethod, string dirForMethods, MachineParameters machineParameters)
        {
            InitializeComponent();
            Utils.CopyWindowStyle(this, ownerWindow);

            this.method = baseMethod;
            // Title shows name and runtime type, e.g. name Peel1 on a MethodPeel gives 'Peel1'
            // [MethodPeel].
            this.Title = string.Format("'{0}' [{1}]", baseMethod.Name, baseMethod.GetType().Name);
            this.dirForMethods = dirForMethods;

            // Load the UserControl for the given measurement
            UserControl uc = method.GetUserControlMethod(ownerWindow, machineParameters);
            // A method may supply no control; the window then shows an empty placeholder.
            if (uc != null)
            {
                placeHolderAnyUserControl.Children.Add(uc);
            }

            Unloaded += (s, e) =>
            {
                // Clearing on unload detaches the method's control from this window's tree.
                placeHolderAnyUserControl.Children.Clear();
            };

            Activated += (s, e) => Utils.IndicateShowingDialog(this, false);
            Deactivated += (s, e) => Utils.IndicateShowingDialog(this, true);
        }

        private void DoDataExchangeUpdateDataContext()
        {
            Utils.DoDataExchangeUpdateDataContext(this);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(this.GetType().Name + ".btnSave_Click");
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Measurement Template (*.xml)|*.xml";
                saveFileDialog.FileName = method.Name;
                if (saveFileDialog.ShowDialog() == true)
                {
                    // The name comes from the chosen file before writing, so the XML holds it,
                    // e.g. choosing Peel2.xml renames the method to Peel2.
                    method.Name = Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
                    Utils.XmlWrite(saveFileDialog.FileName, method, null, "WELRORA Measurement Method");
                    this.DialogResult = true;
                }
                else
                {
                    // Cancelling closes without setting DialogResult, so a ShowDialog caller gets
                    // false.
                    Close();
                }
            }
            catch (Exception exc)
            {
                // Failures are only traced; the window stays open and DialogResult is left unset.
                Trace.WriteLine(Utils.DescribeException(exc));
            }
        }

    }
}
