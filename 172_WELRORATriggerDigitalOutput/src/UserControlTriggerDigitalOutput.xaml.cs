/*
 * Configuration control bound to a TriggerDigitalOutputImpl: it lets the operator fire a single
 * trigger for testing, ask the host to save the settings, or load settings from a file.
 */
#region Using directives

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

#endregion

namespace WELRORA.TriggerDigitalOutput
{
  /// <summary>
  /// Interaction logic for UserControlTriggerDigitalOutput.xaml
  /// </summary>
  public partial class UserControlTriggerDigitalOutput : UserControl
  {
    private TriggerDigitalOutputImpl triggerDigitalOutputImpl;

    public UserControlTriggerDigitalOutput()
    {
      InitializeComponent();
    }

    public UserControlTriggerDigitalOutput(TriggerDigitalOutputImpl triggerDigitalOutputImpl) : this()
    {
      this.triggerDigitalOutputImpl = triggerDigitalOutputImpl;
      DataContext = triggerDigitalOutputImpl;
    }

    private async void btnSimulateTrigger_Click(object sender, RoutedEventArgs e)
    {
      this.OperatorLogSend();
      try
      {
        var button = sender as Button;
        var o = button.DataContext;
        // The button's DataContext is the TriggerDefinition of its row, and any other context does
        // nothing. The default token means the simulated pulse cannot be cut short, and an
        // exception thrown by SendTrigger, such as one for an unassigned output, surfaces at the
        // await and is handled below.
        if (o is TriggerDefinition triggerDefinition)
          await System.Threading.Tasks.Task.Run(() =>
          {
            Utils45.LogStartBackgroundTask((string)null);
            triggerDigitalOutputImpl.SendTrigger(triggerDefinition, default);
          }).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
      }
    }

    private void btnSaveConfiguration_Click(object sender, RoutedEventArgs e)
    {
      this.OperatorLogSend();
      try
      {
        triggerDigitalOutputImpl.RequestSaveConfiguration();
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
      }
    }

    private void btnRestoreConfiguration_Click(object sender, RoutedEventArgs e)
    {
      this.OperatorLogSend();
      try
      {
        var openFileDialog = new OpenFileDialog();
        var res = openFileDialog.ShowDialog();
        // ShowDialog returns a nullable bool, so only an explicit OK loads the file; the loaded
        // settings are applied but not saved.
        if (res is true)
        {
          var bytes = File.ReadAllBytes(openFileDialog.FileName);
          triggerDigitalOutputImpl.SetConfiguration(bytes);
        }
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex, false);
      }
    }
  }
}
