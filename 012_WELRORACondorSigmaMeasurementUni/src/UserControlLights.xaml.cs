/*
 * Lets the operator adjust a measurement unit's lights through XAML bound to the mu. Each change
 * of the intensity slider, while the slider is visible, makes the mu apply its lighting again,
 * scaled by the master light intensity. When no master light provider is given, the scale is 1.0.
 */
namespace WELRORA.CondorSigmaMeasurementUnits
{
    #region Using Directives

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;
    using WELRORA.SigmaInterfaces;
    using WELRORA.CondorSigma;

    #endregion

    /// <summary>
    /// Interaction logic for UserControlLights.xaml
    /// </summary>
    public partial class UserControlLights : UserControl
    {
        #region Fields
        private MU mu;
 		/// <summary>
 		/// May be null; the slider handler then uses 1.0 as the master intensity.
 		/// </summary>
 		private IMasterLightProvider masterlightProvider;
        #endregion
        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public UserControlLights()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Constructor taking MU
        /// </summary>
        /// <param name="mu"></param>
		public UserControlLights(MU mu, IMasterLightProvider masterlightProvider): this()
        {
            this.mu = mu;
			this.masterlightProvider = masterlightProvider;
            this.DataContext = mu;
        }
        #endregion
        #region EventHandlers: SliderLightIntensity
        private void SliderLightIntensity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
		   // Value changes from a slider that is not visible return early, so nothing is logged or
		   // applied.
		   if (!((UIElement)sender).IsVisible)
		  {
		   return;
		  }
            Utils45.LogFunctionCall(this, "SliderLightIntensity_ValueChanged");
            try
            {
                // The slider's new value is not passed here; ApplyMasterLight receives only the
                // master intensity, or 1.0 when there is no provider.
                mu.ApplyMasterLight(masterlightProvider == null ? 1.0 : masterlightProvider.MasterlightIntensity);
            }
            #region catches all exceptions
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            #endregion
        }
        #endregion
    }
}
