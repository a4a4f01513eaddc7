/*
 * Forwards changes of three light-intensity sliders to the motherboard, with one handler per
 * channel from 0 to 2. The constructor binds the motherboard as DataContext and keeps an optional
 * master-light provider. Each handler calls ApplyMasterLight with its own channel and the
 * provider's MasterlightIntensity, or with 1.0 when no provider was given.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
	/// <summary>
	/// Interaction logic for UserControlLights.xaml
	/// </summary>
	public partial class UserControlLights : UserControl
	{
		private Motherboard motherboard;
		/// <summary>
		/// May be null; the handlers then pass a factor of 1.0 instead of reading it.
		/// </summary>
		private IMasterLightProvider masterLightProvider;

		public UserControlLights()
		{
			InitializeComponent();
		}

		public UserControlLights(Motherboard motherboard, IMasterLightProvider masterLightProvider)
			: this()
		{
			this.motherboard = motherboard;
			this.masterLightProvider = masterLightProvider;
			this.DataContext = motherboard;
		}

		private void SliderLightIntensityChannel0_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Changes raised while the slider isn't shown return here without any motherboard
			// call. No handler passes the slider's own new value on.
			if (!(sender as UIElement).IsVisible) return;
			try
			{
				motherboard.ApplyMasterLight(LightChannel.LightChannel_0, this.masterLightProvider == null ? 1.0D : this.masterLightProvider.MasterlightIntensity);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void SliderLightIntensityChannel1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!(sender as UIElement).IsVisible) return;
			try
			{
				motherboard.ApplyMasterLight(LightChannel.LightChannel_1, this.masterLightProvider == null ? 1.0D : this.masterLightProvider.MasterlightIntensity);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void SliderLightIntensityChannel2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!(sender as UIElement).IsVisible) return;
			try
			{
				motherboard.ApplyMasterLight(LightChannel.LightChannel_2, this.masterLightProvider == null ? 1.0D : this.masterLightProvider.MasterlightIntensity);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}
	}
}
