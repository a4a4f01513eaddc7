/*
 * Prepares the per-measurement method parameter editor for one test-at-position entry and copies
 * the edited values back when the unload command runs. The constructor looks up the entry's sample
 * definition. Only when its method implements IMethodParametersForOneMeasurement does it push any
 * stored parameters into that method and request a UI element from it. UnloadTestOptions later
 * reads the parameters back from that same method object, so both steps depend on the field kept
 * here.
 */
using AutomationModel.Entries;
using System.Windows;
using System.Windows.Input;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class ViewModelConfigureTestOptions : ViewModelBase
    {
        /// <summary>
        /// Stays null when there is no sample definition or its method has no per-measurement
        /// parameters, and unloading then changes nothing.
        /// </summary>
        private IMethodParametersForOneMeasurement parametersforonemeasurement;
        private TestAtPositionEntry _testAtPositionEntry;
        private UIElement _methodParametersForThisMeasurementUIElement;

        public TestAtPositionEntry TestAtPositionEntry
        {
            get { return _testAtPositionEntry; }
            set { _testAtPositionEntry = value; OnPropertyChanged(nameof(TestAtPositionEntry)); }
        }

        public UIElement MethodParametersForThisMeasurementUIElement
        {
            get { return _methodParametersForThisMeasurementUIElement; }
            set { _methodParametersForThisMeasurementUIElement = value; OnPropertyChanged(nameof(MethodParametersForThisMeasurementUIElement)); }
        }

        public ICommand UnloadTestOptionsCommand { get; private set; }
        public string PercentageUnit { get; } = UnitPercentagePreset.UnitInBrackets;
        public string LengthUnit { get; } = UnitLengthPreset.UnitInBrackets;

        public ViewModelConfigureTestOptions(TestAtPositionEntry testAtPositionEntry)
        {
            InitCommands();

            TestAtPositionEntry = testAtPositionEntry;

            var sampleDefinition = TestAtPositionEntry.GetSampleDefinition();
            if (sampleDefinition != null)
            {
                if (sampleDefinition.Method is IMethodParametersForOneMeasurement parameters)
                {
                    this.parametersforonemeasurement = parameters;

                    // Stored parameters are pushed into the method before the UI element is
                    // requested. When none are stored, the method's current parameters are used.
                    if (TestAtPositionEntry.MethodParametersForThisMeasurement != null)
                    {
                        parameters.SetMethodParametersForOneMeasurement(TestAtPositionEntry.MethodParametersForThisMeasurement);
                    }

                    MethodParametersForThisMeasurementUIElement = parameters.GetUIMethodParametersForOneMeasurement(TestAtPositionEntry.GetTester());
                }
            }

        }

        public override void InitCommands()
        {
            UnloadTestOptionsCommand = new RelayCommand(UnloadTestOptions, $"{nameof(ViewModelConfigureTestOptions)}.{nameof(UnloadTestOptions)}", false);
        }

        private void UnloadTestOptions()
        {
            if (TestAtPositionEntry != null && parametersforonemeasurement != null)
            {
                // Overwrites the entry's stored parameters with whatever the method holds at
                // unload time.
                TestAtPositionEntry.MethodParametersForThisMeasurement = parametersforonemeasurement.GetMethodParametersForOneMeasurement();
            }
        }
    }
}
