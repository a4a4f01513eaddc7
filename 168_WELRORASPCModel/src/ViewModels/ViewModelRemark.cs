using System.Windows;
using System.Windows.Input;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Remark dialog for a sample or measurement. The edited text is only taken over by the
    /// caller when Confirmed is true; Cancel leaves Confirmed false.
    /// </summary>
    public class ViewModelRemark : SimpleINotifyPropertyChangedImplementation
    {
        private readonly ITester _tester;
        private Window _view;
        private string _remark;

        public string Title { get; }
        public string AdditionalInfo { get; }
        public bool Confirmed { get; private set; }

        public string Remark
        {
            get { return _remark; }
            set
            {
                if (_remark != value)
                {
                    _remark = value;
                    OnPropertyChanged(nameof(Remark));
                }
            }
        }

        public ICommand OkCommand { get; }
        public ICommand CancelCommand { get; }

        public ViewModelRemark(string remark, string title, string additionalInfo, ITester tester)
        {
            _remark = remark;
            Title = title;
            AdditionalInfo = additionalInfo;
            _tester = tester;
            OkCommand = new RelayCommand(Ok, $"{nameof(ViewModelRemark)}.{nameof(Ok)}");
            CancelCommand = new RelayCommand(Cancel, $"{nameof(ViewModelRemark)}.{nameof(Cancel)}");
        }

        /// <summary>
        /// The window that shows this view model; OK and Cancel close it.
        /// </summary>
        public void SetView(Window view)
        {
            _view = view;
            if (_view != null)
            {
                _view.Title = Title;
            }
        }

        private void Ok()
        {
            Confirmed = true;
            _view?.Close();
        }

        private void Cancel()
        {
            Confirmed = false;
            _view?.Close();
        }
    }
}
