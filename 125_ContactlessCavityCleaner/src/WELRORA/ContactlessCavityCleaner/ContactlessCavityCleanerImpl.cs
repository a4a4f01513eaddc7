/*
 * Switches a cleaner's two digital outputs, air and heat, and supplies a manual-control view bound
 * to it. The outputs are looked up from IO connection rules by a function name built from this
 * type plus "Air" or "Heat", then tagged with that same name. The apply methods log a trace line
 * and then write their output. Air and Heat start null, so the rule-based setup must run before
 * IsApplied, the apply methods or the bool overload dereference them.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using IDigitalOutput = WELRORA.SigmaInterfaces.IDigitalOutput;
using IDigitalInput = WELRORA.SigmaInterfaces.IDigitalInput;
using IOConnectionRule = WELRORA.SigmaInterfaces.IOConnectionRule;

namespace WELRORA.ContactlessCavityCleaner
{
    public class ContactlessCavityCleanerImpl : SimpleINotifyPropertyChangedImplementation, IHeatedCleaner
    {
        private IDigitalOutput _air;
        private IDigitalOutput _heat;

        /// <summary>
        /// Each read builds a new control bound to this instance rather than reusing one.
        /// </summary>
        public UIElement UIElementManualControl => new UserControlContactlessCavityCleaner(this);

        public IDigitalOutput Air
        {
            get { return _air; }
            set
            {
                // Change notification fires only when a different output reference is assigned, so
                // reassigning the same output is silent.
                if (_air != value)
                {
                    _air = value;
                    OnPropertyChanged("Air");
                }
            }
        }

        public IDigitalOutput Heat
        {
            get { return _heat; }
            set
            {
                if (_heat != value)
                {
                    _heat = value;
                    OnPropertyChanged("Heat");
                }
            }
        }

        /// <summary>
        /// True if either output currently reads on; Heat is checked first and short-circuits Air.
        /// </summary>
        public bool IsApplied => Heat.Value || Air.Value;

        public List<IDigitalOutput> GetAllDigitalOutputs()
        {
            return new List<IDigitalOutput> { Air, Heat };
        }

        public void AssignNamesAndInitializeEventHandlers(IEnumerable<IOConnectionRule> ioConnectionRules, IEnumerable<IDigitalInput> digitalInputs, IEnumerable<IDigitalOutput> digitalOutputs)
        {
            //digital outputs
            Air = IOConnectionRule.Find(IOConnectionRule.GetFullyQualifiedFunctionName(GetType(), "Air"), ioConnectionRules, digitalOutputs);
            Heat = IOConnectionRule.Find(IOConnectionRule.GetFullyQualifiedFunctionName(GetType(), "Heat"), ioConnectionRules, digitalOutputs);

            AssignNamesAndInitializeEventHandlers(true);
        }

        /// <summary>
        /// Passing false blanks both descriptions, removing the function tags; true writes the same
        /// qualified names the lookup used.
        /// </summary>
        public void AssignNamesAndInitializeEventHandlers(bool assign)
        {
            if (assign)
            {
                Air.DescriptionOfAssociatedFunction = IOConnectionRule.GetFullyQualifiedFunctionName(GetType(), "Air");
                Heat.DescriptionOfAssociatedFunction = IOConnectionRule.GetFullyQualifiedFunctionName(GetType(), "Heat");
            }
            else
            {
                Air.DescriptionOfAssociatedFunction = string.Empty;
                Heat.DescriptionOfAssociatedFunction = string.Empty;
            }
        }

        public void ApplyHeater(bool enable)
        {
            // The call is logged before the write, so the trace shows the request even if the
            // write throws.
            LogSend($"{Utils45.GetNameOfCallingFunction()}(enable: {enable})");
            Heat.Write(enable);
        }

        public void ApplyAir(bool enable)
        {
            LogSend($"{Utils45.GetNameOfCallingFunction()}(enable: {enable})");
            Air.Write(enable);
        }

        private static void LogSend(string msg)
        {
            // Each line carries a timestamp and a fixed class label ahead of the caller's message.
            Trace.WriteLine($"{Utils.Timestamp} > {"ContactLessCavityCleaner"}.{msg}");
        }
    }
}
