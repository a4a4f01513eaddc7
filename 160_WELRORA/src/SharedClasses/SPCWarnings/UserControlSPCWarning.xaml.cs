/*
 * Provides an editor for one SPC warning: the warning becomes the DataContext, the result-type
 * combo is filled from the given definitions, and the unit label follows the warning's
 * TestResultType. The PropertyChanged handler is attached on Loaded and detached on Unloaded, so
 * it runs only while the control is loaded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses.SPCWarnings
{
  /// <summary>
  /// Interaction logic for UserControlSPCWarning.xaml
  /// </summary>
  public partial class UserControlSPCWarning : UserControl
  {
    private SPCWarning spcWarning;
    private User user;

    public UserControlSPCWarning()
    {
      InitializeComponent();
    }

    public UserControlSPCWarning(SPCWarning spcWarning, List<TestResultDefinition> testResultDefinitions, User user) : this()
    {
      this.spcWarning = spcWarning;
      this.user = user;
      this.DataContext = spcWarning;
      // The unit preset must be set first, because the label reads
      // UnitCurrentTestResultPreset.Unit right after this call.
      TestResultUnitSettings.SetUserUnitforTestResult(user, spcWarning.TestResultType);
      textUnit.Text = UnitCurrentTestResultPreset.Unit;

      // A null or empty list leaves the combo's ItemsSource unchanged.
      if (testResultDefinitions != null && testResultDefinitions.Count > 0)
      {
        this.comboResultTypes.ItemsSource = testResultDefinitions;
      }

      this.Loaded += (s, e) =>
      {
        spcWarning.PropertyChanged += this.SpcWarning_PropertyChanged;
      };

      this.Unloaded += (s, e) =>
      {
        spcWarning.PropertyChanged -= this.SpcWarning_PropertyChanged;
      };
    }

    private void SpcWarning_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only a TestResultType change refreshes the unit text, and the name must match exactly.
      if (e.PropertyName == "TestResultType")
      {
        TestResultUnitSettings.SetUserUnitforTestResult(user, spcWarning.TestResultType);
        textUnit.Text = UnitCurrentTestResultPreset.Unit;
      }
    }
  }
}
