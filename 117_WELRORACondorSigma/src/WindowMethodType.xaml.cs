/*
 * Lets the operator pick a method type from the cached method types and publishes the choice
 * through the static MethodType property, which stays readable after the dialog has closed. The
 * list shows only cache entries whose MethodTypeClass is not empty. OK looks up the selected
 * entry's class name among the machine's available method types. Cancel leaves MethodType null.
 */
using System;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowMethodType.xaml
    /// </summary>
    public partial class WindowMethodType : Window
    {
        public static IMethod MethodType { get; set; }
        #region
        private System.Windows.Data.CollectionViewSource _cvs_methodtypes = new System.Windows.Data.CollectionViewSource();
        #endregion
        MachineParameters machineParameters;

        public WindowMethodType()
        {
            InitializeComponent();
            // Cleared on every construction so that a choice from an earlier dialog is not seen if
            // this one closes without OK.
            MethodType = null;
            machineParameters = App.MachineParameters;
            _cvs_methodtypes.Source = machineParameters.CachedMethodTypes;
            _cvs_methodtypes.Filter += new System.Windows.Data.FilterEventHandler(FilterAllTypes);
            listMethodTypes.DataContext = _cvs_methodtypes.View;
        }

        private void FilterAllTypes(object sender, System.Windows.Data.FilterEventArgs e)
        {
            MethodTypeCache c = e.Item as MethodTypeCache;
            if (c != null)
            {
                e.Accepted = true;
                // Entries with an empty class name are hidden, so every row the operator can
                // select has a class name to look up on OK.
                if (c.MethodTypeClass == "")
                {
                    e.Accepted = false;
                }
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOK_Click");
            try
            {
                var list = machineParameters.AvailableMethodTypes;
                if (list != null)
                {
                    MethodType = list.Find(Predicates.ByMethodTypeName(((MethodTypeCache)listMethodTypes.SelectedItem).MethodTypeClass));
                }
                Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonCancel_Click");
            MethodType = null;
            Close();
        }
    }
}
