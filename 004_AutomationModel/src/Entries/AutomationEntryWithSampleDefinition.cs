/*
 * Gives an automation entry a sample definition number and a designation flag, and looks up the
 * choices and the matching sample definition through its parent container.
 */
namespace AutomationModel.Entries
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using WELRORA.MoveApi;
    public class AutomationEntryWithSampleDefinition: AutomationEntry
    {
        private int? _definitionNr;
        private bool _showDesignation;

        internal Dictionary<int, string> GetChoices()
        {
            var container = Parent;
            // Returns null when the entry has no parent.
            return container?.GetChoices();
        }

        internal SampleDefinition GetSampleDefinition()
        {
            var container = Parent;
            return container?.GetSampleDefinition(DefinitionNr);
        }

        public int? DefinitionNr
        {
            get { return _definitionNr; }
            // The change is raised only when the number really differs, whereas ShowDesignation
            // raises it on every assignment.
            set { if (_definitionNr != value)
                {
                    _definitionNr = value;
                    base.OnPropertyChanged("DefinitionNr");
                }
            }
        }
        public bool ShowDesignation
        {
            get { return _showDesignation; }
            set
            {                
                _showDesignation = value;
                base.OnPropertyChanged("ShowDesignation");
            }
        }

        /// <summary>
        /// Computed again on each read and not written to XML.
        /// </summary>
        [XmlIgnore]
        public Dictionary<int, string> DefinitionChoices => GetChoices();
    }
}
