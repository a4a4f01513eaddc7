/*
 * Operator panel for the buzzer, bound to ControlBuzzer as its DataContext. One button toggles the
 * output between Volume and off, and the other asks the buzzer to raise a save request.
 */
using System.Windows;
using System.Windows.Controls;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Buzzer
{
	public partial class UserControlBuzzer : UserControl
	{
		#region Dependency properties and fields

		readonly ControlBuzzer buzzer;

		public double Volume { get; set; }

		#endregion Dependency properties and fields


		/// <summary>
		/// The panel's own on/off toggle, kept apart from ControlBuzzer.Buzzing.
		/// </summary>
		bool buzzerOn;

		#region Constructors

		/// <summary>
		/// Private; the public constructor chains here so the XAML is loaded before DataContext is
		/// set.
		/// </summary>
		UserControlBuzzer()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Constructor that takes a ControlBuzzer
		/// Associates the ControlBuzzer control with the DataContext for this object
		/// </summary>
		/// <param name="buzzer">ControlBuzzer</param>
		public UserControlBuzzer(ControlBuzzer buzzer) : this()
		{
			this.buzzer = buzzer;

			DataContext = buzzer;
		}

		#endregion Constructors

		#region Button handlers

		void BtnToggleBuzzer_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);

			try
			{
				buzzerOn = !buzzerOn;
				// Clicks alternate: the first writes Volume, which Buzz clips to MaxVolume, and
				// the next writes 0.
				buzzer.Buzz(buzzerOn ? Volume : 0.0);
			}
			catch (System.Exception exception)
			{
				exception.HandleException();
			}
		}


		private void btnSaveConfiguration_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);

			try
			{
				buzzer.RequestSaveConfiguration();
			}
			catch (System.Exception exception)
			{
				exception.HandleException();
			}
		}

		#endregion Button handlers
	}
}
