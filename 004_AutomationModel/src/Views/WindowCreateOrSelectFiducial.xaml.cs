/*
 * A dialog that lists a container's fiducial entries in a combo box. It reports the chosen name,
 * and whether OK confirmed it, through two static fields that each new window resets; callers read
 * these fields after the window closes.
 */
using AutomationModel.Entries;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for WindowCreateOrSelectFiducial.xaml
    /// </summary>
    public partial class WindowCreateOrSelectFiducial : Window
    {
        /// <summary>
        /// These fields are static, so only one result exists at a time across all windows.
        /// </summary>
        public static string SelectedFiducial;
        public static bool SelectionConfirmed;
        public WindowCreateOrSelectFiducial()
        {
            InitializeComponent();
            SelectedFiducial = null;
            SelectionConfirmed = false;
        }

        public WindowCreateOrSelectFiducial(Window owner, AutomationEntryContainer container)
            : this()
        {
            this.Owner = owner;

            List<SetFiducialEntry> setFiducialEntries = container.FiducialEntries.ToList();
            this.comboFiducials.ItemsSource = setFiducialEntries;
            this.comboFiducials.Visibility = Visibility.Visible;

            var firstFiducial = setFiducialEntries.FirstOrDefault();
            // Preselects the first fiducial name, or null when the container has none.
            SelectedFiducial = firstFiducial?.Name;

            this.comboFiducials.SelectionChanged += (s, e) =>
            {
                SelectedFiducial = (this.comboFiducials.SelectedItem as SetFiducialEntry).Name;
            };

            this.comboFiducials.SelectedIndex = 0;

            this.buttonOK.Click += (s, e) =>
            {
                // With no fiducials, SelectedFiducial stays null, so OK closes the dialog just
                // like Cancel and leaves SelectionConfirmed false.
                if (SelectedFiducial != null)
                {
                    SelectionConfirmed = true;
                }
                this.Close();
            };

            this.buttonCancel.Click += (s, e) =>
            {
                SelectionConfirmed = false;
                this.Close();
            };
        }
    }
}
