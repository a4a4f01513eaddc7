/*
 * Dialog for choosing and editing a digital filter. The constructor fills cbFilterType and hands a
 * clone of the given filter to a PropertyGrid, so edits affect only the clone. Filter reads back
 * whatever object the grid holds. Picking another entry puts that list object itself, uncloned,
 * into the grid and DataContext, and OK sets DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows;
using WELRORA.Interfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Dsp
{
    public partial class WindowChangeDigitalFilter : System.Windows.Window
    {
        private PropertyGrid propertyGrid;

        public IDigitalFilter Filter
        {
            get
            {
                return (propertyGrid.SelectedObject as IDigitalFilter);
            }
        }

        public WindowChangeDigitalFilter()
        {

            InitializeComponent();
        }

        public WindowChangeDigitalFilter(Window parent, IDigitalFilter filter, IList<IDigitalFilter> filterList)
            : this()
        {
            Utils.CopyWindowStyle(this, parent);
            try
            {
                propertyGrid = new PropertyGrid();
                wfhProperties.Child = propertyGrid;

                // The given filter is inserted first if no entry Equals it, so the combo box can
                // select it. The caller's list is copied, not modified.
                bool filterIsInFilterList = false;
                foreach (IDigitalFilter f in filterList)
                {
                    if (filter.Equals(f))
                    {
                        filterIsInFilterList = true;
                        break;
                    }
                }
                if (!filterIsInFilterList)
                {
                    List<IDigitalFilter> allFilters = new List<IDigitalFilter>(filterList);
                    allFilters.Insert(0, filter);
                    cbFilterType.ItemsSource = allFilters;
                }
                else
                {
                    cbFilterType.ItemsSource = filterList;
                }
                cbFilterType.SelectedValue = filter;
                // Assigned after SelectedValue, so the clone stays in the grid even if a selection
                // handler runs.
                propertyGrid.SelectedObject = filter.Clone() as IDigitalFilter;
                this.DataContext = propertyGrid.SelectedObject;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void cbFilterType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            IDigitalFilter filter = (cbFilterType.SelectedItem as IDigitalFilter);
            propertyGrid.SelectedObject = filter;
            this.DataContext = filter;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it.
            DialogResult = true;
        }
    }
}
