using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using WELRORA.UtilsManaged45;
using System.Threading.Tasks;
using WELRORA.UtilsManaged;

namespace WELRORA.SolleRex
{
    /// <summary>
    /// Interaction logic for UserControlBarcodeToAutomationNameService.xaml
    /// </summary>
    public partial class UserControlBarcodeToAutomationNameService : UserControl, INotifyPropertyChanged
    {
        public BarcodeToAutomationNameService BarcodeToAutomationNameService
        {
            get { return _barcodeToAutomationNameService; }
            set
            {
                if (_barcodeToAutomationNameService != value)
                {
                    _barcodeToAutomationNameService = value;
                    OnPropertyChanged();
                }
            }
        }

        private BarcodeToAutomationNameService _barcodeToAutomationNameService;

        public string ResponseHelloWorld
        {
            get { return _responseHelloWorld; }
            set
            {
                if (_responseHelloWorld != value)
                {
                    _responseHelloWorld = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _responseHelloWorld;

        public bool IsDebug
        {
            get
            {
                bool ret;
#if DEBUG
                ret = true;
#else
                ret = false;
#endif
                return ret;
            }
        }

        public string Barcode
        {
            get => _barcode;
            set
            {
                if (_barcode != value)
                {
                    _barcode = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _barcode;

        public string AutomationName
        {
            get => _automationName;
            set
            {
                if (_automationName != value)
                {
                    _automationName = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _automationName;

        private UserControlBarcodeToAutomationNameService()
        {
            InitializeComponent();
            DataContext = this;
        }

        public UserControlBarcodeToAutomationNameService(BarcodeToAutomationNameService barcodeToAutomationNameService)
            : this()
        {
            this.BarcodeToAutomationNameService = barcodeToAutomationNameService;
        }

        #region INotifyPropertyChanged Members

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void btnGetAutomationName_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                AutomationName = BarcodeToAutomationNameService.LookupNameBySampleIdAndTesterId(Barcode, "<will be disregarded anyway>");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void miCycleExampleBarcode_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
        }

        private async void btnTestHello_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();
                    var proxy = BarcodeToAutomationNameService.service;
                    ResponseHelloWorld = proxy.HelloWorld();
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnSetUrlToSolleRex_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                BarcodeToAutomationNameService.UrlBarcodeToAutomationNameService = "http://service-host.example:10000/PS/PSForVenderService.asmx";
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnSetUrlToLocal_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                BarcodeToAutomationNameService.UrlBarcodeToAutomationNameService = "http://localhost:8080/service";
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
