using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCExport
{
    public class SimpleSerialPortSPCExporter : ISPCExporter
    {
        public System.Windows.Controls.UserControl UserControl
        {
            get
            {
                // A new panel is built on each access. It is bound to this instance, so edits go
                // straight into Settings.Default.
                return new UserControlSerialPortSPCExporter() { DataContext = this };
            }
        }

        public string Comport
        {
            get
            {
                return Settings.Default.Comport;
            }
            set
            {
                if (Settings.Default.Comport != value)
                {
                    Settings.Default.Comport = value;
                }
            }
        }

        public int Baudrate
        {
            get
            {
                return Settings.Default.Baudrate;
            }
            set
            {
                if (Settings.Default.Baudrate != value)
                {
                    Settings.Default.Baudrate = value;
                }
            }
        }

        public void Export(string measurementSummary)
        {
            // The port is opened and closed on every export. If another process holds it, Open
            // throws to the caller.
            using (var port = new SerialPort()
            {
                PortName = this.Comport,
                BaudRate = this.Baudrate,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                ReadTimeout = 500,
                WriteTimeout = 500,
            })
            {
                // Logged before Open, so the attempt is traced even when opening fails.
                LogSend(measurementSummary);
                port.Open();
                // The newline ends each summary as a separate line for the receiver.
                port.Write(measurementSummary + System.Environment.NewLine);
            }
        }

        private void LogSend(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " > " + Comport + "." + msg);
        }

        static SimpleSerialPortSPCExporter()
        {
            // Runs once per AppDomain, before first use of the type, so settings are upgraded
            // before any port values are read.
            UpgradeUserSettings();
        }
        private static void UpgradeUserSettings()
        {
            // Upgrade a user's settings when a new application version is first run.  
            // An update in the assembly version will force the settings to be upgraded.

            // Upgrade the user's settings if this is first time the user has run this program version
            // Note: they may not want this behaviour, but only change if any problems with user settings arise.
            var config = Settings.Default;
            // UpgradeSettings defaults to True, so a new version's first run copies the previous
            // version's user values. The flag is then cleared and saved so this happens only once.
            if (config.UpgradeSettings)
            {
                config.Upgrade();
                config.UpgradeSettings = false;
                config.Save();
            }

            Trace.WriteLine("App.config (" + config.GetType().FullName + "):");
            Trace.WriteLine(GetAppConfig());
        }

        private static string GetAppConfig()
        {
            var config = Settings.Default;
            var str = new StringBuilder();
            str.AppendLine(string.Format("Comport : '{0}'", config.Comport));
            str.AppendLine(string.Format("Baudrate: {0}", config.Baudrate));
            return str.ToString();
        }
    }
}
