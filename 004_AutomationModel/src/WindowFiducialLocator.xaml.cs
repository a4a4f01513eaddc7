/*
 * Window where an operator manually locates a named fiducial, using a live camera view, a
 * reference image and help text built from resource lines. The chosen outcome is left in
 * LocatorResult, which starts as Wait. The OK and OK-verify buttons set Confirm or ConfirmVerify
 * and close the window. The Cancel handler sets Cancel without calling Close. A joystick window
 * and the log viewer can be opened from here.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Resources = AutomationModel.Resources;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;
using Image = System.Windows.Controls.Image;

namespace AutomationModel
{
    public partial class WindowFiducialLocator
    {
        #region Private attributes

        private ITester _tester;

        #endregion

        public ENFiducialLocatorResult LocatorResult {get; set;}

        #region Public Methods and Operators

        public WindowFiducialLocator()
        {
            this.InitializeComponent();
            // Wait marks that no button has been pressed yet.
            this.LocatorResult = ENFiducialLocatorResult.Wait;
        }

        public WindowFiducialLocator(UIElement cameraui, Window owner, string fiducialname, ITester tester, byte[] bitmap,
            bool manual) : this()
        {
            System.Diagnostics.Trace.WriteLine("WindowFiducialLocator");
            Title = string.Format("Manually locate {0}", fiducialname);
            _tester = tester;

            Owner = owner;

            // add the camera view
            coCamera.Content = cameraui;

            LoadImage(bitmap, fiducialImage);

            // Instructions
            var instructions = new StringBuilder();
            instructions.AppendLine(Resources.FiducialLocator_Line1);
            instructions.AppendLine();
            instructions.AppendLine(Resources.FiducialLocator_Line2);
            instructions.AppendLine();
            instructions.AppendLine(Resources.FiducialLocator_Line3);
            instructions.AppendLine();
            instructions.AppendLine(Resources.FiducialLocator_Line4);
            // In manual mode only plain OK is offered; the verify option is shown only otherwise.
            if (manual)
            {
                ButtonOKVerify.Visibility = Visibility.Collapsed;
            }
            else
            {
                ButtonOKVerify.Visibility = Visibility.Visible;
            }
            instructions.AppendLine(Resources.FiducialLocator_Line6);
            textHelp.Text = instructions.ToString();

            ButtonCancel.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonCancel_Click");
                LocatorResult = ENFiducialLocatorResult.Cancel;
            };
            ButtonOK.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonOK_Click");
                LocatorResult = ENFiducialLocatorResult.Confirm;
                Close();
            };
            ButtonOKVerify.Click += (s, e) =>
            {
                Utils45.OperatorLogSend(this, "ButtonOKVerify_Click");
                LocatorResult = ENFiducialLocatorResult.ConfirmVerify;
                Close();
            };
        }

        #endregion

        #region Methods

        private void LoadImage(byte[] imagebytearray, Image wpfImage)
        {
            if (imagebytearray != null)
            {
                System.Drawing.Image image = Utils.ImageFromByteArray(imagebytearray);

                if (image != null)
                {
                    MemoryStream millbitmap = new MemoryStream();

                    // Saving in the image's own RawFormat turns the decoded image back into bytes
                    // that BitmapImage can decode.
                    image.Save(millbitmap, image.RawFormat);
                    // Rewinds the stream, because BitmapImage reads from the stream's current
                    // position, which is at the end after saving.
                    millbitmap.Seek(0, SeekOrigin.Begin);

                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = millbitmap;
                    bi.EndInit();

                    // When the byte array is null or cannot be turned into an image, the image
                    // control keeps its previous source.
                    wpfImage.Source = bi;
                }
            }
        }


        private void btnShowJoystickControl_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnShowJoystickControl_Click");
            try
            {
                Window joyWindow = Utils.GetSimpleWindowClose(Resources.Move_stage_by_pressing_arrow_keys,
                    _tester.GetUserControlJoySticks(), this, true);
                // Show rather than ShowDialog leaves this window usable while the stage is moved.
                joyWindow.Show();
            }

            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        private void miViewLogFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "miViewLogFile_Click");
            try
            {
                // Failures opening the log are reported through the shared handler instead of
                // escaping the click event.
                Utils.ViewLogfile();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        #endregion
    }
}
