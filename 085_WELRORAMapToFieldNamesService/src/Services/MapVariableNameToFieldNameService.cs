/*
 * Keeps a list of host-variable-to-field-name mappings loaded from settings and turns host
 * variable values into values keyed by form field name. InitializeConfiguration rebuilds the list.
 * SetValuesForVariables and ResetMapping change the Value and IsValueSet of the list's entries.
 * GetValuesForFieldNames and the two Are… checks then read those flags. The mapping list is the
 * only shared state, so values set earlier stay until ResetMapping or a new
 * InitializeConfiguration.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using WELRORA.ApplicationService.Models;
using WELRORA.MapToFieldNamesService.Models;

namespace WELRORA.MapToFieldNamesService.Services
{
    public class MapVariableNameToFieldNameService : IMapVariableNameToFieldNameService
    {
        public void InitializeConfiguration(MapVariableNamesToFieldNamesSettings configuration)
        {
            // Clearing first makes a repeat call replace the earlier mappings and drop any values
            // already set; a null configuration leaves the list empty.
            _variableToFieldNamesMappings.Clear();

            if (configuration == null)
            {
                return;
            }

            foreach (MapVariableNameToFieldNamesSettings mapVariableNameSetting in configuration.MapVariableNameToFieldNamesConfigurationSettings)
            {
                if (mapVariableNameSetting.FieldNames == null)
                {
                    Trace.WriteLine($"MapVariableNameToFieldNameService.InitializeConfiguration => Mapping variable name '{mapVariableNameSetting.VariableName}' from the host is not mapped to any field name!");
                }
                else
                {
                    foreach (string fieldName in mapVariableNameSetting.FieldNames)
                    {
                        Trace.WriteLine($"MapVariableNameToFieldNameService.InitializeConfiguration => Mapping variable name '{mapVariableNameSetting.VariableName}' from the host is mapped to the following fieldname: {fieldName}");
                    }
                }

                // Entries with null FieldNames are still added, so they still count in
                // AreAllRequiredVariablesSet even though they feed no field; ToArray copies the
                // field names into a new array.
                _variableToFieldNamesMappings.Add(new ModelVariableToFieldMappings { VariableNameFromHost = mapVariableNameSetting.VariableName, FieldNamesInTool = mapVariableNameSetting.FieldNames?.ToArray(), Required = mapVariableNameSetting.Required });
            }
        }

        public IEnumerable<string> GetVariableNames()
        {
            // Returns null, not an empty sequence, when no mappings exist; the Select is deferred,
            // so it reads the live list when enumerated.
            return _variableToFieldNamesMappings?.Any() == true ? _variableToFieldNamesMappings.Select(variableMapping => variableMapping.VariableNameFromHost) : null;
        }

        public void SetValuesForVariables(IDictionary<string, string> variableValues)
        {
            foreach (KeyValuePair<string, string> variableValueKeyValuePair in variableValues)
            {
                // Matching ignores case under the invariant culture and takes the first mapping
                // with that name; keys with no mapping are skipped silently.
                ModelVariableToFieldMappings variableToFieldMappingFound = _variableToFieldNamesMappings.Find((m) => { return m.VariableNameFromHost.Equals(variableValueKeyValuePair.Key, System.StringComparison.InvariantCultureIgnoreCase); });

                if (variableToFieldMappingFound != null)
                {
                    variableToFieldMappingFound.Value = variableValueKeyValuePair.Value;
                    // A null value still counts as set, so a required variable given null passes
                    // AreAllRequiredVariablesSet.
                    variableToFieldMappingFound.IsValueSet = true;
                    Trace.WriteLine($"MapVariableNameToFieldNameService.SetValuesForVariables => Host variable '{variableToFieldMappingFound.VariableNameFromHost}' sets value to '{variableToFieldMappingFound.Value}'");
                }
            }
        }

        public void ResetMapping()
        {
            // Only values are cleared; the mappings themselves stay loaded.
            foreach (ModelVariableToFieldMappings variableToFieldMappings in _variableToFieldNamesMappings)
            {
                variableToFieldMappings.IsValueSet = false;
                variableToFieldMappings.Value = null;
            }
        }

        public IDictionary<string, string> GetValuesForFieldNames()
        {
            Dictionary<string, string> fieldValues = new Dictionary<string, string>();

            // Each set variable's value is copied to every field it maps to: CustomerId = "42"
            // mapped to ["CustNo", "Id"] yields CustNo = "42" and Id = "42".
            foreach (ModelVariableToFieldMappings variableToFieldNamesMapping in _variableToFieldNamesMappings)
            {
                if (variableToFieldNamesMapping.IsValueSet && variableToFieldNamesMapping.FieldNamesInTool != null)
                {
                    foreach (string fieldName in variableToFieldNamesMapping.FieldNamesInTool)
                    {
                        Trace.WriteLine($"MapVariableNameToFieldNameService.GetValuesForFieldNames => Host variable '{variableToFieldNamesMapping.VariableNameFromHost}' is used to set '{fieldName}' to '{variableToFieldNamesMapping.Value}'");
                        // The dictionary uses the default case-sensitive comparer, and Add throws
                        // ArgumentException if two set variables map to the same field name.
                        fieldValues.Add(fieldName, variableToFieldNamesMapping.Value);
                    }
                }
            }

            return fieldValues;
        }

        public bool AreAllRequiredVariablesSet()
        {
            // With no mappings, or none required, this is true.
            return !_variableToFieldNamesMappings.Exists(m => m.Required && !m.IsValueSet);
        }

        public bool AreAllMappedRequiredFieldsAvailableInForm(string[] fieldNamesFromForm)
        {
            if (fieldNamesFromForm == null)
            {
                // With no form field list, the check passes only when there are no mappings at
                // all.
                return _variableToFieldNamesMappings.Count == 0;
            }

            // Starts from the value check, so unset required variables fail this check before any
            // field is looked at.
            bool allRequiredFieldNamesAvailableInForm = AreAllRequiredVariablesSet();

            if (allRequiredFieldNamesAvailableInForm)
            {
                foreach (ModelVariableToFieldMappings varVariableToFieldMadding in _variableToFieldNamesMappings)
                {
                    if (varVariableToFieldMadding.Required && varVariableToFieldMadding.FieldNamesInTool != null)
                    {
                        foreach (string fieldName in varVariableToFieldMadding.FieldNamesInTool)
                        {
                            // Array Contains is case-sensitive, so "CustNo" and "custno" do not
                            // match; one missing field of any required mapping makes the result
                            // false.
                            if (!fieldNamesFromForm.Contains(fieldName))
                            {
                                allRequiredFieldNamesAvailableInForm = false;
                            }
                        }
                    }
                }
            }

            return allRequiredFieldNamesAvailableInForm;
        }

        public IDictionary<string, string[]> GetFieldNamesForVariables(string[] variableNames)
        {
            // The result keys ignore case, so two input names that differ only in case match the
            // same mapping, and the second Add throws ArgumentException.
            Dictionary<string, string[]> result = new Dictionary<string, string[]>(System.StringComparer.OrdinalIgnoreCase);

            foreach (string variableName in variableNames)
            {
                // This lookup compares under the current culture while ignoring case, unlike the
                // invariant culture used by SetValuesForVariables.
                var variableFieldNamesPairSelected =
                    from item in _variableToFieldNamesMappings
                    where item.VariableNameFromHost.Equals(variableName, System.StringComparison.CurrentCultureIgnoreCase)
                    select item.FieldNamesInTool;

                // Only the first matching mapping is used; names with no mapping, or with null
                // field names, are left out of the result.
                string[] fieldNames = variableFieldNamesPairSelected.FirstOrDefault();
                if(fieldNames != null)
                {
                    result.Add(variableName, fieldNames);
                }
            }

            return result;
        }

        /// <summary>
        /// Order follows the settings order, so when two mappings share a variable name, the
        /// earlier one is the one SetValuesForVariables and GetFieldNamesForVariables use.
        /// </summary>
        private List<ModelVariableToFieldMappings> _variableToFieldNamesMappings = new List<ModelVariableToFieldMappings>();
    }
}
