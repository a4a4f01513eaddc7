/*
 * Defines an automation step that drives a single digital output, named by provider and index, to
 * a boolean value on the tester. ExecuteAsync casts the tester to IServicesForAutomation and
 * passes ProviderName, Index and Value to SetOutput. The remaining properties hold descriptions
 * and selection lists for editing the step. Each setter raises a change notification only when the
 * value actually differs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    [Serializable]
    public class SetDigitalIOEntry : AutomationEntry
    {
        [System.Xml.Serialization.XmlIgnore] public override string TypeName => "Set digital IO";
        [System.Xml.Serialization.XmlIgnore] public override bool SupportEditAction => true;

        /// <summary>
        /// One selectable output, with its position and texts; the list of these is persisted with
        /// the entry because OutputSelectionHelpers carries no XmlIgnore.
        /// </summary>
        [Serializable]
        public class OutputSelectionHelper
        {
            public int Index { set; get; }
            public string Description { set; get; }
            public string DescriptionOfAssociatedFunction { set; get; }
        }

        private string _providerName;
        public string ProviderName
        {
            get { return _providerName; }
            set
            {
                if (_providerName != value)
                {
                    _providerName = value;
                    OnPropertyChanged(nameof(ProviderName));
                }
            }
        }

        private int _index;
        /// <summary>
        /// Passed unchanged to SetOutput as the output's position within the provider named by
        /// ProviderName.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged(nameof(Index));
                }
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        private string _descriptionOfAssociatedFunction;
        public string DescriptionOfAssociatedFunction
        {
            get { return _descriptionOfAssociatedFunction; }
            set
            {
                if (_descriptionOfAssociatedFunction != value)
                {
                    _descriptionOfAssociatedFunction = value;
                    OnPropertyChanged(nameof(DescriptionOfAssociatedFunction));
                }
            }
        }


        private bool _value;
        /// <summary>
        /// True or false is written to the output as is; the entry has no toggle or pulse
        /// behaviour.
        /// </summary>
        public bool Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }


        private List<OutputSelectionHelper> _outputSelectionHelpers;
        public List<OutputSelectionHelper> OutputSelectionHelpers
        {
            get { return _outputSelectionHelpers; }
            set
            {
                if (_outputSelectionHelpers != value)
                {
                    _outputSelectionHelpers = value;
                    OnPropertyChanged(nameof(OutputSelectionHelpers));
                }
            }
        }

        private List<string> _digitalIoProviders;
        /// <summary>
        /// The provider list is excluded from XML, so it is empty after deserialization until it is
        /// assigned again.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<string> DigitalIOProviders
        {
            get { return _digitalIoProviders; }
            set
            {
                if (_digitalIoProviders != value)
                {
                    _digitalIoProviders = value;
                    OnPropertyChanged(nameof(DigitalIOProviders));
                }
            }
        }

        public SetDigitalIOEntry()
        {
            // Tags the entry with the SetDigitalOutput command type, which is how it is identified
            // apart from its class.
            CommandType = (byte)ENAutomationCommandTypes.SetDigitalOutput;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the tester does not implement
        /// IServicesForAutomation. The task is already complete when returned, so no wait on the
        /// output state happens here.
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true, bool error = false)
        {
            var tester = GetTester();
            ((IServicesForAutomation)tester).SetOutput(ProviderName, Index, Value);
            return Task.CompletedTask;
        }

        public override string ToString()
        {
            // Includes only the values that SetOutput uses, not the descriptions.
            return $"SetDigitalIOEntry SetOutput: {nameof(ProviderName)}: '{ProviderName}' {nameof(Index)}: {Index}, {nameof(Value)}: {Value}";
        }
    }
}
