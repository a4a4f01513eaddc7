using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.Methods.ViewModels
{
    /// <summary>
    /// View model of the AOI method editor (ViewMethodAOI): the method whose settings are edited,
    /// with the tester support and user rights the editor was opened with.
    /// </summary>
    public class ViewModelMethodAOI : SimpleINotifyPropertyChangedImplementation
    {
        public ViewModelMethodAOI(MethodAOI method, ITesterSupportForEditingMethods testerSupportForEditingMethods, IUserRightsEvaluator userRightsEvaluator)
        {
            Method = method;
            TesterSupportForEditingMethods = testerSupportForEditingMethods;
            UserRightsEvaluator = userRightsEvaluator;
        }

        public MethodAOI Method { get; }
        public ITesterSupportForEditingMethods TesterSupportForEditingMethods { get; }
        public IUserRightsEvaluator UserRightsEvaluator { get; }
    }
}
