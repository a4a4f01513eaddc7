/*
 * Implements IRetractableVacuumCleaner, the device contract for a vacuum cleaner with a
 * retractable arm. Each of the two arm commands (retract, move back) and the two airflow commands
 * (blow, suck) hands this instance and its own method name to Utils45.LogFunctionCall, and does
 * nothing else. A log reader can therefore tell which command ran and on which device object.
 * TypeName reports the runtime class name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Windows;

namespace WELRORA.VacuumCleaner
{
    public class RetractableVacuumCleaner :  IRetractableVacuumCleaner 
    {
        public String Name
        {
            get 
            { 
                throw new NotImplementedException(); 
            }
        }

        /// <summary>
        /// Uses the runtime type rather than a fixed string, so a derived class reports its own
        /// name; for an instance of this class the value is "RetractableVacuumCleaner".
        /// </summary>
        public string TypeName => GetType().Name;

        public UIElement UserControl => throw new NotImplementedException();

        public string[] SupportedIOProvidersTypeNames => throw new NotImplementedException();

        public void RetractArm()
        {
            // nameof keeps the logged text tied to the method, so renaming RetractArm also changes
            // what the log shows.
            Utils45.LogFunctionCall(this, nameof(RetractArm));

        }

        public void MoveArmBack()
        {
            Utils45.LogFunctionCall(this, nameof(MoveArmBack));
            
        }

        public void Blow()
        {
            // Blow and Suck log the same way as the arm commands, passing this so entries can be
            // matched to a device instance.
            Utils45.LogFunctionCall(this, nameof(Blow));
            
        }

        public void Suck()
        {
            Utils45.LogFunctionCall(this, nameof(Suck));
        }

        public void Initialize(CancellationToken cancellationToken)
        {
                     
        }

        public void SanityCheck()
        {
            
        }

        public void ReportConfiguration(XmlWriter writer)
        {
            
        }

        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<string> GetAssociatedFunctions()
        {
            throw new NotImplementedException();
        }

        public void SetDigitalInputs(IList<IDigitalInput> input)
        {
            throw new NotImplementedException();
        }

        public void ClearDigitalInputs()
        {
            throw new NotImplementedException();
        }

        public IList<string> GetNamesOfInputs()
        {
            throw new NotImplementedException();
        }

        public void SetDigitalOutputs(IList<IDigitalOutput> output)
        {
            throw new NotImplementedException();
        }

        public IList<string> GetNamesOfOutputs()
        {
            throw new NotImplementedException();
        }

        public void ExecuteOutputFunction(string function, bool value)
        {
            throw new NotImplementedException();
        }
    }
}
