using System;
using System.Windows;
using System.Windows.Input;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma.Viewmodels
{
    /// <summary>
    /// Sensor setup dialog: shows the active sensor assembly and, when its tool holds a tweezer the
    /// tester knows, the tweezer; saves both (where self-storable) and opens the tester's change-tool window.
    /// </summary>
    public class ViewModelSensorSetup : SimpleINotifyPropertyChangedImplementation
    {
        private readonly ISensorAssembly _sensorAssembly;
        private readonly WELRORA.CoreCondorSigma.CoreCondorSigma _tester;
        private readonly IUserRightsEvaluator _userRightsEvaluator;
        private readonly ITweezer _tweezer;

        public ViewModelSensorSetup(ISensorAssembly sensorAssembly, WELRORA.CoreCondorSigma.CoreCondorSigma tester, IUserRightsEvaluator userRightsEvaluator)
        {
            _sensorAssembly = sensorAssembly;
            _tester = tester;
            _userRightsEvaluator = userRightsEvaluator;

            // A null sensor assembly leaves both parts empty and the tool not changeable.
            if (sensorAssembly != null)
            {
                SensorAssemblyInfo = sensorAssembly.GetUIElementSensorAssemblyInfoOperator(userRightsEvaluator, 1);
                if (sensorAssembly.Tool is IHasTweezer hasTweezer)
                {
                    _tweezer = tester.GetTweezer(hasTweezer);
                    if (_tweezer != null)
                    {
                        HasChangeableTool = true;
                        ActiveToolInfo = _tweezer.GetUIElementTweezerInfoOperator();
                    }
                }
            }

            SaveChangesCommand = new DelegateCommand(x => SaveChanges(), nameof(ViewModelSensorSetup) + ".SaveChanges");
            ChangeToolCommand = new DelegateCommand(x => _tester?.GetWindowChangeTool(_userRightsEvaluator)?.WrapAroundShowDialogWindow(), nameof(ViewModelSensorSetup) + ".ChangeTool");
        }

        public UIElement SensorAssemblyInfo { get; }

        public UIElement ActiveToolInfo { get; }

        public bool HasChangeableTool { get; }

        public ICommand SaveChangesCommand { get; }

        public ICommand ChangeToolCommand { get; }

        private void SaveChanges()
        {
            try
            {
                // Parts that are not self-storable are skipped; if storing the sensor assembly throws, the tool is not stored.
                (_sensorAssembly as ISelfStorable)?.Store();
                (_tweezer as ISelfStorable)?.Store();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
