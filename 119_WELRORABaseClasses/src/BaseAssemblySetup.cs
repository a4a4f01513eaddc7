using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace WELRORA.BaseClasses
{
    /// <summary>
    /// Base of the set-up steps: a step sets its description and whether it runs automatically in
    /// its constructor, and sets IsDone in Initialize and Execute. Its row on the set-up screen is a
    /// UserControlBaseAssemblySetup bound to the step.
    /// </summary>
    public abstract class BaseAssemblySetup : IProductionTask, INotifyPropertyChanged
    {
        private string _description;
        public string Description
        {
            get { return _description; }
            protected set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _isDone;
        public bool IsDone
        {
            get { return _isDone; }
            protected set
            {
                if (_isDone != value)
                {
                    _isDone = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _executeAutomatically;
        public bool ExecuteAutomatically
        {
            get { return _executeAutomatically; }
            protected set
            {
                if (_executeAutomatically != value)
                {
                    _executeAutomatically = value;
                    OnPropertyChanged();
                }
            }
        }

        public abstract void Initialize();

        public abstract void Execute(Window parentWindow);

        public virtual UIElement GetUIElement(IBusyIndicator busyIndicator)
        {
            return new UserControlBaseAssemblySetup { DataContext = this, BusyIndicator = busyIndicator };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
