/*
 * View model for a dialog that edits a matrix entry's initial position and relative-move flag in
 * place. The constructor stores the original values: a separate Position object built from the
 * initial position, or null, plus the flag. Unless the OK command has set the accepted flag, the
 * close command writes these stored values back into the matrix. The refresh command runs
 * asynchronously and re-reads the matrix data for the indexed automation entry passed to the
 * constructor.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using AutomationModel.Entries;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using System.Windows.Media;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using System.Windows;


namespace AutomationModel.ViewModels
{
    public class ViewModelInitialPosition : ViewModelBaseWithCancelation
    {
        IndexedAutomationEntry _indexedentry;

        /// <summary>
        /// Set only by the OK command. It decides whether Closed keeps the edits or reverts them.
        /// </summary>
        bool _SetInitialPositionAccepted = false;
        private MatrixEntry _MatrixEntry;
        public MatrixEntry Matrix
        {
            get { return _MatrixEntry; }
            set
            {
                if (_MatrixEntry != value)
                {
                    _MatrixEntry = value;
                    OnPropertyChanged("Matrix");
                }
            }
        }



        /// <summary>
        /// Cancel Set Initial Position
        /// revert member variables to their previous values
        /// </summary>
		internal void CancelSetInitialPosition()
        {
            // The matrix gets back the object built in the constructor, or null if it had no
            // initial position then.
            Matrix.InitialPosition = _InitialPosition;
            Matrix.IsRelativeMove = _IsRelativeMove;
        }

        public string LengthUnit => UnitLengthPreset.Unit;

        public string AngleUnit => UnitAnglePreset.Unit;

        
        Position _InitialPosition;
        bool _IsRelativeMove;

        internal void Refresh()
        {
            Utils45.LogStartBackgroundTask(null, "Refresh");
            // Works on the indexed entry passed to the constructor. RefreshPositionCommand runs
            // this through an AsyncRelayCommand.
            Matrix.Refresh(_indexedentry);
        }

        public override void InitCommands()
        {
            var methodName = "ViewModelInitialPosition";
            // The commands are created before the fields are filled in. This works because they
            // only read those fields when they run.
            CloseCommand = new RelayCommand(Closed, methodName +  ".Closed");
            OkCommand = new DelegateCommand(InitialPositionAccepted(), methodName +  ".InitialPositionAccepted");
            RefreshPositionCommand = new AsyncRelayCommand(Refresh, methodName +  ".Refresh");
        }

        private Action<object> InitialPositionAccepted()
        {
            return x =>
                       {

                           // The flag is set before the window closes, so if the close command
                           // runs after OK, the edits are kept.
                           _SetInitialPositionAccepted = true;
                           var parentWindow = x as Window;
                           if (parentWindow != null)
                               parentWindow.Close();
                       };

        }

        private void Closed()
        {
            // Any close without OK, such as cancel or the window's close button, restores the
            // values stored in the constructor.
            if (!_SetInitialPositionAccepted)
            {
                CancelSetInitialPosition();
            }
        }

        public ICommand CloseCommand { get; private set; }
        public ICommand OkCommand { get; private set; }
        public ICommand RefreshPositionCommand { get; private set; }

        public ViewModelInitialPosition(MatrixEntry matrixEntry, IndexedAutomationEntry indexedentry)
        {
            InitCommands();

            _indexedentry = indexedentry;
            _MatrixEntry = matrixEntry;
            // A matrixEntry of null throws here. The stored position is a separate object, so
            // edits to the matrix's current Position object do not change what
            // CancelSetInitialPosition writes back.
            _InitialPosition = matrixEntry.InitialPosition != null ? new Position(matrixEntry.InitialPosition) : null;
            _IsRelativeMove = matrixEntry.IsRelativeMove;
        }
    }
}
