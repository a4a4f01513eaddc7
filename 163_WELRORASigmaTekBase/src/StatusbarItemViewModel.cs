/*
 * Mirrors a stacklight's buzzing state for binding and offers a command to silence it. The
 * constructor subscribes to BuzzingValueChanged, and each event copies the stacklight's Buzzing
 * value into the Buzzing property, which raises PropertyChanged only on an actual change. The
 * command logs the operator action, then calls StopBuzzing and hands any exception to the shared
 * handler instead of letting it escape.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaTek.Base
{
    class StatusbarItemViewModel : INotifyPropertyChanged
    {
        private readonly BalluffStacklight balluffStacklight;
        private bool buzzing;
        public bool Buzzing { 
            get
            {
                return buzzing;
            }
            set
            {
                if (buzzing != value)
                {
                    buzzing = value;
                    OnPropertyChanged();
                }
            }
        }
        public ICommand TurnOffBuzzerCommand { get; private set; }

        public StatusbarItemViewModel(BalluffStacklight balluffStacklight)
        {
            this.balluffStacklight = balluffStacklight;
            // The can-execute predicate always returns true, so the command is never disabled.
            TurnOffBuzzerCommand = new RelayCommand(() => TurnOffBuzzer(), () => true);
            balluffStacklight.BuzzingValueChanged += BalluffStacklight_BuzzingValueChanged;
        }

        private void BalluffStacklight_BuzzingValueChanged(object sender, EventArgs e)
        {
            Buzzing = balluffStacklight.Buzzing;
        }

        private void TurnOffBuzzer()
        {
            Utils45.OperatorLogSend(this, "TurnOffBuzzer");

            try
            {
                balluffStacklight.StopBuzzing();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the caller's name, so the Buzzing setter raises the event for
        /// "Buzzing".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
