/*
 * Overview panel for the trigger peripheral: it binds to the TriggerDigitalOutputImpl it is given
 * and, from its Configure menu entry, opens the full trigger configuration control in a separate
 * window.
 */
#region Using directives

using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

#endregion

namespace WELRORA.TriggerDigitalOutput
{
  /// <summary>
  /// Interaction logic for UserControlForPeripheralOverview.xaml
  /// </summary>
  public partial class UserControlForPeripheralOverview : UserControl
  {
    private TriggerDigitalOutputImpl triggerDigitalOutputImpl;

    public UserControlForPeripheralOverview()
    {
      InitializeComponent();
    }

    public UserControlForPeripheralOverview(TriggerDigitalOutputImpl triggerDigitalOutputImpl) : this()
    {
      this.triggerDigitalOutputImpl = triggerDigitalOutputImpl;
      DataContext = triggerDigitalOutputImpl;
    }

    private void miConfigure_Click(object sender, RoutedEventArgs e)
    {
      this.OperatorLogSend();
      try
      {
        // Each click builds a new configuration control on the same peripheral instance, so edits
        // there change the shared trigger settings; the window is owned by the one hosting this
        // panel.
        Utils.GetSimpleWindowClose("Configure '" + triggerDigitalOutputImpl.Name + "'", new UserControlTriggerDigitalOutput(triggerDigitalOutputImpl), Window.GetWindow(this)).Show();
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
      }
    }
  }
}
