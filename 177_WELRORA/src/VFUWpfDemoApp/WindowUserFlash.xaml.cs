/*
 * Lets the user read and write four user flash strings and the camera name through the camera
 * object owned by the parent CameraWindow. UpdateControls reuses the Get click handlers to fill
 * the text boxes. It then asks each of the four banks for its self-describing info and shows each
 * bank's maximum text length. Get and Set handlers report any camera error in a message box
 * instead of letting it escape. Closing only hides the window unless the parent has flagged that
 * camera windows should really close, so one instance can be shown again and refreshed.
 */
using VFU.SelfDescribingInformation;
using System;
using System.Windows;
using System.ComponentModel;
using VFU;

namespace VFUWpfDemoApp
{
    /// <summary>
    /// Interaction logic for WindowUserFlash.xaml
    /// </summary>
    public partial class WindowUserFlash : Window
    {
        /// <summary>
        /// Parent window that supplies the camera object used by every handler, and the flag that
        /// decides whether closing really closes.
        /// </summary>
        private CameraWindow m_cameraWindow;

        /// <summary>
        /// The parent must already hold a usable camera object, because every handler dereferences
        /// it without a null check.
        /// </summary>
        public WindowUserFlash(CameraWindow cameraWindow)
        {
            InitializeComponent();
            m_cameraWindow = cameraWindow;
        }

        /// <summary>
        /// Refreshes every control from the camera. The Get handlers catch their own errors, but
        /// the bank-info loop below is not wrapped, so an exception there reaches the caller.
        /// </summary>
        public void UpdateControls()
        {
            // The handlers ignore sender and arguments, so passing null is enough to reuse them as
            // plain refresh calls.
            button_UserString1_Get_Click(null, null);
            button_UserString2_Get_Click(null, null);
            button_UserString3_Get_Click(null, null);
            button_UserString4_Get_Click(null, null);
            button_CameraName_Get_Click(null, null);

            //user flash information
            UserFlashInfo[] infos = new UserFlashInfo[4];
            // Index order ties the arrays together: index 0 is Bank1 and fills the first
            // max-length box, index 3 is Bank4 and fills the fourth.
            UserFlashBank[] banks = new UserFlashBank[] { UserFlashBank.Bank1, UserFlashBank.Bank2, UserFlashBank.Bank3, UserFlashBank.Bank4 };
            bool[] resultslot = new bool[4];
            int[] minLength = new int[4];
            int[] maxLength = new int[4];

            for (int i = 0; i < 4; i++)
            {
                // This overload returns a status flag and a UserFlashInfo instead of the string.
                // Only the info's length limits are read, and the flag in resultslot is not
                // checked before infos[i] is used.
                m_cameraWindow.m_vfuCameraObject.UserFlashGet(banks[i], "", out resultslot[i], out infos[i]);
                // The minimum lengths are collected but not shown. Only maxLength reaches the UI.
                minLength[i] = infos[i].Text.MinLength;
                maxLength[i] = infos[i].Text.MaxLength;
            }

            // The displayed limit lets the user see how long a string the bank accepts before
            // pressing Set.
            textBox_UserString1_MaxLength.Text = maxLength[0].ToString();
            textBox_UserString2_MaxLength.Text = maxLength[1].ToString();
            textBox_UserString3_MaxLength.Text = maxLength[2].ToString();
            textBox_UserString4_MaxLength.Text = maxLength[3].ToString();
        }

        //string1 getter
        private void button_UserString1_Get_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string userString;
                // Reads the current contents of Bank1. The same pattern repeats for banks 2 to 4,
                // with only the bank and text box changing.
                m_cameraWindow.m_vfuCameraObject.UserFlashGet(UserFlashBank.Bank1, out userString);
                textBox_UserString1.Text = userString;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        //string2 getter
        private void button_UserString2_Get_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string userString;
                m_cameraWindow.m_vfuCameraObject.UserFlashGet(UserFlashBank.Bank2, out userString);
                textBox_UserString2.Text = userString;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        //string3 getter
        private void button_UserString3_Get_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string userString;
                m_cameraWindow.m_vfuCameraObject.UserFlashGet(UserFlashBank.Bank3, out userString);
                textBox_UserString3.Text = userString;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        //string4 getter
        private void button_UserString4_Get_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string userString;
                m_cameraWindow.m_vfuCameraObject.UserFlashGet(UserFlashBank.Bank4, out userString);
                textBox_UserString4.Text = userString;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        // string1 setter
        private void button_UserString1_Set_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Writes the text box contents to Bank1 as typed. Any length or content check is
                // left to UserFlashSet.
                m_cameraWindow.m_vfuCameraObject.UserFlashSet(UserFlashBank.Bank1, textBox_UserString1.Text);
            }
            catch (ArgumentException ae)
            {
                // An ArgumentException, for example a string outside the bank's length limits,
                // shows only its message. Other exceptions show their full text.
                MessageBox.Show("Error: " + ae.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        // string2 setter
        private void button_UserString2_Set_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_cameraWindow.m_vfuCameraObject.UserFlashSet(UserFlashBank.Bank2, textBox_UserString2.Text);
            }
            catch (ArgumentException ae)
            {
                MessageBox.Show("Error: " + ae.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        // string3 setter
        private void button_UserString3_Set_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_cameraWindow.m_vfuCameraObject.UserFlashSet(UserFlashBank.Bank3, textBox_UserString3.Text);
            }
            catch (ArgumentException ae)
            {
                MessageBox.Show("Error: " + ae.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        // string4 setter
        private void button_UserString4_Set_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_cameraWindow.m_vfuCameraObject.UserFlashSet(UserFlashBank.Bank4, textBox_UserString4.Text);
            }
            catch (ArgumentException ae)
            {
                MessageBox.Show("Error: " + ae.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        // camera name getter
        private void button_CameraName_Get_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string cameraName;
                // Camera name uses its own getter, separate from the four user flash banks.
                m_cameraWindow.m_vfuCameraObject.CameraNameGet(out cameraName);
                textBox_CameraName.Text = cameraName;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }


        private void button_CameraName_Set_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike the user-string setters, there is no separate ArgumentException branch,
                // so every failure shows the full exception text.
                m_cameraWindow.m_vfuCameraObject.CameraNameSet(textBox_CameraName.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex);
            }
        }

        /// <summary>
        /// Cancelling the close and hiding keeps this instance alive for reuse. The window is
        /// destroyed only once the parent sets m_CloseCameraWindows to true.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (m_cameraWindow.m_CloseCameraWindows == false)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Starts false, so Expander_Collapsed resizes unless this flag has been set true.
        /// </summary>
        private bool INIT_NoEvents = false;

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (INIT_NoEvents)
                return;
            // Lets the window shrink to fit after an expander section collapses.
            this.SizeToContent = SizeToContent.WidthAndHeight;
        }

    }
}
