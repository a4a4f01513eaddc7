/*
 * Models an eight-input, eight-output digital module on the SigmaTek gateway. Inputs are monitored
 * continuously. Each value the gateway hands to Parse is mapped from its object name to an input
 * index, stored, logged and announced through AnyDigitalInputChanged. Outputs are written only
 * through SetOutput, which updates the local object and then writes to the gateway.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaTek.Base
{
    public class DM161 : SigmaTekServer
    {
        private SigmaTekBase sigmaTek;
        public List<SigmaTekObjectBoolean> DigitalInputs { get; private set; }
        public List<SigmaTekObjectBoolean> DigitalOutputs { get; private set; }
        public event EventHandler<DigitalInputChangedEventArgs> AnyDigitalInputChanged;

        /// <summary>
        /// These counts size the two lists in the constructor, but objectNameToIndex knows only
        /// eight inputs.
        /// </summary>
        private int nrOfDigitalInputs = 8;
        private int nrOfDigitalOutputs = 8;

        public override UIElement UIElementManualControl
        {
            get => new UserControlDM161(sigmaTek, this);
        }

        public DM161(SigmaTekBase sigmaTek)
        {
            this.sigmaTek = sigmaTek;
            DigitalInputs = new List<SigmaTekObjectBoolean>();
            for (int i = 0; i < nrOfDigitalInputs; i++)
            {
                // Object names are 1-based while list indexes are 0-based: index 0 is Input1.
                DigitalInputs.Add(new SigmaTekObjectBoolean() { ObjectName = $"Input{1 + i}", MonitorContinuously = true });
            }

            DigitalOutputs = new List<SigmaTekObjectBoolean>();
            for (int i = 0; i < nrOfDigitalOutputs; i++)
            {
                DigitalOutputs.Add(new SigmaTekObjectBoolean() { ObjectName = $"Output{1 + i}"});
            }

            // Inputs are registered before outputs.
            allServerObjects = new List<SigmaTekObject>(DigitalInputs);
            allServerObjects.AddRange(DigitalOutputs);
        }

        public override void Parse(string format, string variableName, string objectName, uint value)
        {
            UpdateObject(this.sigmaTek, format, variableName, objectName, value);
        }

        /// <summary>
        /// Maps Input1 to Input8 onto indexes 0 to 7. Any other name, an output name included,
        /// throws SigmaTekException with ObjectNotFound, and variableName appears only in its
        /// message.
        /// </summary>
        private int objectNameToIndex(string variableName, string objectName)
        {
            switch (objectName) // read
            {
                case "Input1": return 0;
                case "Input2": return 1;
                case "Input3": return 2;
                case "Input4": return 3;
                case "Input5": return 4;
                case "Input6": return 5;
                case "Input7": return 6;
                case "Input8": return 7;
                default: throw new SigmaTekException($"... '{variableName}' skipped", ApplicationErrors.ObjectNotFound);
            }
        }
        /// <summary>
        /// The event is raised on every parsed value, not only on changes; any nonzero value counts
        /// as on, so 5 gives true.
        /// </summary>
        private void UpdateObject(SigmaTekBase sigmaTekBase, string format, string variableName, string objectName, uint value)
        {
            int index = objectNameToIndex(variableName, objectName);
            SigmaTekObjectBoolean _object = DigitalInputs[index];
            _object.Update(value);
            sigmaTekBase.LogReceive(string.Format(format, "'" + variableName + "'", _object.ToString()));
            OnDigitalInputChanged(index, value != 0);
        }

        /// <summary>
        /// Handler exceptions go to Utils.HandleException, so they do not propagate back into
        /// Parse.
        /// </summary>
        private void OnDigitalInputChanged(int index, bool value)
        {
            try
            {
                AnyDigitalInputChanged?.Invoke(this, new DigitalInputChangedEventArgs(index, value));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// The index is 0-based, so 0 writes Output1. The local Value is set before the write and
        /// changes even if the write throws. True goes out as 1 and false as 0, with logging on.
        /// </summary>
        public void SetOutput(int index, bool value)
        {
            var outputObject = this.DigitalOutputs[index];
            outputObject.Value = value;
            sigmaTek.Write(outputObject, (value == true) ? 1u : 0, null, true); 
        }
    }
}
