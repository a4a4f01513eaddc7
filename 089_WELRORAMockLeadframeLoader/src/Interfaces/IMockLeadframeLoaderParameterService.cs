/*
 * Holds the leadframe, magazine and handling parameters of the mock loader behind one interface.
 * The loader service reads the recipe the machine is set up for from GetModel, sizes its magazine
 * from GetNumberOfLeadframesInMagazine and writes recipes back through SetLeadframeParameters and
 * SetMagazineParameters. Initialize receives the model, logger and serializer that the other
 * members work with.
 */
using System;
using System.Collections.Generic;
using WELRORA.LeadframeDatastructures;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.LeadframeLoader.Interfaces
{
    /// <summary>
    /// The strip, magazine and handling parameters of the mock leadframe loader, kept in its model
    /// and saved as settings.json.
    /// </summary>
    public interface IMockLeadframeLoaderParameterService
    {
        void Initialize(LeadframeLoaderModel model, IMainLoggerInterceptor logger, ISerializationServiceUi serializer);
        void AddOnDataChangedHandler(EventHandler onDataChangedHandler);
        void RemoveOnDataChangedHandler(EventHandler onDataChangedHandler);
        void SaveSettings();
        /// <summary>
        /// The loader service reads LeadframeParametersMachineIsSetupFor,
        /// MagazineParametersMachineIsSetupFor and ParametersForHandlingLeadframes from this model
        /// on every load, unload and recipe check.
        /// </summary>
        LeadframeLoaderModel GetModel();
        void WriteAllBytes(string key, byte[] bytes);
        byte[] ReadAllBytes(string key);
        void InitLeadframeDataStructures();
        void EditLeadframeParameter(ILeadframeParameters removedLeadframeParameters, ILeadframeParameters editedLeadframeParameters);
        void EditMagazineParameter(IMagazineParameters removedMagazineParameters, IMagazineParameters editedMagazineParameters);
        void EditParametersForHandlingLeadframes(IParametersForHandlingLeadframes parametersForHandlingLeadframes);
        IEnumerable<string> GetConfigFilesLeadFrameLoader();
        List<string> GetNamesOfLeadframes();
        ILeadframeParameters GetLastLeadframeParameters();
        /// <summary>
        /// CheckSelectedLeadframe passes the result for the requested name straight to
        /// SetLeadframeParameters to switch the recipe.
        /// </summary>
        ILeadframeParameters LookupLeadframeParameters(string name);
        MagazineParameters LookupMagazineParameters(string name);
        IEnumerable<ILeadframeParameters> GetLeadframeParameters();
        IEnumerable<IMagazineParameters> GetMagazineParameters();
        void AddLeadframeParameter(ILeadframeParameters leadframeParameters);
        void AddMagazineParameter(IMagazineParameters magazineParameters);
        void RemoveLeadframeParameter(ILeadframeParameters leadframeParameters);
        void RemoveMagazineParameter(IMagazineParameters magazineParameters);
        void SetLeadframeParameters(ILeadframeParameters leadframeParameters);
        /// <summary>
        /// shouldSave defaults to true, and SetRecipeParameters calls this without it, so it relies
        /// on that default.
        /// </summary>
        void SetMagazineParameters(IMagazineParameters magazineParameters, bool shouldSave = true);
        void SetNameOfLastLeadframeParameters(string name, bool shouldSave = true);
        /// <summary>
        /// LoadCarrier fills this many slots with strips, so this value is N in the valid slot
        /// range 1 to N.
        /// </summary>
        int GetNumberOfLeadframesInMagazine();
        int GetNumberOfElementsInARow();
    }
}
