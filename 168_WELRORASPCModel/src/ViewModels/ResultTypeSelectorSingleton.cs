using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The result type chosen on the test screen and in the statistics, shared by all of their
    /// view models, with the unit label that belongs to it and whether the screen is in GRR mode.
    /// </summary>
    public sealed class ResultTypeSelectorSingleton : SimpleINotifyPropertyChangedImplementation
    {
        private TestResultType _selectedTestResultType;
        private string _testResultUnitInBrackets;
        private bool _grrMode;

        public static ResultTypeSelectorSingleton Instance { get; } = new ResultTypeSelectorSingleton();

        private ResultTypeSelectorSingleton()
        {
        }

        public TestResultType SelectedTestResultType
        {
            get { return _selectedTestResultType; }
            set
            {
                if (_selectedTestResultType != value)
                {
                    _selectedTestResultType = value;
                    OnPropertyChanged(nameof(SelectedTestResultType));
                }
            }
        }

        public string TestResultUnitInBrackets
        {
            get { return _testResultUnitInBrackets; }
            set
            {
                if (_testResultUnitInBrackets != value)
                {
                    _testResultUnitInBrackets = value;
                    OnPropertyChanged(nameof(TestResultUnitInBrackets));
                }
            }
        }

        public bool GrrMode
        {
            get { return _grrMode; }
            set
            {
                if (_grrMode != value)
                {
                    _grrMode = value;
                    OnPropertyChanged(nameof(GrrMode));
                }
            }
        }
    }
}
