/*
 * Automation step that sets one general-purpose output channel of the tester to a value between 0
 * and 1. Channel and value are bindable properties with change notification, and execution passes
 * them straight to the tester.
 */
using System;
using System.Xml.Serialization;
using System.Threading.Tasks;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    [Serializable]
    public class OutputEntry : AutomationEntry
    {
        /// <summary>
        /// Defaults to Channel2, so a new entry targets that channel until it is changed.
        /// </summary>
        private ENGeneralPurposeOutPut _OutputChannel = ENGeneralPurposeOutPut.Channel2;
		private double _OutputValue;

        [XmlIgnore]
        public override string TypeName => Resources.Output;

        [XmlIgnore]
        public override bool SupportEditAction => true;

        public ENGeneralPurposeOutPut OutputChannel
        {
            get => _OutputChannel;
            set
            {
                var newvalue = value;
                if (newvalue != _OutputChannel)
                {
                    _OutputChannel = newvalue;
                    OnPropertyChanged(nameof(OutputChannel));
                }
            }
        }

        public double OutputValue
        {
            get => _OutputValue;
            set
            {
                var newvalue = (double)value;
                if (newvalue != _OutputValue)
                {
                    // Values outside 0..1 are dropped silently: setting 1.5 or -0.1 keeps the old
                    // value and raises no notification, while 0.0 and 1.0 are both accepted.
                    if (0.0 <= newvalue && newvalue <= 1.0)
                    {
                        _OutputValue = newvalue;
                        OnPropertyChanged(nameof(OutputValue));
                    }
                }
            }
        }

        public OutputEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.Output;
        }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // The enum is cast to its underlying int for the tester call.
            GetTester().SetGeneralPurposeOutput((int)OutputChannel, OutputValue);
            return Task.CompletedTask;
        }

        public override string ToString()
        {
            return $"Output entry, channel {OutputChannel}, value {OutputValue}";
        }
    }
}
