/*
 * Wraps a test entry together with a map of selectable definition numbers, and gives every
 * instance the same shared designation-visibility state.
 */
using AutomationModel.Entries;
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class ViewModelTestParameters : SimpleINotifyPropertyChangedImplementation
    {
        public ViewModelTestParameters(TestEntry testEntry, Dictionary<int, string> choices)
        {
            TestEntry = testEntry;
            Choices = choices;
            DesignationVisibilityState = TestEntryDesignationVisibilityState.Instance;
            // Only an unset DefinitionNr is filled, with the first key in the dictionary's
            // enumeration order; an empty dictionary gives FirstOrDefault's default pair, so the
            // number becomes 0.
            if (TestEntry.DefinitionNr == null && choices != null)
            {
                TestEntry.DefinitionNr = choices.FirstOrDefault().Key;
            }
        }

        public TestEntry TestEntry { get; private set; }
        public Dictionary<int, string> Choices { get; private set; }

        public TestEntryDesignationVisibilityState DesignationVisibilityState { get; private set; }

        public class TestEntryDesignationVisibilityState : SimpleINotifyPropertyChangedImplementation
        {
            static TestEntryDesignationVisibilityState _instance;
            private TestEntryDesignationVisibilityState() { }

            public static TestEntryDesignationVisibilityState Instance
            {
                get
                {
                    // Created on first read and then returned for every later read, so all view
                    // models share one visibility flag.
                    if (_instance == null) { _instance = new TestEntryDesignationVisibilityState(); }
                    return _instance;
                }
            }

            private bool _showDesignation;
            public bool ShowDesignation
            {
                get => _showDesignation;
                // Raises PropertyChanged on every assignment, even when the value is unchanged, so
                // every binding to the shared instance refreshes.
                set
                {
                    this._showDesignation = value;
                    this.OnPropertyChanged(nameof(ShowDesignation));
                }
            }
        }
    }
}
