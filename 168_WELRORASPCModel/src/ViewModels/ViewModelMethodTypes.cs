using System.Collections.Generic;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Choice of the type of a new method (ViewWindowMethodType).
    /// </summary>
    public class ViewModelMethodTypes : SimpleINotifyPropertyChangedImplementation
    {
        private MethodTypeCache _selectedMethodType;

        public List<MethodTypeCache> MethodTypes => ViewModelMethodTypeCache.ViewModelMethodTypesCache.MethodTypesCache;

        public MethodTypeCache SelectedMethodType
        {
            get { return _selectedMethodType; }
            set
            {
                if (_selectedMethodType != value)
                {
                    _selectedMethodType = value;
                    OnPropertyChanged(nameof(SelectedMethodType));
                }
            }
        }

        /// <summary>
        /// The method (as found by MEF) of the chosen type; null when none is chosen.
        /// </summary>
        public IMethod GetSelectedMethodType()
        {
            return SelectedMethodType?.MethodType;
        }
    }
}
