/*
 * Mirrors the stacklight's Buzzing flag for the status bar view and offers a command to silence
 * the buzzer. It subscribes to BuzzingValueChanged in its constructor and copies the flag on each
 * event, raising PropertyChanged so bindings update. The command forwards to StopBuzzing and hands
 * any failure to the shared exception handler.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

using MvvmFoundation.Wpf;


namespace WELRORA.SimpleStacklight
{
    internal class StatusbarItemViewModel : INotifyPropertyChanged
    {
        readonly SimpleStacklight simpleStacklight; 
       
        private bool _buzzing;
        public bool Buzzing
        {
            get { return _buzzing; }
            set
            {
                if (_buzzing != value)
                {
                    _buzzing = value;
                    OnPropertyChanged();
                }
            }
        }
        
        public ICommand TurnOffBuzzerCommand { get; private set; }

        public StatusbarItemViewModel(SimpleStacklight simpleStacklight)
        {
            this.simpleStacklight = simpleStacklight;

            // The command can always execute, whether or not the buzzer is sounding.
            this.TurnOffBuzzerCommand = new RelayCommand(this.TurnOffBuzzer, () => true);
            this.simpleStacklight.BuzzingValueChanged += Stacklight_BuzzingValueChanged;
        }

        /// <summary>
        /// The event can arrive from a timer thread, and PropertyChanged is raised on that same
        /// thread.
        /// </summary>
        private void Stacklight_BuzzingValueChanged(object sender, EventArgs e)
        {
            this.Buzzing = this.simpleStacklight.Buzzing;
        }

        /// <summary>
        /// The operator action is logged before stopping. An exception is passed to
        /// Utils.HandleException instead of reaching the button's caller.
        /// </summary>
        private void TurnOffBuzzer()
        {
            Utils45.OperatorLogSend(this, "TurnOffBuzzer");
            try
            {
                this.simpleStacklight.StopBuzzing();
            }
            catch (Exception except)
            {
                Utils.HandleException(except, false);
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
