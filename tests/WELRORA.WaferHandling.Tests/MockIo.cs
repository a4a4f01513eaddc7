using System;
using System.Collections.Generic;
using WELRORA.ApplicationService.Models;
using WELRORA.Mock.DigitalIo.ServiceUI;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SigmaInterfaces;

namespace WELRORA.WaferHandling.Tests
{
    /// <summary>
    /// The 087 mock I/O board standing in for the machine's I/O. Pins are handed to a consumer the
    /// way CoreCondorSigma.MatchDigitalIO does: connection rules of the consumer's TypeName, ports
    /// looked up by pin description, Consumer/Function set on the port, then SetDigitalInputs and
    /// SetDigitalOutputs.
    /// </summary>
    internal sealed class MockIo
    {
        public readonly IMockDigitalIoServiceUi Board = new MockDigitalIoServiceUi();

        public MockIo()
        {
            Board.Initialize(new MockDigitalIoServiceSettings(), new MainLoggerInterceptor());
        }

        /// <summary>
        /// rules: "Function=I1" for inputs, "Function=O1" for outputs.
        /// </summary>
        public void Wire(IDigitalIOPortConsumer consumer, params string[] rules)
        {
            var ioRules = new List<IOConnectionRule>();
            foreach (string rule in rules)
            {
                string[] parts = rule.Split('=');
                ioRules.Add(new IOConnectionRule { Provider = Board.TypeName, Consumer = consumer.TypeName, Function = parts[0], PinDescription = parts[1] });
            }
            var inputs = new List<IDigitalInput>();
            var outputs = new List<IDigitalOutput>();
            foreach (IOConnectionRule rule in IOConnectionRule.FilterForConsumer(ioRules, consumer.TypeName))
            {
                IOPin port = (IOPin)Board.GetInputPortByPinDescription(rule.PinDescription) ?? Board.GetOutputPortByPinDescription(rule.PinDescription);
                port.Consumer = rule.Consumer;
                port.Function = rule.Function;
                if (port is IDigitalInput input) inputs.Add(input); else outputs.Add((IDigitalOutput)port);
            }
            if (outputs.Count > 0) ((IDigitalOutputConsumer)consumer).SetDigitalOutputs(outputs);
            if (inputs.Count > 0) ((IDigitalInputConsumer)consumer).SetDigitalInputs(inputs);
        }

        public void Input(int pin, bool value) => Board.WriteDigitalInput(pin - 1, value);

        public bool Output(int pin) => Board.GetDigitalOutputProviderPins()[pin - 1].Value;

        /// <summary>
        /// Simulates the hardware behind an output (a cylinder, a valve): runs when the output changes.
        /// </summary>
        public void OnOutput(int pin, Action<bool> hardware)
        {
            DigitalOutputProviderPin output = Board.GetDigitalOutputProviderPins()[pin - 1];
            output.PropertyChanged += (s, e) => { if (e.PropertyName == "Value") hardware(output.Value); };
        }
    }
}
