/*
 * Defines the mapping settings: each entry links one variable name to a list of field names with a
 * Required flag, and the outer class holds an observable collection of those entries. The outer
 * constructor creates that collection, so a new settings object always starts with an empty list
 * rather than null.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.ApplicationService.Models
{
    /// <summary>
    /// One mapping entry. All three members start at their type defaults: null name, null field
    /// list and Required false.
    /// </summary>
    public class MapVariableNameToFieldNamesSettings: BindableBase
    {
        private string _variableName;
        public string VariableName
        {
            get => _variableName;
            set => SetProperty(ref _variableName, value);
        }

        /// <summary>
        /// Not initialized here, so callers must create the collection before adding field names to
        /// a new entry.
        /// </summary>
        private ObservableCollection<string> _fieldNames;
        public ObservableCollection<string> FieldNames
        {
            get => _fieldNames;
            set => SetProperty(ref _fieldNames, value);
        }

        private bool _required;
        public bool Required
        {
            get => _required;
            set => SetProperty(ref _required, value);
        }
    }

    public class MapVariableNamesToFieldNamesSettings : BindableBase
    {
        private ObservableCollection<MapVariableNameToFieldNamesSettings> _mapVariableNameToFieldNamesConfigurationSettings;

        /// <summary>
        /// DisplayName gives the label read through System.ComponentModel metadata. The JSON
        /// property name still comes from the property name.
        /// </summary>
        [DisplayName("Settings")]
        public ObservableCollection<MapVariableNameToFieldNamesSettings> MapVariableNameToFieldNamesConfigurationSettings
        {
            get => _mapVariableNameToFieldNamesConfigurationSettings;
            set => SetProperty(ref _mapVariableNameToFieldNamesConfigurationSettings, value);
        }

        /// <summary>
        /// Assigning through the property, not the field, routes the empty collection through
        /// SetProperty like any later replacement.
        /// </summary>
        public MapVariableNamesToFieldNamesSettings()
        {
            MapVariableNameToFieldNamesConfigurationSettings = new ObservableCollection<MapVariableNameToFieldNamesSettings>();
        }

    }
}
