/*
 * Exposes the mapping service to outside callers by forwarding each call to an
 * IMapVariableNameToFieldNameService instance. InitializeConfiguration builds a container from
 * MapToFieldNamesContainer, resolves the service from it and passes the settings on. Every other
 * method dereferences the stored service without a null check, so InitializeConfiguration must be
 * called first or they throw NullReferenceException.
 */
using WELRORA.ApplicationService.Models;
using WELRORA.MapToFieldNamesService.Bootstrapper;
using WELRORA.MapToFieldNamesService.Services;
using WELRORA.NuGet.GenericIocContainer;
using System.Collections.Generic;

namespace WELRORA.MapToFieldNamesService.ServiceUI
{
    public class MapVariableNameToFieldNameServiceUI : IMapVariableNameToFieldNameServiceUI
    {
        public void InitializeConfiguration(MapVariableNamesToFieldNamesSettings configuration)
        {
            // Every call builds a new container and resolves again, replacing the service held in
            // the field.
            var containerBuilder = new MapToFieldNamesContainer().Bootstrap();
            containerBuilder.Build();

            _mapVariableToFieldNameService = containerBuilder.Resolve<IMapVariableNameToFieldNameService>();
            _mapVariableToFieldNameService.InitializeConfiguration(configuration);
        }

        public IEnumerable<string> GetVariableNames()
        {
            return _mapVariableToFieldNameService.GetVariableNames();
        }

        public void SetValuesForVariables(IDictionary<string, string> variableValues)
        {
            _mapVariableToFieldNameService.SetValuesForVariables(variableValues);
        }

        public void ResetMapping()
        {
            _mapVariableToFieldNameService.ResetMapping();
        }

        public IDictionary<string, string> GetValuesForFieldNames()
        {
            return _mapVariableToFieldNameService.GetValuesForFieldNames();
        }

        public bool AreAllRequiredVariablesSet()
        {
            return _mapVariableToFieldNameService.AreAllRequiredVariablesSet();
        }

        public bool AreAllMappedRequiredFieldsAvailableInForm(string[] fieldNamesFromForm)
        {
            return _mapVariableToFieldNameService.AreAllMappedRequiredFieldsAvailableInForm(fieldNamesFromForm);
        }

        public IDictionary<string, string[]> GetFieldNamesForVariables(string[] variableNames)
        {
            return _mapVariableToFieldNameService.GetFieldNamesForVariables(variableNames);
        }

        /// <summary>
        /// Stays null until InitializeConfiguration runs.
        /// </summary>
        private IMapVariableNameToFieldNameService _mapVariableToFieldNameService;
    }
}
