/*
 * Wraps the variable-to-field-name mapping settings for a view. It seeds default mappings when
 * none exist.
 */
using System.Collections.ObjectModel;
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class MapVariableNameToFieldNameConfigurationViewModel : BindableBase
    {
        public MapVariableNamesToFieldNamesSettings Settings { get; set; }

        public MapVariableNameToFieldNameConfigurationViewModel(MapVariableNamesToFieldNamesSettings settings)
        {
            Settings = settings;
            // The list must be non-null. When it is empty, two defaults are added, WaferId and
            // LotId, each mapped to a field of the same name. These additions change the passed
            // settings object itself.
            if (Settings.MapVariableNameToFieldNamesConfigurationSettings.Count == 0)
            {
                Settings.MapVariableNameToFieldNamesConfigurationSettings.Add(new MapVariableNameToFieldNamesSettings { VariableName = "WaferId", FieldNames = new ObservableCollection<string> { "WaferId" } });
                Settings.MapVariableNameToFieldNamesConfigurationSettings.Add(new MapVariableNameToFieldNamesSettings { VariableName = "LotId", FieldNames = new ObservableCollection<string> { "LotId" } });
            }
        }
    }
}
