/*
 * Exposes the mock digital I/O service's input and output pins to a maintenance view and lets the
 * operator switch each pin on or off. Initialize copies the service's pin lists into two
 * observable collections and builds four commands. Each command takes the clicked pin as its
 * parameter and writes true or false for that pin's Index back to the service. The view model
 * keeps no pin state of its own: the collections are filled once, and the commands never modify
 * them.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using WELRORA.CondorSigma.Helper;
using WELRORA.Mock.DigitalIo.ServiceUI;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma.ViewModels.Maintenance
{
    public class ViewModelMockDigitalIoModule : ViewModelModuleBase
    {
        /// <summary>
        /// Null until Initialize runs; every command lambda dereferences it, and the commands
        /// themselves are null before Initialize.
        /// </summary>
        private IMockDigitalIoServiceUi _mockDigitalIo;
        public ICommand SetOutValueOffCommand { get; private set; }
        public ICommand SetOutValueOnCommand { get; private set; }
        public ICommand SetInValueOffCommand { get; private set; }
        public ICommand SetInValueOnCommand { get; private set; }
        public ObservableCollection<DigitalInputProviderPin> DigitalInputs
        {
            get { return GetProperty<ObservableCollection<DigitalInputProviderPin>>(); }
            set { SetProperty(value); }
        }
        public ObservableCollection<DigitalOutputProviderPin> DigitalOutputs
        {
            get { return GetProperty<ObservableCollection<DigitalOutputProviderPin>>(); }
            set { SetProperty(value); }
        }

        public override string ModuleName { get; set; } = "Mock Digital I/O";
        public override object ModuleTemplate { get; } = "ViewMockDigitalIoModuleTemplate";

        public void Initialize(
            IMockDigitalIoServiceUi mockDigitalIo,
            IUserRightsEvaluator userRightsEvaluator)
        {
            _mockDigitalIo = mockDigitalIo;
            // The ObservableCollection constructor copies the returned pins into a new collection,
            // so pins the service adds or removes later do not appear here.
            DigitalInputs = new ObservableCollection<DigitalInputProviderPin>(_mockDigitalIo.GetDigitalInputProviderPins());
            DigitalOutputs = new ObservableCollection<DigitalOutputProviderPin>(_mockDigitalIo.GetDigitalOutputProviderPins());
            UserRightsEvaluator = userRightsEvaluator;
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            // Each factory method is invoked here, so the command holds the lambda it returns; the
            // parameter passed by the view is type-checked inside that lambda.
            SetInValueOffCommand = new DelegateCommand(SetInValueOff());
            SetInValueOnCommand = new DelegateCommand(SetInValueOn());
            SetOutValueOffCommand = new DelegateCommand(SetOutValueOff());
            SetOutValueOnCommand = new DelegateCommand(SetOutValueOn());
        }

        private Action<object> SetInValueOff()
        {
            return x =>
            {
                // A null parameter, or one of another type, fails the pattern match, and the
                // command does nothing.
                if (x is DigitalInputProviderPin inputPin)
                    _mockDigitalIo.WriteDigitalInput(inputPin.Index, false);
            };
        }

        private Action<object> SetInValueOn()
        {
            return x =>
            {
                if (x is DigitalInputProviderPin inputPin)
                    _mockDigitalIo.WriteDigitalInput(inputPin.Index, true);
            };
        }

        private Action<object> SetOutValueOff()
        {
            return x =>
            {
                if (x is DigitalOutputProviderPin inputPin)
                    _mockDigitalIo.WriteDigitalOutput(inputPin.Index, false);
            };
        }

        private Action<object> SetOutValueOn()
        {
            return x =>
            {
                if (x is DigitalOutputProviderPin inputPin)
                    _mockDigitalIo.WriteDigitalOutput(inputPin.Index, true);
            };
        }
    }
}
