using System.Windows;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma.Helper
{
    public abstract class ViewModelModuleBase : BindableBase
    {
        /// <summary>
        /// Get the user rights evaluator. This will give insight in the name and roles
        /// of the logged in user.
        /// </summary>
        public IUserRightsEvaluator UserRightsEvaluator
        {
            // The value is stored under the name "UserRightsEvaluator" in the base property store,
            // so the two names must stay equal for change notification to work.
            get { return GetProperty<IUserRightsEvaluator>("UserRightsEvaluator"); }
            set { SetProperty(value, "UserRightsEvaluator"); }
        }
        /// <summary>
        /// Must return name of the module
        /// </summary>
        public abstract string ModuleName { get; set; }
        /// <summary>
        /// Must return datatemplate containing that controls its properties
        /// </summary>
        public abstract object ModuleTemplate { get; }

        /// <summary>
        /// This flag indicates whether it is allowed to perform Jog (manual move) actions
        /// for a functionality this module provides.
        /// </summary>
        public virtual bool IsManualControlAllowed
        {
            // This throws if no evaluator has been assigned, so it must be set before any binding
            // reads this property.
            get { return UserRightsEvaluator.IsEngineer; }
        }
    }
}
