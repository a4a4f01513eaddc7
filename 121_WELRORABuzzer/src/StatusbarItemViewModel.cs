/*
 * Backs the buzzer's status bar item by copying ControlBuzzer.Buzzing into its own notifying
 * Buzzing property on each BuzzingValueChanged event. It also offers a command that calls
 * StopBuzzing and reports any exception through HandleException.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using MvvmFoundation.Wpf;

using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;
using System;

namespace WELRORA.Buzzer
{
    internal class StatusbarItemViewModel : INotifyPropertyChanged
    {
        #region Fields and Properties

        private readonly ControlBuzzer buzzer;

        private bool buzzing;

        /// <summary>
        /// Starts false and changes only on the buzzer's event, so a buzz already running when this
        /// is built shows only after the next change.
        /// </summary>
        public bool Buzzing
        {
            get { return this.buzzing; }

            set
            {
                if(this.buzzing != value)
                {
                    this.buzzing = value;

                    OnPropertyChanged();
                }
            }
        }

        public ICommand TurnOffBuzzerCommand { get; private set; }

        #endregion Fields and Properties

        #region Constructor

        /// <summary>
        /// Constructor of StatusbarItemViewModel.
        /// </summary>
        public StatusbarItemViewModel(ControlBuzzer buzzer)
        {
            this.buzzer = buzzer;

            // The command can always execute.
            TurnOffBuzzerCommand = new RelayCommand(TurnOffBuzzer_Command, () => true);

            // Through this subscription the buzzer holds a reference to the view model; nothing
            // here removes it.
            buzzer.BuzzingValueChanged += Buzzer_BuzzingValueChanged;
        }

        #endregion Constructor

        #region Buzzer Event Handlers

        private void Buzzer_BuzzingValueChanged(object sender, EventArgs e)
        {
            // May run on the timer's thread when StopBuzzingEvent clears Buzzing.
            Buzzing = buzzer.Buzzing;
        }

        #endregion Buzzer Event Handlers

        #region Commands

        private void TurnOffBuzzer_Command()
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // StopBuzzing only shortens the stacklight timer; the output goes off when that
                // timer elapses.
                buzzer.StopBuzzing();
            }
            catch(Exception ex)
            {
                ex.HandleException();
            }
        }

        #endregion Commands

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion INotifyPropertyChanged members
    }
}
