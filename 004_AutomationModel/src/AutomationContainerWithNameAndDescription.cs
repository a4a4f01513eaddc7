/*
 * Automation container that also carries a name and a description, both serialized with it and
 * both raising change notifications for bound views.
 */
using System.Xml.Serialization;

namespace AutomationModel
{
    /// <summary>
    /// Specialized AutomationEntryContainer that allows attaching
    /// a name and a description to it.
    /// </summary>
    [System.Serializable]
    public class AutomationContainerWithNameAndDescription : AutomationEntryContainer
    {
        private string _Name;
        private string _Description;

        public string Name
        {
            get => _Name;
            // Notifies on every assignment, even when the value is the same.
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Description
        {
            get => _Description;
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }
    }
}
