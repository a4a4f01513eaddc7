/*
 * Exposes the base view model's TestEntry as a TestAtPositionEntry, or null if it is another type;
 * construction passes everything to ViewModelTestParameters.
 */
using AutomationModel.Entries;
using System.Collections.Generic;

namespace AutomationModel.ViewModels
{
    public class ViewModelTestAtPositionParameters : ViewModelTestParameters
    {
        public TestAtPositionEntry TestAtPositionEntry { get { return this.TestEntry as TestAtPositionEntry; } }

        public ViewModelTestAtPositionParameters(TestAtPositionEntry testAtPositionEntry, Dictionary<int, string> choices) : base(testAtPositionEntry, choices)
        {
        }       
    }
}
