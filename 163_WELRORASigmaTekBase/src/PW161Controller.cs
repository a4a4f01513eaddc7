/*
 * Models a sixteen-output module on the SigmaTek gateway. The constructor creates boolean objects
 * Output1 to Output16, with list index 0 being Output1, and registers them in allServerObjects.
 * Parse ignores incoming values, and the manual-control view is a new UserControlPW161Controller
 * given the gateway and this server.
 */
using System.Collections.Generic;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaTek.Base
{
    public class PW161Controller : SigmaTekServer
    {
        private SigmaTekBase sigmaTek;
        public List<SigmaTekObjectBoolean> DigitalOutputs { get; private set; }

        private int nrOfDigitalOutputs = 16;

        public override UIElement UIElementManualControl
        {
            get => new UserControlPW161Controller(sigmaTek, this);
        }

        public PW161Controller(SigmaTekBase sigmaTek)
        {
            this.sigmaTek = sigmaTek;

            DigitalOutputs = new List<SigmaTekObjectBoolean>();
            for (int i = 0; i < nrOfDigitalOutputs; i++)
            {
                DigitalOutputs.Add(new SigmaTekObjectBoolean() { ObjectName = $"Output{1 + i}" });
            }

            allServerObjects = new List<SigmaTekObject>(DigitalOutputs);
        }

        public override void Parse(string format, string variableName, string objectName, uint value)
        {
        }
    }
}
