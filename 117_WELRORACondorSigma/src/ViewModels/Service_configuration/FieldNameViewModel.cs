/*
 * Bindable wrapper for one field name. SetProperty raises change notification when FieldName
 * changes.
 */
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class FieldNameViewModel : BindableBase
    {
        private string _fieldName;
        public string FieldName
        {
            get { return _fieldName; }
            set { SetProperty(ref _fieldName, value); }
        }
    }
}
