using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The settings dialog of one method: the method's own settings control (for methods that run
    /// on the bond tester) and, where asked, the sensor selection. The method is taken from the
    /// database record, from a stored history version or as given.
    /// </summary>
    public class ViewModelMethodSettings : SimpleINotifyPropertyChangedImplementation
    {
        public IMethod MethodSetting { get; }
        public ISPCMethods SPCMethod { get; }
        public ViewModelSPCMethod ViewModelSPCMethod { get; }
        public bool ShowSensorSelection { get; }
        public int? HistoryNr { get; }

        /// <summary>
        /// A stored history version is shown read-only.
        /// </summary>
        public bool ReadOnly => HistoryNr.HasValue;

        public UIElement MethodSettingsControl
        {
            get
            {
                return (MethodSetting as IMethodRequiringBondTester)?.GetUserControlMethod(SPCModel.GetUserRightsEvaluator(), SPCModel.GetTester() as ITesterSupportForEditingMethods);
            }
        }

        public ViewModelMethodSettings(ISPCMethods spcmethod, bool showsensorselection = false)
        {
            SPCMethod = spcmethod;
            ShowSensorSelection = showsensorselection;
            if (spcmethod != null)
            {
                MethodSetting = SPCModel.GetSPCDataProviderInterface()?.GetMethodSettingFromMethodNr(spcmethod.MethodNr);
            }
        }

        public ViewModelMethodSettings(IMethod methodsetting)
        {
            MethodSetting = methodsetting;
        }

        public ViewModelMethodSettings(IMethod methodsetting, int historynr)
        {
            HistoryNr = historynr;
            ISPCDataProviderInterface dataProvider = SPCModel.GetSPCDataProviderInterface();
            ISPCMethodHistory history = dataProvider?.TryGetMethodHistoryFromHistorynr(historynr);
            MethodSetting = (history != null ? dataProvider.GetMethodSetting(history) : null) ?? methodsetting;
        }

        public ViewModelMethodSettings(ViewModelSPCMethod viewspcmethod, bool showsensorselection = false)
            : this(viewspcmethod?.GetSPCMethod(), showsensorselection)
        {
            ViewModelSPCMethod = viewspcmethod;
        }
    }
}
