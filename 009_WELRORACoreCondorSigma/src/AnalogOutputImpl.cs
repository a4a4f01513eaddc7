using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Implementation for IAnalogOutput using Motherboard
    /// </summary>
    public class AnalogOutputImpl : IAnalogOutput
    {
        /// <summary>
        /// Creates an instance of AnalogOutputImpl operating on the index _th channel of the
        /// _analogOutputProvider (instance of Motherboard)
        /// </summary>
        /// <param name="analogOutputProvider">Provider of an IAnalogOutput</param>
        /// <param name="index">Channel number in the range [0-2]</param>
        public AnalogOutputImpl(in IAnalogOutputProvider analogOutputProvider, int index)
        {
            // No range check is done here. The index is passed unchanged to
            // SetGeneralPurposeOutput on every Write.
            this.analogOutputProvider = analogOutputProvider;
            this.index = index;
        }

        public double Value
        {
            get;
            private set;
        }

        public void Write(double value)
        {
            analogOutputProvider.SetGeneralPurposeOutput(index, value);
            // Value is stored only after SetGeneralPurposeOutput returns. If that call throws,
            // Value keeps the last successfully written level.
            Value = value;
        }

        /// <summary>
        /// Provider of the analog output (handle to the motherboard)
        /// </summary>
        private readonly IAnalogOutputProvider analogOutputProvider;

        /// <summary>
        /// GPT Analog output index in the range [0-2]
        /// </summary>
        private readonly int index;
    }
}
