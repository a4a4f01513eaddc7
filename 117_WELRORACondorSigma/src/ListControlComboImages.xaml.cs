/*
 * Shows one form field's items in a combo box used for items with images, through a sorted view
 * filtered to the field's number. Unlike the editable combo, it does not preselect the stored item
 * and has no input handling of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using WELRORA.SPCDatabase;
using System.Collections.ObjectModel;
using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for ListControlComboImages.xaml
    /// </summary>
    public partial class ListControlComboImages : UserControl
    {
        #region ListControlComboImages StaticFilters
        /// <summary>
        /// Function used to filter the CollectionViewSource results.
        /// </summary>
        void FieldNrFilter(object sender, FilterEventArgs e)
        {
            // Keeps items of this control's field; anything that is not a FITM_FieldItems keeps
            // the default Accepted value.
            FITM_FieldItems fitem = e.Item as FITM_FieldItems;
            if (fitem != null)
            {
                if (fitem.FITM_FieldNr == _fitem.FIELD_FieldNr)
                {
                    e.Accepted = true;
                }
                else
                {
                    e.Accepted = false;
                }
            }
        }
        #endregion
        #region ListControlComboImages First Section
        /// <summary>
        /// CollectionViewSource containing the FieldItems.
        /// </summary>
        CollectionViewSource cvs_all_fielditems = new CollectionViewSource();
        #endregion
        #region ListControlComboImages Fields
        private View_FIELD_FITM _fitem;
        #endregion
        #region ListControlComboImages Constructors
        /// <summary>
        /// Builds the visual tree. The data constructor chains here so that comboFieldItems exists
        /// before it is used.
        /// </summary>
        public ListControlComboImages()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialize ListControlComboImages
        /// Includes Filter and Populating FieldItem Combo.
        /// </summary>
        /// <param name="fitem">View_FIELD_FITM for the specific field.</param>
        /// <param name="all_fielditems">ObservableCollection of FITM_FieldItems</param>
        public ListControlComboImages(View_FIELD_FITM fitem, ObservableCollection<FITM_FieldItems> all_fielditems) : this()
        {
            _fitem = fitem;
            // _fitem is set first because assigning Source runs the filter, which reads it.
            cvs_all_fielditems.Filter += FieldNrFilter;
            cvs_all_fielditems.Source = all_fielditems;
            cvs_all_fielditems.SortDescriptions.Add(new SortDescription("FITM_Value", ListSortDirection.Ascending));
            this.DataContext = fitem;
            // The combo's items come straight from the filtered view, so items added later to the
            // shared collection show up there in sorted order.
            comboFieldItems.ItemsSource = cvs_all_fielditems.View;
        }
        #endregion
    }
}
