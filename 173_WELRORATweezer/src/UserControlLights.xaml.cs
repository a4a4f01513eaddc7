/*
 * Code-behind for a light panel bound to the tweezer. It pushes the master light level to the
 * tweezer when the brightness slider changes, or when the slider or a text box loses focus. Every
 * path goes through Safe_SetLight, which reports errors instead of throwing them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Tweezer
{
    /// <summary>
    /// Interaction logic for UserControlLights.xaml
    /// </summary>
    public partial class UserControlLights : UserControl
    {

        Tweezer tweezer = null;
        IMasterLightProvider masterlightProvider = null;

        public UserControlLights()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handlers in this class dereference tweezer, which the parameterless constructor leaves
        /// null.
        /// </summary>
        public UserControlLights(Tweezer tweezer, IMasterLightProvider masterlightProvider)
            : this()
        {
            this.tweezer = tweezer;
            this.masterlightProvider = masterlightProvider;
            // Setting DataContext to the tweezer makes the XAML bindings resolve against it.
            DataContext = tweezer;
        }

        private void sliderBrightness_LostFocus(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            Safe_SetLight();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            Safe_SetLight();
        }

        private void sliderBrightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!(sender as UIElement).IsVisible) return;                   // no error when slider is behind other tab
            // Value changes before the tweezer is initialized are ignored, while the lost-focus
            // handlers apply the light regardless.
            if (tweezer.Initialized)
            {
                Safe_SetLight();
            }
        }

        private void Safe_SetLight()
        {
            try
            {
                // Without a provider, full intensity 1.0 is applied; otherwise the provider's
                // current MasterlightIntensity is passed.
                tweezer.ApplyMasterLight(masterlightProvider == null ? 1.0 : masterlightProvider.MasterlightIntensity);
            }
            catch (Exception err)
            {
                Utils.HandleException(err, false);
            }
        }
    }
}
