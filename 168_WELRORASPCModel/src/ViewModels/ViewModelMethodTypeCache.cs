using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using WELRORA.CondorSigma;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The method types the program offers (the methods found by MEF, from the data provider
    /// settings), with name, help text and pictures, built once and shared.
    /// </summary>
    public sealed class ViewModelMethodTypeCache
    {
        private List<MethodTypeCache> _methodTypesCache;

        public static ViewModelMethodTypeCache ViewModelMethodTypesCache { get; } = new ViewModelMethodTypeCache();

        /// <summary>
        /// Stands in for a method whose type is not known here.
        /// </summary>
        public MethodTypeCache FlyWeight_MethodTypeCache { get; } = new MethodTypeCache
        {
            MethodTypeClass = "",
            MethodTypeName = "<unknown>",
            MethodTypeHelp = ""
        };

        /// <summary>
        /// One entry per available method type, sorted by name. Read on first use, because the
        /// settings are set after the module loads; empty while there are no settings.
        /// </summary>
        public List<MethodTypeCache> MethodTypesCache
        {
            get
            {
                if (_methodTypesCache == null)
                {
                    List<IMethod> methodTypes = SPCModel.GetSPCDataProviderSettings()?.AvailableMethodTypes;
                    if (methodTypes == null)
                    {
                        return new List<MethodTypeCache>();
                    }
                    _methodTypesCache = methodTypes.Select(m => new MethodTypeCache
                    {
                        MethodTypeClass = m.MethodType?.Name,
                        MethodTypeName = string.IsNullOrEmpty(m.Name) ? m.MethodType?.Name : m.Name,
                        MethodTypeHelp = m.HelpText,
                        MethodTypePictGray = m.Pictogram as BitmapImage,
                        MethodTypePictWhite = m.PictogramForLightBackground as BitmapImage,
                        MethodType = m
                    }).ToList();
                    _methodTypesCache.Sort();
                }
                return _methodTypesCache;
            }
        }
    }
}
