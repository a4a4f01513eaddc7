using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace WELRORA.SigmaInterfaces
{
    // A digital IO provider contains m digital outputs and n digital inputs.
    // An instance of the IDigitalOutput interface handles one specific DigitalOutput, based on the index.
    // The same for DigitalInput, which configures all its handling of one specific input, once the index is given.

    [InheritedExport(typeof(IDigitalIO))]
    public interface IDigitalIO
    {
        // This string has to be unique, E.g. "ControlRelaysAndInputs"
        string TypeName { get; }

        // If you want to listen to the DigitalInputChange event, you cannot just do it on one element,
        // because you will not know which input it was.
        // You need an instance of the IDigitalIO provider.
        event EventHandler<DigitalInputChangedEventArgs> AnyDigitalInputChanged;

        /// <summary>
        /// The index i must be a valid output of this provider; GetAllOutputs lists them.
        /// </summary>
        void WriteDigitalOutput(int i, bool set);
        /// <summary>
        /// Reads the pin directly from the provider instead of a cached value.
        /// </summary>
        bool ReadDigitalInput(int i);

        UserControl GetUIElementManualControl(IUserRightsEvaluator userRightsEvaluator);
        /// <summary>
        /// Each returned element is bound to one index of this provider.
        /// </summary>
        List<IDigitalInput> GetAllInputs();
        List<IDigitalOutput> GetAllOutputs();
    }
}
