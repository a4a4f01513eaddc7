/*
 * Shows and edits the value of one field item. Depending on the field's control type, the value
 * appears in a date picker or a masked text box, and an image can be shown beside it. The
 * constructor parses the stored value and fills the picker, the masked box and the image from the
 * item and its field. User edits are written back into FITM_Value. The pending changes of the
 * shared repository are saved when the control unloads. The control listens to the static
 * UserControlField.MaskHasChanged event while loaded, and raises its own static ImageHasChanged
 * event when an image is replaced or deleted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;


namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlFieldItem.xaml
    /// </summary>
    public partial class UserControlFieldItem : UserControl
    {
        /// <summary>
        /// Holds the date shown in the picker. It starts as today and is replaced by a parsed value
        /// or a picked date.
        /// </summary>
        private DateTime _date = DateTime.Today;
        private FITM_FieldItems _item;
        private FIELD_Fields _field;

        public delegate void ImageChanged(object image, EventArgs e);
        /// <summary>
        /// The event is static, so a listener hears image changes from every field item instance.
        /// </summary>
        public static event ImageChanged ImageHasChanged;
        protected void OnImageHasChanged(object image, EventArgs e)
        {
            if (UserControlFieldItem.ImageHasChanged != null)
                UserControlFieldItem.ImageHasChanged(image, e);
        }

        public UserControlFieldItem()
        {
            InitializeComponent();
        }


        public UserControlFieldItem(FIELD_Fields field, 
                                    FITM_FieldItems item) : this()
        {

            // It subscribes once at construction. Each Loaded removes and re-adds the handler, so
            // after an Unloaded/Loaded cycle the handler is registered exactly once and never
            // twice.
            UserControlField.MaskHasChanged +=
            	new UserControlField.MaskChanged(OnMaskHasChanged);
            this.Loaded += (s, args) =>
            {
                UserControlField.MaskHasChanged -= OnMaskHasChanged;
                UserControlField.MaskHasChanged += OnMaskHasChanged;
            };

            _item = item;
            _field = field;
            // FITM_Value is parsed with the current culture. A value that is empty or not a
            // date leaves the picker on today.
            if (!DateTime.TryParse(_item.FITM_Value, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AssumeLocal, out _date))
                _date = DateTime.Today;

            this.DataContext = item;

            stackDatePicker.DataContext = field;
            datecalendar.SelectedDate = _date;

            formsHost.DataContext = field;
            maskedtextvalue.Text = item.FITM_Value;
            // The text is set before the mask, and the same order is used in OnMaskHasChanged.
            maskedtextvalue.Mask = field.FIELD_InputMask;

            textPrompt.DataContext = field;

            stackImageButtons.DataContext = field;
            itemImage.DataContext = field;
            // The image is found by the pair of field number and item number.
            itemImage.Source = FieldItem.GetFieldItemImage(item.FITM_FieldNr, item.FITM_ItemNr);
        }

        private void UserControlFieldItem_Unloaded(object sender, RoutedEventArgs e)
        { 
            Utils45.LogFunctionCall(this);
            // Removing the handler from the static event lets an unloaded item stop receiving mask
            // changes and be released.
            UserControlField.MaskHasChanged -= OnMaskHasChanged;
            try
            {
                // This saves through App.MachineParameters.repository, the same shared repository
                // the form control uses.
                App.MachineParameters.repository.SavePendingChanges();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        private void ButtonGetImage_Click(object sender,
                                          RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                string fileName = UtilsImageConversion.GetImageDialog(App.MachineParameters.FieldItemImagesDir, "*.jpg");
                if (!string.IsNullOrEmpty(fileName))
                {
                    // The displayed image is cleared before the new file is copied into the item's
                    // slot, and the copy is then read back.
                    itemImage.Source = null;
                    FieldItem.CopyImageToFieldItemImage(fileName, _item.FITM_FieldNr, _item.FITM_ItemNr);
                    itemImage.Source = FieldItem.GetFieldItemImage(_item.FITM_FieldNr, _item.FITM_ItemNr);
                    OnImageHasChanged(itemImage, e);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonDeleteImage_Click(object sender,
                                             RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The display is cleared before the file is deleted. Listeners are told in both
                // cases through ImageHasChanged.
                itemImage.Source = null;
                FieldItem.DeleteFieldItemImage(_item.FITM_FieldNr, _item.FITM_ItemNr);
                OnImageHasChanged(itemImage, e);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void datecalendar_SelectedDateChanged(object sender,
                                                      System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Only calendar-type fields store picked dates. The value is saved as a short date
                // string in the current culture, which the constructor parses back with the same
                // culture.
                if (_field.FIELD_Control == WELRORA.SharedClasses.FieldControlTypesMagicNumbers.CalendarText)
                {
                    _date = (DateTime)datecalendar.SelectedDate;
                    _item.FITM_Value = _date.ToShortDateString();
                    System.Diagnostics.Trace.WriteLine("save date " + _date.ToShortDateString());
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void maskedtextvalue_TextChanged(object sender,
                                                 EventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                System.Windows.Forms.MaskedTextBox mtb = (System.Windows.Forms.MaskedTextBox)sender;

                // this workaround is needed since Formhost initialize could trigger mtb TextChanged events
                // only handle user input changes

                if (formsHost.IsInitialized &&
                    mtb.MaskFull == true &&
                    mtb.Text != _item.FITM_Value && _field.FIELD_Control < WELRORA.SharedClasses.FieldControlTypesMagicNumbers.CalendarText)
                    _item.FITM_Value = mtb.Text;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        public void OnMaskHasChanged(object mask, EventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            { 
                // Only control types that use a mask reload. The stored value is reapplied with
                // the field's new mask.
                if (FormField.ControlTypeHasMask(_field.FIELD_Control))
                {
                    maskedtextvalue.Text = _item.FITM_Value;
                    maskedtextvalue.Mask = _field.FIELD_InputMask;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
