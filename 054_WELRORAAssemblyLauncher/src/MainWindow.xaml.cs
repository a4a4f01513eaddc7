namespace WELRORA.AssemblyLauncher
{
    using WELRORA.AssemblyLauncher.Properties;
    using DialogServiceProvider;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.ComponentModel.Composition.Primitives;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.IO;
    using System.Text;
    using System.Windows.Markup;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;
    using System.Threading;
    using System.Threading.Tasks;
    using WELRORA.UtilsManaged45;
    using System.Windows.Interop;
    using System.Windows.Threading;

    public class MainWindow : System.Windows.Window, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector
    {
        readonly List<IDisposable> disposables;

        internal MainWindow MyControl;
        internal Menu Topmenu;
        private bool _contentLoaded;

        public int MaxScreenHeight {
            get {
                return _maxScreenHeight;
            }
            set {
                if (_maxScreenHeight != value) {
                    _maxScreenHeight = value;
                    this.OnPropertyChanged("MaxScreenHeight");
                }
            }
        }
        int _maxScreenHeight = 850;

        public string StatusInfo {
            get {
                return _statusInfo;
            }
            set {
                if (_statusInfo != value) {
                    _statusInfo = value;
                    this.OnPropertyChanged("StatusInfo");
                }
            }
        }
        string _statusInfo;

        [ImportMany]
        public List<ILaunchableAssembly> LaunchableAssemblies
        {
            get
            {
                return _launchableAssemblies;
            }
            private set
            {
                if (_launchableAssemblies != value)
                {
                    _launchableAssemblies = value;
                    this.OnPropertyChanged("LaunchableAssemblies");
                }
            }
        }
        List<ILaunchableAssembly> _launchableAssemblies;

        [ImportMany]
        public List<ILaunchableSimulator> LaunchableSimulators
        {
            get
            {
                return _launchableSimulators;
            }
            private set
            {
                if (_launchableSimulators != value)
                {
                    _launchableSimulators = value;
                    this.OnPropertyChanged("LaunchableSimulators");
                }
            }
        }
        List<ILaunchableSimulator> _launchableSimulators;

        [ImportMany]
        public List<IHasUIElementForStatusbar> ComponentsWithStatusBar
        {
            get
            {
                return _componentsWithStatusBar;
            }
            private set
            {
                if (_componentsWithStatusBar != value)
                {
                    _componentsWithStatusBar = value;
                    this.OnPropertyChanged("ComponentsWithStatusBar");
                }
            }
        }
        List<IHasUIElementForStatusbar> _componentsWithStatusBar;

        public List<string> SearchPaths
        {
            get
            {
                return _searchPaths;
            }
            private set
            {
                if (_searchPaths != value)
                {
                    _searchPaths = value;
                    this.OnPropertyChanged("SearchPaths");
                }
            }
        }
        List<string> _searchPaths;


        static MainWindow()
        {
            try {
                UpgradeUserSettings();
            }
            catch (Exception ex) {
                Utils.HandleException(ex, false);
            }
        }

        public MainWindow()
        {
            var cancellationToken = default(CancellationToken);
            this.InitializeComponent();

            var dialogServiceProvider = new DialogServiceProviderImpl(this);

            Closing += MainWindow_Closing;

            disposables = new List<IDisposable>();

            // Handle any Exceptions that get logged
            WELRORA.UtilsManaged.Utils.ApplicationExceptionOccurred += Utils_ApplicationExceptionOccurred;
            Utils.ProgressChanged += Utils_ProgressChanged;
            try {
                string[] arguments = Environment.GetCommandLineArgs();
                string processName = arguments[0];
                string[] parameters = new string[arguments.Length - 1];
                Array.Copy(arguments, 1, parameters, 0, parameters.Length);
                Trace.WriteLine(Path.GetFileNameWithoutExtension(processName) + "(" + Utils.ToString(", ", parameters) + ")");
                if (parameters.Length > 0) {
                    SearchPaths = new List<string>(parameters);
                }
                else {
                    Trace.WriteLine("No arguments");
                    return;
                }

                AggregateCatalog catalog = new AggregateCatalog();
                Utils.AddAssemblies(catalog.Catalogs, SearchPaths);

                CompositionContainer compositionContainer = InitializeMEF(catalog);

                if (this.LaunchableSimulators != null && this.LaunchableSimulators.Count == 0) {
                    this.LaunchableSimulators = null;
                }

                if (this.LaunchableAssemblies != null && this.LaunchableAssemblies.Count == 0) {
                    this.LaunchableAssemblies = null;
                }

                Trace.WriteLine($"MEF results ({this.GetType().Name})");
                Trace.WriteLine(MEFREsults2String());


                #region Handle constructor injection
                if (this.LaunchableAssemblies != null) {
                    bool hasComponentNeedsToConstructMethods = false;
                    bool hasComponentNeedsToConstructMeasurementForce = false;
                    foreach (var assembly in this.LaunchableAssemblies) {
                        if (assembly is IComponentNeedsToConstructMethods) {
                            hasComponentNeedsToConstructMethods = true;
                        }
                        if (assembly is IComponentNeedsToConstructMeasurementForce) {
                            hasComponentNeedsToConstructMeasurementForce = true;
                        }
                        if (assembly is INeedsDialogService temp) {
                            IDialogService s = dialogServiceProvider;
                            temp.SetDialogService(ref s);
                        }
                    }

                    bool isMEFUpdated = false;
                    var catalogs = catalog.Catalogs;
                    if (hasComponentNeedsToConstructMethods) {
                        var dirs = MEFSupport.GetDirectoriesWithMethods(Directory.GetCurrentDirectory());
                        Utils.AddDirectories(catalogs, dirs, new List<string>() { "WELRORA.*.dll", "WELRORA.*.exe" });
                        isMEFUpdated = true;
                    }
                    if (hasComponentNeedsToConstructMeasurementForce) {
                        var dirs = MEFSupport.GetDirectoriesWithMeasurementForce(Directory.GetCurrentDirectory());
                        Utils.AddDirectories(catalogs, dirs, new List<string>() { "WELRORA.*.dll", "WELRORA.*.exe" });
                        isMEFUpdated = true;
                    }

                    if (isMEFUpdated) {
                        compositionContainer = InitializeMEF(catalog);
                        foreach (var assembly in this.LaunchableAssemblies) {
                            if (assembly is INeedsDialogService temp) {
                                IDialogService s = dialogServiceProvider;
                                temp.SetDialogService(ref s);
                            }
                        }
                    }
                }
                #endregion

                #region Assemblies
                if (LaunchableAssemblies != null) {
                    Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask("Initialize devices", ".ctor");
                        foreach (var assembly in this.LaunchableAssemblies) {
                            try {
                                if (assembly is INeedsCompositionService is_) {
                                    is_.SetCompositionService(compositionContainer);
                                }

                                assembly.Initialize(cancellationToken);
                                if (assembly is IDisposable disposable) {
                                    disposables.Add(disposable);
                                }
                            }
                            catch (Exception ex) {
                                Utils.HandleException(ex, false);
                            }
                        }
                    });
                }
                #endregion

                #region Simulators
                if (this.LaunchableSimulators != null) {
                    Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask("Initialize simulators", ".ctor");
                        foreach (var assembly in this.LaunchableSimulators) {
                            try {
                                assembly.Initialize(cancellationToken);
                                if (assembly is IDisposable disposable) {
                                    disposables.Add(disposable);
                                }
                            }
                            catch (Exception ex) {
                                Utils.HandleException(ex, false);
                            }
                        }
                    });
                }
                #endregion

            }
            catch (Exception ex) {
                Utils.HandleException(ex, false);
            }
        }

        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Utils45.OperatorLogSend(this, "MainWindow_Closing");
            try {
                if (disposables != null) {
                    foreach (var assembly in disposables) {
                        try {
                            assembly.Dispose();
                        }
                        catch (Exception ex) {
                            Utils.HandleException(ex, false);
                        }
                    }
                }

                Settings.Default["PlacementWindow"] = WELRORA.UtilsManaged.Utils.SerializeWindowPlacement(this);
                Settings.Default.Save();
                Trace.Flush();
            }
            catch (Exception ex) {
                Utils.HandleException(ex, false);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            Utils.RestoreWindowPlacement(this, (byte[])Settings.Default["PlacementWindow"]);
            this.MaxScreenHeight = WpfScreen.GetMaxScreenHeight(this);
        }

        static void UpgradeUserSettings()
        {
            Settings settings = Settings.Default;
            if (settings.UpgradeSettings) {
                settings.Upgrade();
                settings.UpgradeSettings = false;
                settings.Save();
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        void HandleException(Exception ex)
        {
            if (!(ex is ApplicationException)) {
                StatusInfo = ex.Message;
            }
            Utils.HandleException(ex, false);
        }

        #region MEF
        CompositionContainer InitializeMEF(ComposablePartCatalog catalog)
        {
            CompositionContainer result = new CompositionContainer(catalog);
            AttributedModelServices.ComposeExportedValue(result, result);

            Stopwatch sw = new Stopwatch();
            sw.Start();
            try {
                AttributedModelServices.SatisfyImportsOnce(result, this);
            }
            catch (CompositionException ex) {
                Utils.HandleException(ex, false);
            }
            sw.Stop();
            Trace.WriteLine($"Duration SatisfyImportsOnce : {sw.ElapsedMilliseconds} [ms]");

            return result;
        }

        private string MEFREsults2String()
        {
            var sb = new StringBuilder();
            string format = "  {0,-30}: {1,2} ({2})";
            sb.AppendLine(string.Format(format, nameof(LaunchableAssemblies), this.LaunchableAssemblies != null ? this.LaunchableAssemblies.Count : 0, Utils.Types2a(this.LaunchableAssemblies)));
            sb.AppendLine(string.Format(format, nameof(LaunchableSimulators), this.LaunchableSimulators != null ? this.LaunchableSimulators.Count : 0, Utils.Types2a(this.LaunchableSimulators)));
            sb.AppendLine(string.Format(format, nameof(ComponentsWithStatusBar), this.ComponentsWithStatusBar != null ? this.ComponentsWithStatusBar.Count : 0, Utils.Types2a(this.ComponentsWithStatusBar)));
            return sb.ToString();
        }
        #endregion


        private void Utils_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            StatusInfo = e.UserState as string;
            Trace.WriteLine($"{nameof(StatusInfo)} = '{StatusInfo}'");
        }

        void Utils_ApplicationExceptionOccurred(object sender, WELRORA.UtilsManaged.ApplicationExceptionEventArgs e)
        {
            StatusInfo = e.ex.Message;
            Trace.WriteLine($"ErrorInfo = '{StatusInfo}'");
        }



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
            System.Uri resourceLocater = new System.Uri("/WELRORA.AssemblyLauncher;component/mainwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }


        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId) {
                case 1:
                    this.MyControl = (MainWindow)(target);
                    break;
                case 2:
                    this.Topmenu = ((Menu)(target));
                    break;
                case 3:
                    ((MenuItem)(target)).Click += this.MenuItem_HelpViewLogfile_Click;
                    break;
                case 4:
                    ((MenuItem)(target)).Click += this.MenuItem_HelpViewAllLogfiles_Click;
                    break;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }

        private void MenuItem_HelpViewLogfile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "MenuItem_HelpViewLogfile_Click");
            WELRORA.UtilsManaged.Utils.ViewLogfile();
        }

        private void MenuItem_HelpViewAllLogfiles_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "MenuItem_HelpViewAllLogfiles_Click");
            try {
                WELRORA.UtilsManaged.Utils.ViewAllLogfiles();
            }
            catch (Exception ex) {
                Utils.HandleException(ex, false);
            }
        }
    }
}
