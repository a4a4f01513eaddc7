namespace WELRORA.AssemblyLauncher
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using WELRORA.UtilsManaged;


    public class UserControlMemoryMonitor : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector
    {
        Timer memoryMonitorTimer;

        internal UserControlMemoryMonitor MyControl;
        private bool _contentLoaded;

        public double PrivateBytesInMByte {
            get {
                return _privateBytesInMByte;
            }
            set {
                if (_privateBytesInMByte != value) {
                    _privateBytesInMByte = value;
                    OnPropertyChanged("PrivateBytesInMByte");
                }
            }
        }
        private double _privateBytesInMByte;

        public double PrivateBytesPeakInMByte {
            get { return _privateBytesPeakInMByte; }
            set {
                if (_privateBytesPeakInMByte != value) {
                    _privateBytesPeakInMByte = value;
                    OnPropertyChanged("PrivateBytesPeakInMByte");
                }
            }
        }
        private double _privateBytesPeakInMByte;

        public double PrivateBytesLowerlimitCriticalInMByte { get; private set; } = 2500.0;
        public double PrivateBytesLowerlimitWarningInMByte { get; private set; } = 1700.0;
        public double PrivateBytesLowerlimitIncreasingInMByte { get; private set; } = 1300.0;


        public UserControlMemoryMonitor()
        {
            this.InitializeComponent();

            // memory monitor 
            if (memoryMonitorTimer == null) {
                memoryMonitorTimer = new Timer((o) =>
                   {
                       try {
                           UpdateMemoryUsageProperties();
                       }
                       catch (Exception ex) {
                           Utils.HandleException(ex, false);
                       }
                   }
                );
            }
            memoryMonitorTimer.Change(TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds(0.1));
        }

        void UpdateMemoryUsageProperties()
        {
            Utils.UpdateMemoryUsageProperties(out _, out _, out _, out double privateBytesInMByte, out double privateBytesPeakInMByte);
            PrivateBytesInMByte = privateBytesInMByte;
            PrivateBytesPeakInMByte = privateBytesPeakInMByte;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/WELRORA.AssemblyLauncher;component/usercontrolmemorymonitor.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1) {
                this.MyControl = ((UserControlMemoryMonitor)(target));
            }
            else {
                this._contentLoaded = true;
            }
        }

    }
}
