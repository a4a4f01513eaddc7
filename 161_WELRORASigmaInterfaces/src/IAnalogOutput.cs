namespace WELRORA.SigmaInterfaces
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Defines an interface for analog output.
    /// </summary>
    public interface IAnalogOutput
    {
        /// <summary>
        /// Gets the output voltage of the analog output port.
        /// </summary>
        double Value { get; }
        /// <summary>
        /// Performs immediate write of the value to the port.
        /// </summary>
        /// <param name="value">The value</param>
        void Write(double value);      
    }

    /// <summary>
    /// InheritedExport with this type exports implementers under IAnalogOutputConsumer only. They
    /// are not exported under the base interfaces it extends.
    /// </summary>
    [InheritedExport(typeof(IAnalogOutputConsumer))]
    public interface IAnalogOutputConsumer : IAnalogIOPortConsumer, IIOPortConsumer, IOutputConsumer
    {
        void SetAnalogOutputs(IList<IAnalogOutput> analogOutput);
    }
}
