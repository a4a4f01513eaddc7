/*
 * Edits a collection of SPC warnings as a list of per-warning editors built by GetSPCWarningUI,
 * and the Add and Delete buttons change the model list and the list box together. When spcWarnings
 * or its Warnings list is null, only the displayed items change.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses.SPCWarnings
{
  /// <summary>
  /// Interaction logic for UserControlSPCWarnings.xaml
  /// </summary>
  public partial class UserControlSPCWarnings : UserControl
  {
    public UserControlSPCWarnings()
    {
      InitializeComponent();
    }

    public UserControlSPCWarnings(WELRORA.CondorSigma.SPCWarnings spcWarnings, List<TestResultDefinition> testResultDefinitions, User user) : this()
    {
      if (spcWarnings != null)
      {
        // A null Warnings list is treated as empty, so no rows are created.
        foreach (SPCWarning spcWarning in (spcWarnings.Warnings ?? new List<SPCWarning>()))
        {
          this.listSPCWarnings.Items.Add(spcWarning.GetSPCWarningUI(testResultDefinitions, user));
        }
      }

      this.buttonAdd.Click += (s, e) =>
      {
        SPCWarning newSPCWarning = new SPCWarning();
        // Without a model list, the new warning is shown but not stored anywhere.
        if (spcWarnings != null && spcWarnings.Warnings != null)
        {
          spcWarnings.Warnings.Add(newSPCWarning);
        }
        this.listSPCWarnings.Items.Add(newSPCWarning.GetSPCWarningUI(testResultDefinitions, user));
      };

      this.buttonDelete.Click += (s, e) =>
      {
        // With no selection, or a selected item of another type, Delete does nothing.
        UserControlSPCWarning UCSPCWarning = this.listSPCWarnings.SelectedItem as UserControlSPCWarning;
        if (UCSPCWarning != null)
        {
          // The model warning is found through the row's DataContext, which the single-warning
          // editor sets to its warning.
          SPCWarning spcWarning = UCSPCWarning.DataContext as SPCWarning;
          if (spcWarning != null && spcWarnings != null && spcWarnings.Warnings != null)
          {
            spcWarnings.Warnings.Remove(spcWarning);
          }

          this.listSPCWarnings.Items.Remove(UCSPCWarning);
        }
      };
    }
  }
}
