/*
 * Builds the list of method settings that an automation uses. It loads the automation's sample
 * definitions under syncObject and resolves each method number through GetMethodByNumber and
 * GetMethodSetting.
 */
namespace WELRORA.DatabaseFunctionality
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using WELRORA.CondorSigma;
    using WELRORA.SPCDatabase;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    public partial class CollectedDatabaseFunctions
    {

        public System.Collections.Generic.List<IMethod> GetAllMethodsOfAutomation(MACR_Automations automationScript)
        {
            if (tsDatabaseActivity?.TraceVerbose ?? false)
            {
                this.LogSend(Utils45.GetNameOfCallingFunction(MethodBase.GetCurrentMethod().Name));
            }
            lock (this.syncObject)
            {
                int automationNr = automationScript.MACR_AutomationNr;
                System.Collections.Generic.List<MACR_SampleDefinitions> sampleDefinitions = this.GetSampleDefinitionsForAutomation(automationNr);
                return this.GetMethodsFromSampleDefinitions(automationScript.MACR_AutomationName, sampleDefinitions);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no definitions. Definitions without a
        /// method number are skipped. A definition whose method cannot be loaded or converted is
        /// reported as AutomationMethodFromDatabaseHasAProblem and left out. So three definitions,
        /// one without a method and one failing, give a single method.
        /// </summary>
        private System.Collections.Generic.List<IMethod> GetMethodsFromSampleDefinitions(string recipeName, IList<MACR_SampleDefinitions> sampleDefinitions)
        {
            if (sampleDefinitions == null || sampleDefinitions.Count == 0)
            {
                return null;
            }
            List<IMethod> methods = new List<IMethod>();
            foreach (MACR_SampleDefinitions sampleDefinition in sampleDefinitions)
            {
                int? methodNr = sampleDefinition.MACR_MethodNr;
                if (!methodNr.HasValue)
                {
                    continue;
                }

                try
                {
                    METH_Methods method = this.GetMethodByNumber(methodNr.Value);
                    methods.Add(GetMethodSetting(method));
                }
                catch (Exception ex)
                {
                    Utils.ReportError(new SigmaInterfaces.SigmaInterfaceException("This recipe '" + recipeName + "' has a problem (see inner exception)", SigmaInterfaces.SigmaInterfaceApplicationErrors.AutomationMethodFromDatabaseHasAProblem, ex));
                }
            }
            return methods;
        }

    }
}
