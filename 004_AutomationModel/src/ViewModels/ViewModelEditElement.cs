/*
 * Holds a proposed name for an element and enables OK only when that name is neither blank nor
 * among the unavailable names.
 */
using System.Collections.Generic;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class ViewModelEditElement : SimpleINotifyPropertyChangedImplementation
    {
        private string _selectedName;
        private string _elementName;

        public string SelectedName
        {
            get { return _selectedName; }
            // OkEnabled is derived from SelectedName, so a change to it is raised as well.
            set { _selectedName = value; OnPropertyChanged(nameof(SelectedName)); OnPropertyChanged(nameof(OkEnabled)); }
        }

        private readonly List<string> _unavailableNames = new List<string>();
        /// <summary>
        /// Example: with unavailable names "A" and "B", "A" or "   " disables OK and "C" enables
        /// it. The comparison is case-sensitive, so "a" is accepted.
        /// </summary>
        public bool OkEnabled { get { return !string.IsNullOrWhiteSpace(SelectedName) && !_unavailableNames.Contains(SelectedName); } }

        public string ElementName
        {
            get { return _elementName; }
            set { _elementName = value; OnPropertyChanged(nameof(ElementName)); }
        }

        public ViewModelEditElement(string suggestedName, string elementName, IEnumerable<string> unavailableNames = null)
        {
            if(unavailableNames != null)
            {
                _unavailableNames.AddRange(unavailableNames);
            }
            SelectedName = suggestedName;
            // The resource string is a format whose placeholder takes the element name.
            ElementName = string.Format(Resources.F1_Edit_name, elementName);
        }
    }
}
