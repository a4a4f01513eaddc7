/*
 * Shows and edits the unit settings of one query, creating them from the user's settings when the
 * query has none yet. The settings are saved to the repository when first created and again when
 * OK is pressed. Each save replaces the local query with the one the repository returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowQueryUnitSettings.xaml
    /// </summary>
    public partial class WindowQueryUnitSettings : Window
    {
        UnitSettings queryunitsettings;

        public WindowQueryUnitSettings()
        {
            this.InitializeComponent();
        }

        public WindowQueryUnitSettings(Window owner, ITesterRepository repository, QUER_Queries query, UnitSettings userunitsettings)
            : this()
        {
            this.Owner = owner;
            this.Title = String.Format("Unit settings for [{0}]", query.QUER_QueryName);

            //No settings yet for the query
            if (query.QUER_UnitSettings == null)
            {
                if (userunitsettings != null)
                {
                    queryunitsettings = new UnitSettings();
                    queryunitsettings.SyncUnitSettings(userunitsettings, false);
                    // Saved at once, so the query owns settings even if the dialog is then
                    // cancelled.
                    query = repository.SaveUnitSettings(query, queryunitsettings);
                }
            }
            else
            {
                queryunitsettings = repository.LoadUnitSettings(query);
            }

            this.DataContext = query;

            // When the query has no settings and no user settings were passed, no editor is shown
            // and OK only closes.
            if (queryunitsettings != null)
            {
                groupUnitSettings.Content = queryunitsettings.GetUnitSettingsUI(false);
            }

            ButtonOk.Click += (s, e) =>
            {
                if (queryunitsettings != null)
                {
                    // The lambda captures query, so it saves the instance returned by the earlier
                    // save rather than the one passed in.
                    query = repository.SaveUnitSettings(query, queryunitsettings);
                }

                this.DialogResult = true;
                this.Close();
            };
        }
    }
}
