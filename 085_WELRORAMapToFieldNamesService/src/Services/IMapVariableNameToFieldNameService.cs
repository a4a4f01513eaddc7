/*
 * Contract for the mapping logic: load settings, take host variable values, and turn them into
 * per-field values and checks.
 */
using System.Collections.Generic;
using WELRORA.ApplicationService.Models;

namespace WELRORA.MapToFieldNamesService.Services
{
    public interface IMapVariableNameToFieldNameService
    {
        void InitializeConfiguration(MapVariableNamesToFieldNamesSettings configuration);
        
        IEnumerable<string> GetVariableNames();

        void SetValuesForVariables(IDictionary<string, string> variableValues);

        void ResetMapping();

        IDictionary<string, string> GetValuesForFieldNames();

        bool AreAllRequiredVariablesSet();

        bool AreAllMappedRequiredFieldsAvailableInForm(string[] fieldNamesFromForm);

        IDictionary<string, string[]> GetFieldNamesForVariables(string[] variableNames);
    }
}
