/*
 * Specialises the shared test-parameter view model for image-processing tests. The typed property
 * casts the base TestEntry and returns null if it holds another type.
 */
using AutomationModel.Entries;
using System.Collections.Generic;

namespace AutomationModel.ViewModels
{
    public class ViewModelEditTestImageProcessingParameters : ViewModelTestParameters
    {
        public TestImageProcessingEntry TestImageProcessingEntry
        {
            get { return TestEntry as TestImageProcessingEntry; }
        }

        public ViewModelEditTestImageProcessingParameters(TestImageProcessingEntry testImageProcessingEntry, Dictionary<int, string> choices) : base(testImageProcessingEntry, choices)
        {
        }
    }
}
