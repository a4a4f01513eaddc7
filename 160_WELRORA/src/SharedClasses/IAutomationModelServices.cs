using System.Collections.Generic;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// This interface should be hooked into the automation model at runtime. Typically delegates calls are made to a specific InitialSurvey
    /// </summary>
    public interface IAutomationModelServices
    {
        /// <summary>
        /// If the operator level is technician or service during co-existance of old and new versions for deepaccess on SIGMA A6 this will allow us to receive the remote host parameters from the automation model
        /// See automation.xml
        /// </summary>
        RemoteHostParameters RemoteHostParameters { get; set; }

        /// <summary>
        /// Automation number is nullable so an automation can be set by name before it has a
        /// number.
        /// </summary>
        void SetAutomation(string name, int? automationNr, ITester tester);
        string GetAutomationName();
        int? GetAutomationNr();
        ITester GetTester();
        void SetBaseControl();
        IAutomationContainerControl GetBaseControl();
        /// <summary>
        /// Compares the serialised automation bytes to decide whether SaveAutomation needs to be
        /// called.
        /// </summary>
        bool CheckIfStorageIsRequired(byte[] automationtostore);
        void SaveAutomation(byte[] automationtostore);
        /// <summary>
        /// Returns all run settings at once through out parameters; the tester argument selects
        /// which settings apply.
        /// </summary>
        void GetAutomationSettings(ITester tester, out bool continuous, out double safezheight, out string name, out Velocity lowspeed, out Velocity maxspeed, out string measurementpictureextension);
        /// <summary>
        /// Services are passed as object so this interface takes no dependency on their assemblies;
        /// callers must cast them.
        /// </summary>
        void SetImageProcessingService(object imageprocessingserviceobject);
        object GetImageProcessingService();
        void SetSecsgemFablinkService(object secsgemfablinkserviceobject);
        void SetAutogradingService(object autogradingserviceobject);
        object GetSecsgemFablinkService();

        object GetSubstrateMapService();
        List<string> GetMatrixLocationStringForAutomation();
        IMachineParameters GetMachineParameters();
        int CountSampleDefinitions();
        /// <summary>
        /// Counter runs from zero to CountSampleDefinitions minus one; form number, result code and
        /// force range may be null.
        /// </summary>
        void GetSampleDefinition(int counter, out int definitionNr, out string definitionName, out IMethod method, out int? formnr, out long? defaultResultCode, out double? forcerange);
    }
}
