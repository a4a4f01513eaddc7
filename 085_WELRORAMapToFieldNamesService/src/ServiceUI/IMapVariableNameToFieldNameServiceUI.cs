/*
 * Public contract for the mapping facade: load settings first, then set variable values, read
 * field values and check required variables and fields.
 */
using System.Collections.Generic;
using WELRORA.ApplicationService.Models;

namespace WELRORA.MapToFieldNamesService.ServiceUI
{
    public interface IMapVariableNameToFieldNameServiceUI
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
