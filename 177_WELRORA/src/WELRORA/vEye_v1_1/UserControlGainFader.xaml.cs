/*
 * Slider and text box for one gain channel, bound to a MyGainInfo, that write the chosen gain to
 * the device when a drag ends or the text box loses focus. A background task enables writes one
 * second after construction. GainValue_Changed then compares the device's value with the bound
 * one, writes only on a difference and reads the result back. LabelVisibility is fixed at
 * construction and exposed with change notification.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using VFU;
using WELRORA.UtilsManaged;

namespace WELRORA.vEye_v1_1
{
    /// <summary>
    /// Interaction logic for UserControlGainFader.xaml
    /// </summary>
    public partial class UserControlGainFader : UserControl, INotifyPropertyChanged
    {
        private CameraApiImplWithvEye camera;
        private IVFUCam vEye;
        private MyGainInfo myGainInfo;
        /// <summary>
        /// Set on a thread-pool thread and read on the UI thread, hence volatile; while false, gain
        /// writes are skipped.
        /// </summary>
        private volatile bool uiFullyLoaded;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged( [CallerMemberName] string name = "" )
        {
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        public UserControlGainFader( )
        {
            this.InitializeComponent();
        }

        public UserControlGainFader( CameraApiImplWithvEye camera, MyGainInfo myGainInfo, bool labelVisibility ) :
            this()
        {
            this.camera = camera;
            this.vEye = camera.camera;
            this.myGainInfo = myGainInfo;
            // The private setter raises PropertyChanged only when the value differs from the
            // default false.
            this.LabelVisibility = labelVisibility;

            this.DataContext = myGainInfo;

            // Gain events raised during the first second after construction are ignored.
            Task.Run(() =>

                {
                    try
                    {
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1.0));

                        this.uiFullyLoaded = true;
                    }
                    catch (Exception X)
                    {
                        Utils.HandleException(X, false);
                    }
                }
            );
        }

        private bool _labelVisibility;
        public bool LabelVisibility
        {
            get
            {
                return this._labelVisibility;
            }

            private set
            {
                if (this._labelVisibility != value)
                {
                    this._labelVisibility = value;
                    this.OnPropertyChanged();
                }
            }
        }

        private void GainValue_Changed( object sender, RoutedEventArgs e )
        {
            if (this.uiFullyLoaded)
            {
                try
                {
                    double value;

                    this.vEye.GainGet(this.myGainInfo.Gain, out value);

                    // Exact comparison: device 1.0 with bound 1.0 sends nothing; bound 1.5 sends
                    // 1.5.
                    if (value != this.myGainInfo.Value)
                    {
                        this.vEye.GainSet(this.myGainInfo.Gain, this.myGainInfo.Value);

                        // All channels are reread through the wrapper's ReadGains; for one
                        // channel, the device's value after the write replaces the bound value.
                        if (this.myGainInfo.Gain == GainChannel.GAIN_CHANNEL_ALL)
                        {
                            this.camera.ReadGains();
                        }
                        else
                        {
                            this.vEye.GainGet(this.myGainInfo.Gain, out value);

                            this.myGainInfo.Value = value;
                        }
                    }
                }
                catch (Exception X)
                {
                    Utils.HandleException(X, false);
                }
            }
        }

        private void SliderGain_DragCompleted( object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e )
        {
            this.GainValue_Changed(sender, null);
        }

        private void TextBox_LostFocus( object sender, RoutedEventArgs e )
        {
            try
            {
                // Only the all-channels entry parses the text here and stores it in Value before
                // the write; other channels use whatever Value already holds.
                if (this.myGainInfo.Gain == GainChannel.GAIN_CHANNEL_ALL)
                {
                    TextBox myTextBox = sender as TextBox;

                    // Parses with the current culture; text that fails to parse ends in
                    // HandleException, and no gain is written.
                    double temp = Double.Parse(myTextBox.Text);

                    this.myGainInfo.Value = temp;
                }

                GainValue_Changed(sender, null);
            }
            catch (Exception X)
            {
                Utils.HandleException(X, false);
            }
        }
    }
}
