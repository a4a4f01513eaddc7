namespace WELRORA.AssemblyLauncher
{
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Windows.Threading;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Markup;
    using WELRORA.UtilsManaged;

    public class App : System.Windows.Application
    {
        private bool _contentLoaded;

        App()
        {
            Exit += (s, e) =>
            {
                Trace.WriteLine(Utils.Timestamp + " " + "Application Exit");
                Trace.Flush();
            };
            DispatcherUnhandledException += (s, e) =>
            {
                var ex = e.Exception;
                Utils.HandleException(ex, false);
                MessageBox.Show(ex.ToString());
                e.Handled = true;
            };
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                var ex = e.ExceptionObject as Exception;
                Utils.HandleException(ex, false);
                MessageBox.Show(ex.ToString());
            };

            WELRORA.UtilsManaged.Utils.SetupLoggingWithCleaning();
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
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
            System.Uri resourceLocater = new System.Uri("/WELRORA.AssemblyLauncher;component/app.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [STAThread()]
        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
