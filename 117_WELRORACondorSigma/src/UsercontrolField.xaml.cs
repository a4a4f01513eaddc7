/*
 * Edits one field definition: its name, input mask, control type and item list. The secondary
 * constructor stores the repository, field, field collection, tester and rights evaluator. It
 * limits the text boxes to the repository's column lengths and binds the control to the field.
 * Choosing a control type shows or hides the mask editor. Buttons open the item dialog and the
 * mask dialog as modal windows owned by the enclosing window. When the mask text changes while its
 * box is unfocused, the static MaskHasChanged event tells every listening field item to reload its
 * mask.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.DatabaseFunctionality.TesterRepository;


namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlField.xaml
    /// </summary>
    public partial class UserControlField : UserControl, INotifyPropertyChanged
    {

        private FIELD_Fields _field;
        private System.Collections.ObjectModel.ObservableCollection<FIELD_Fields> _fields;
        private ITester _tester;
        private ITesterRepository repository;


        public UserControlField()
        {
            InitializeComponent();
        }


        protected void OnMaskHasChanged(object mask, EventArgs e)
        {
            if (MaskHasChanged != null)
                MaskHasChanged(mask, e);
        }

        public delegate void MaskChanged(object mask, EventArgs e);
        /// <summary>
        /// The event is static, so every subscriber hears a change from any UserControlField
        /// instance. UserControlFieldItem subscribes here and must unsubscribe, or the event keeps
        /// it alive.
        /// </summary>
        public static event MaskChanged MaskHasChanged;

        private WELRORA.SigmaInterfaces.IUserRightsEvaluator _userRightsEvaluator;
        public WELRORA.SigmaInterfaces.IUserRightsEvaluator UserRightsEvaluator
        {
            get { return _userRightsEvaluator; }
            set
            {
                // PropertyChanged fires only when the reference actually changes, so assigning the
                // same evaluator again raises nothing.
                if (_userRightsEvaluator != value)
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged("UserRightsEvaluator");
                }
            }
        }


        /// <summary>
        /// itemsbutton sets whether the Items button is shown. The rights evaluator is passed on to
        /// the item dialog.
        /// </summary>
        public UserControlField(ITesterRepository repository, System.Collections.ObjectModel.ObservableCollection<FIELD_Fields> fields, FIELD_Fields field, Visibility itemsbutton, ITester tester, WELRORA.SigmaInterfaces.IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            // Needed in order to call repository.GetMaxLength(...)
            this.repository = repository;

            // Pass the user rigths evaluator
            this.UserRightsEvaluator = userRightsEvaluator;

            _tester = tester;
            _field = field;
            _fields = fields;
            ButtonItems.Visibility = itemsbutton;

            // Lengths come from the database columns, so text longer than a column can't be typed.
            textFieldName.MaxLength = repository.GetMaxLength(typeof(FIELD_Fields), "FIELD_Name");
            textInputMask.MaxLength = repository.GetMaxLength(typeof(FIELD_Fields), "FIELD_InputMask");

            this.DataContext = field;

            // The control-type list comes from FormField.FieldControlTypesList, and each entry
            // supplies its own mask Visibility.
            comboControlTypes.ItemsSource = FormField.FieldControlTypesList;
            textInputMask.DataContext = _field;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private void ControlType_SelectionChanged(object sender,
                                                  SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ControlType_SelectionChanged");
            try
            {
                // When nothing is selected the visibility of the mask editor stays as it was.
                if (comboControlTypes.SelectedItem != null)
                {
                    FieldControlType selItem = (FieldControlType)comboControlTypes.SelectedItem;
                    comboControlTypes.ToolTip = selItem.FieldControlTypeName;
                    // The prompt label and the mask grid share one Visibility value taken from the
                    // selected type.
                    this.InputTextBlock.Visibility   = selItem.FieldControlMask;
                    this.gridInputMask.Visibility    = selItem.FieldControlMask;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonItems_Click(object sender,
                                       RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonItems_Click");
            try
            {
                // The dialog gets the shared field collection and the current field, so changes to
                // items happen in place.
                var item = new WindowFieldItems(Window.GetWindow(this), _fields, _field, _tester, this.UserRightsEvaluator);
                item.ShowInTaskbar = false;
                item.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void textInputMask_TextChanged(object sender,
                                               TextChangedEventArgs e)
        {
            Utils.OperatorLogSend(this, Utils45.GetNameOfCallingFunction());
            try
            {
                // Typing while the box has focus raises nothing. A change that arrives while the
                // box is unfocused and already loaded raises MaskHasChanged, and that event makes
                // items reload their masks.
                if (!this.textInputMask.IsFocused && this.textInputMask.IsLoaded)
                {
                    OnMaskHasChanged(sender, e);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonInputMask_Click(object sender,
                                           RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonInputMask_Click");
            try
            {
                // The mask dialog edits _field directly. The repository is passed along so the
                // dialog can reach the database.
                var inputMask = new WindowInputMask(Window.GetWindow(this), repository, _field);
                inputMask.ShowInTaskbar = false;
                inputMask.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
