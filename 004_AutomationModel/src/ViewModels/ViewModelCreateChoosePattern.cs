/*
 * Builds a pick list of the parent's patterns whose TypeName equals the filter and resolves the
 * chosen item into a PatternEntry. Unless SelectOnly is set, a create-new item is appended and
 * selected. Choosing it makes a RepeatPatternEntry or PatternEntry with the next free name and
 * opens an edit-name dialog; the entry is returned only if the dialog is confirmed. Any other item
 * is looked up in the parent by name.
 */
using AutomationModel.Entries;
using AutomationModel.Views;
using System.Collections.Generic;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class ViewModelCreateChoosePattern : SimpleINotifyPropertyChangedImplementation
    {
        private string _filter;
        private AutomationEntryContainer _parent;
        private NameAndDescription _createnew;
        private bool _selectOnly;
        private PatternEntry _selectedPattern;
        private NameAndDescription _selectedItem;

        public bool SelectOnly
        {
            get { return _selectOnly; }
            set { if (_selectOnly != value) { _selectOnly = value; OnPropertyChanged(nameof(SelectOnly)); } }
        }

        public PatternEntry SelectedPattern
        {
            get { return _selectedPattern; }
            set { if (_selectedPattern != value) { _selectedPattern = value; OnPropertyChanged(nameof(SelectedPattern)); } }
        }

        public NameAndDescription SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; OnPropertyChanged(nameof(SelectedItem)); }
        }

        public List<NameAndDescription> NameAndDescriptions { get; set; }

        public ViewModelCreateChoosePattern(AutomationEntryContainer parent, string filter)
        {
            _createnew = new NameAndDescription { Name = Resources.Create_new };
            _filter = filter;
            _parent = parent;
            NameAndDescriptions = new List<NameAndDescription>();
            if (_parent != null)
            {
                // FindAll returns an empty list rather than null when nothing matches.
                List<PatternEntry> filtered = _parent.PatternEntries.FindAll(p => p.TypeName == _filter);
                if (filtered != null && filtered.Count > 0)
                {
                    foreach (PatternEntry entry in filtered)
                        NameAndDescriptions.Add(new NameAndDescription { Name = entry.Name, Description = entry.Description });
                }

                if (!SelectOnly)
                {
                    SelectedItem = _createnew;
                    NameAndDescriptions.Add(_createnew);
                }
            }
        }

        public PatternEntry GetSelectedEntry()
        {
            // The create item is recognised by its name, not by reference.
            if (SelectedItem.Name == Resources.Create_new)
            {
                string pname = Resources.Pattern_lowercase;
                if (_filter == Resources.Repeat_pattern)
                {
                    SelectedPattern = new RepeatPatternEntry { Name = _parent.GetNextAvailableName(Resources.Repeat_pattern) };
                    pname = Resources.RepeatPattern_lowercase;
                }
                else
                {
                    SelectedPattern = new PatternEntry { Name = _parent.GetNextAvailableName(Resources.Pattern) };
                }

                // All existing pattern names are passed as unavailable, so the dialog's OK stays
                // disabled for a blank name or one already in use.
                var model = new ViewModelEditElement(SelectedPattern.Name, pname, _parent.PatternEntries.ConvertAll(p => p.Name));

                var window = new ViewWindowEditElement(model);
                window.ShowDialog();

                // DialogResult is a nullable bool; false or null makes the method return null. The
                // new entry is not added to the parent by this method.
                if (window.DialogResult == true)
                {
                    SelectedPattern.Name = model.SelectedName;

                    return SelectedPattern;
                }

                return null;
            }
            else
                return _parent.GetPattern(SelectedItem.Name) as PatternEntry;
        }
    }
}
