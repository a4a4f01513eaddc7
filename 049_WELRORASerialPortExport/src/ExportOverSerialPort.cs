using System;
using System.IO.Ports;
using System.Xaml;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using WELRORA.SerialPortExport.Views;
using WELRORA.UtilsManaged;
using WELRORA.SerialPortExport.ViewModels;
using WELRORA.SigmaInterfaces;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Text;
using WELRORA.SPCTokenExportFormatter;
using WELRORA.SPCExportFormatter;

namespace WELRORA.SerialPortExport
{
    /// <summary>
    /// Sends each finished test result as one SPC line to a serial port. The port settings are
    /// saved in this instance's XML element. UseLegacyFormatter is kept in the user settings
    /// instead, so it is shared by every instance of this type.
    /// </summary>
    public sealed class ExportOverSerialPort : BaseSPCDataExport, ISPCDataExport, ISupportsGetOverView, IXmlSerializable
    {
        
        /// <summary>
        /// Stays null until it is set from the settings view or from ReadXml. Nothing here supplies
        /// a default port name.
        /// </summary>
        private string _comPort;
        private int _baudRate = 9600;
        /// <summary>
        /// Left at the enum's default value, Parity.None, which matches
        /// SerialPortDefaults.constDefaultParity.
        /// </summary>
        private Parity _parity;
        private StopBits _stopBit = StopBits.One;
        private int _dataBits = 8;
        private int _readTimeOut = 500;
        private int _writeTimeOut = 500;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportOverSerialPort"/> class.
        /// </summary>
        public ExportOverSerialPort()
        {
            // Uses the fixed type name as the description that the base class and
            // ISPCDataExport.ExportDescription return.
            ExportDescription = ExportTypeName;
            // Only the legacy path in GetMeasurementSummary uses this. The setter is private and
            // only the constructor assigns it, so it is never null here.
            SpcFormatter = new SimpleSPCFormatter();
        }

        /// <summary>
        /// Gets or sets the <see cref="ISPCFormatter"/> instance for formatting SPC data.
        /// </summary>
        /// <value>
        /// The formatter used for SPC data operations.
        /// </value>
        public ISPCFormatter SpcFormatter { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use the legacy formatter.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the legacy formatter should be used; otherwise, <c>false</c>.
        /// </value>
        public bool UseLegacyFormatter
        {
            get
            {
                // This reads the shared user setting rather than a field, so changing it on one
                // instance changes it for all of them.
                return Properties.Settings.Default.UseLegacyFormatter;
            }
            set
            {
                // It is saved and PropertyChanged is raised only on an actual change, so a rebound
                // view writing back the same value does not rewrite the settings file.
                if (Properties.Settings.Default.UseLegacyFormatter != value)
                {
                    Properties.Settings.Default.UseLegacyFormatter = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("UseLegacyFormatter");
                }
            }
        }

        /// <summary>
        /// Sets and gets the name of the <see cref="ComPort"/> the data will be exported on.
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.portname(v=vs.100).aspx/>
        /// </summary>
        /// <value>
        /// The com port.
        /// </value>
        public string ComPort
        {
            get { return _comPort; }
            set
            {
                // This raises PropertyChanged only when the value differs, so two-way bindings in
                // the settings view do not echo endlessly. The other setters follow the same rule.
                if (_comPort != value)
                {
                    _comPort = value;
                    OnPropertyChanged("ComPort");
                }
            }
        }

        /// <summary>
        /// Sets and gets the baud rate.
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.baudrate(v=vs.100).aspx/>
        /// </summary>
        /// <value>
        /// The baud rate.
        /// </value>
        public int BaudRate
        {
            get { return _baudRate; }
            set
            {
                if (_baudRate != value)
                {
                    _baudRate = value;
                    OnPropertyChanged("BaudRate");
                }
            }
        }

        /// <summary>
        /// Sets and gets the stop bits.
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.stopbits(v=vs.100).aspx/>
        /// </summary>
        /// <value>
        /// The stop bits.
        /// </value>
        public StopBits StopBit
        {
            get { return _stopBit; }
            set
            {
                if (_stopBit != value)
                {
                    _stopBit = value;
                    OnPropertyChanged("StopBit");
                }
            }
        }

        /// <summary>
        /// Sets and gets the parity.
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.parity(v=vs.100).aspx/>
        /// </summary>
        /// <value>
        /// The parity.
        /// </value>
        public Parity Parity
        {
            get { return _parity; }
            set
            {
                if (_parity != value)
                {
                    _parity = value;
                    OnPropertyChanged("Parity");
                }
            }
        }

        /// <summary>
        /// Sets and gets the number of serial data bits per port.
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.databits(v=vs.100).aspx/>
        /// </summary>
        /// <value>
        /// The data bits.
        /// </value>
        public int DataBits
        {
            get { return _dataBits; }
            set
            {
                if (_dataBits != value)
                {
                    _dataBits = value;
                    OnPropertyChanged("DataBits");
                }
            }
        }

        /// <summary>
        /// Sets and gets the number of milliseconds before a time-out occurs when a read operation does not finish.
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.readtimeout(v=vs.100).aspx/>
        /// </summary>
        /// <value>
        /// The read time out.
        /// </value>
        public int ReadTimeOut
        {
            get { return _readTimeOut; }
            set
            {
                if (_readTimeOut != value)
                {
                    _readTimeOut = value;
                    OnPropertyChanged("ReadTimeOut");
                }
            }
        }

        /// <summary>
        /// Sets and gets the number of milliseconds before a time-out occurs when a write operation does not finish.
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.io.ports.serialport.writetimeout(v=vs.100).aspx/>
        /// </summary>
        /// <value>
        /// The write time out.
        /// </value>
        public int WriteTimeOut
        {
            get { return _writeTimeOut; }
            set
            {
                if (_writeTimeOut != value)
                {
                    _writeTimeOut = value;
                    OnPropertyChanged("WriteTimeOut");
                }
            }
        }

        /// <summary>
        /// Gets the export type name.
        /// </summary>
        /// <value>
        /// The export type name.
        /// </value>
        public override string ExportTypeName
        {
            get { return "Export to serial port"; }
        }

        /// <summary>
        /// Gets a value indicating whether [offers clip board export].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [offers clip board export]; otherwise, <c>false</c>.
        /// </value>
        public bool ToClipBoard
        {
            get { return false; }
        }

        /// <summary>
        /// Lets this instance be configured in such a way, that it is always enabled e.g. should
        /// a collective SPC legit be generated when using a BarDatOffline strip run.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [always is on mode]; otherwise, <c>false</c>.
        /// </value>
        public bool AlwaysEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the name of the export to be presented within an instance of <seealso cref="StaticBoard"/>
        /// </summary>
        string ISPCDataExport.ExportDescription
        {
            // Explicit implementation that just forwards to the base class value.
            get { return base.ExportDescription; }
        }

        /// <summary>
        /// If true, then export determined by <seealso cref="ISPCDataExport.Export"/>
        /// will be performed after upon offline measurement.
        /// </summary>
        /// <returns></returns>
        bool ISPCDataExport.EnableExport
        {
            get { return base.EnableExport; }
        }        

        /// <summary>
        /// Returns an <see cref="ISPCDataExport" /> instance
        /// filled with dummy settings as defined within GetUserControlExportSettings().
        /// 
        /// This instance will be used to create a preview of export data.
        /// </summary>
        /// <param name="datadictionary">The datadictionary. Given this information while performing
        /// GetSampleExport is optional. When not specified, a predefined sample dictionary will be
        /// identified whenever an export string has to be created.
        /// </param>
        /// <returns></returns>
        public ISPCDataExport GetSampleExport(IDictionary<string, object> datadictionary)
        {
            // Returns a fresh instance with default port settings, not a copy of this instance's
            // settings.
            var sampleExportOverSerialPort = new ExportOverSerialPort();

            // The dictionary only feeds the static token preparation. A null dictionary leaves the
            // tokens as they are.
            if (datadictionary != null)
            {
                WELRORA.SPCTokenExportFormatter.SPCTokenFormatter.PrepareTokens(datadictionary);
            }

            return sampleExportOverSerialPort;
        }

        /// <summary>
        /// Gets a user interface for data export settings.
        /// The provided UIElement has to assign an instance of this class
        /// as it's DataContext. The provided data binding will be applied directly
        /// to this instance.
        /// 
        /// This member is about to define export specific settings e.g. the export specific folder name.
        /// </summary>
        /// <returns>
        /// A <seealso cref="UIElement" />
        /// </returns>
        public UIElement GetUserControlExportSettings()
        {
            // The view model wraps this very instance, so edits in the view change these
            // properties directly.
            var ctx = new ViewModelSerialPortExportParameters(this);
            return new ViewSerialPortExportParameters() { DataContext = ctx };
        }

        /// <summary>
        /// Gets a user interface for view export data.
        /// The provided UIElement has to assign an instance of this class
        /// as it's DataContext. By default, this instance gets filled with
        /// measurement data for previewing purposes. The provided data binding
        /// will be applied directly to this instance.
        /// 
        /// This member is about to define export specific settings e.g. the export specific folder name.
        /// </summary>
        /// <returns>
        /// A <seealso cref="UIElement" />
        /// </returns>
        public UIElement GetUserControlFormatSettings(IDictionary<string, object> dataSource)
        {
            // Formatter comes from the base class. Without one there is no format settings UI to
            // show.
            if (Formatter == null)
            {
                return null;
            }

            // The data is assigned before the UI is built so that the preview shows it.
            Formatter.Data = dataSource;
            return Formatter.GetUserControlSpcFormatterProperties(false);
        }

        /// <summary>
        /// Gets called once after start of a measurement session.
        /// After being called, the plugin components should be available, e.g. by the export
        /// <seealso cref="RunExport"/> will be called.
        /// </summary>
        public void Init()
        {
        }

        /// <summary>
        /// Formats the measurement data contained in dictionariesWithMeasurementData for export.
        /// </summary>
        /// <returns>The formatted string or null.</returns>
        private string GetMeasurementSummary(IList<Dictionary<string, object>> dictionariesWithMeasurementData)
        {
            // The legacy path expects at least one record and reads only index 0. Every other
            // record is ignored.
            if (UseLegacyFormatter)
            {
                var currentMeasurementRecord = dictionariesWithMeasurementData[0];

                // Result code
                int resultCode = 0;
                object value;
                if (currentMeasurementRecord.TryGetValue(("Meas_ResultcodeNr"), out value))
                {
                    // The boxed value must be exactly a byte. Unboxing it straight to int would
                    // throw InvalidCastException.
                    resultCode = (int)(byte)value;
                }
                // This value is number of measurement.
                int measurementSequence = 0;
                if (currentMeasurementRecord.TryGetValue("Meas_SeqNr", out value))
                {
                    // The boxed value must be exactly an int. A missing key leaves the sequence at
                    // 0.
                    measurementSequence = (int)value;
                }

                // Always use CorrelationForcePeakValue for calculations, when it is available. Even yield is selected as stamp variant.
                double forceValue = 0;
                if (currentMeasurementRecord.TryGetValue("Result_ForcePeakValue", out value))
                {
                    // A missing peak value leaves the force at 0, so 0 is sent.
                    forceValue = (double)value;
                }

                // The peak value is already the correlated result (the data provider fills it with
                // the result times this factor), so the factor is not applied a second time.
                double correlationFactor = 1;
                if (currentMeasurementRecord.TryGetValue("Result_CorrelationForcePeakValue", out value))
                {
                    correlationFactor = (double)value;
                }

                double sensorRange = 0;
                if (currentMeasurementRecord.TryGetValue("Meas_SensorRange", out value))
                {
                    sensorRange = (double)value;
                }

                bool isPullMethod = false;
                if (currentMeasurementRecord.TryGetValue("Meas_MethodType", out value))
                {
                    // Only the exact string "IMethodPull" counts as pull. Any other value, a null,
                    // or a missing key gives false.
                    isPullMethod = ((string)value) == "IMethodPull";
                }

                return SpcFormatter?.Format(measurementSequence, resultCode, forceValue, sensorRange, isPullMethod);
            }
            else if (this.Formatter != null)
            {
                // Unlike the legacy path, this path hands the formatter the whole list of records.
                this.Formatter.DataCollection = dictionariesWithMeasurementData;

                this.Formatter.PerformExport(out var ctxtFormattedSpc);
                return ctxtFormattedSpc;
            }

            // Neither path applies, so RunExport reports failure without opening the port.
            return null;
        }

        /// <summary>
        /// Gets called once after finishing a measurement session.
        /// </summary>
        /// <param name="datadictlist">Measurement data. Length is one. Use ["PauseRange"] to obtain list of measurement data.</param>
        /// <param name="samplepicturefilename">we don't need this value.</param>
        /// <param name="measurementPictureFilenameList">The measurement picture filename list. We don't need this value.</param>
        /// <returns>
        /// True on success, otherwise False
        /// </returns>
        public bool RunExport(IList<Dictionary<string, object>> datadictlist, string samplepicturefilename, IEnumerable<string> measurementPictureFilenameList)
        {
            var str = GetMeasurementSummary(datadictlist);

            // Nothing to send: the port is never opened and the export reports false.
            if (str is null)
            {
                return false;
            }

            // The port is built from the current property values on every export and disposed when
            // the block ends, so it is held only for one write. Changes made in the settings view
            // apply from the next export on.
            using (var port = new SerialPort() {
                PortName = ComPort,
                BaudRate = BaudRate,
                Parity = Parity,
                DataBits = DataBits,
                StopBits = StopBit,
                ReadTimeout = ReadTimeOut,
                WriteTimeout = WriteTimeOut })
            {
                // This is logged before Open, so the trace shows the message even when Open or
                // Write throws. Those exceptions are not caught here and reach the caller.
                LogSend(str);
                port.Open();
                // A line break is appended so that each result ends as its own line. The text is
                // encoded with the port's Encoding, which is left at its default.
                port.Write(str + Environment.NewLine);

                return true;
            }
        }

        /// <summary>
        /// Gets the user interface which is encapsulated within a button. It usually is possible
        /// to fill all interface elements with reasonable dummy data() for preview purposes. For
        /// the sake of simplicity, it's recommended to use instance of this class as Datacontext
        /// for the returned UI instance.
        /// </summary>
        /// <param name="e">The user rights evaluator give the user interface hints about whether
        /// a given user may perform or not.</param>
        /// <returns>
        /// The encapsulated overview of the export as button.
        /// </returns>
        public UIElement GetOverView(IUserRightsEvaluator e)
        {
            return new System.Windows.Controls.TextBlock() { Text = this.ExportTypeName };
        }

        /// <summary>
        /// Injects evaluator.
        /// </summary>
        /// <param name="evaluator">The evaluator.</param>
        public void InjectEvaluator(IEvaluator evaluator)
        {
            // Only the first evaluator is kept. The formatter's evaluator is static, so later
            // calls from any instance are ignored.
            if (WELRORA.SPCTokenExportFormatter.SPCTokenFormatter.Evaluator == null)
            {
                WELRORA.SPCTokenExportFormatter.SPCTokenFormatter.Evaluator = evaluator;                
            }
        }

        #region IXMLSerializable
        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the <see cref="T:System.Xml.Serialization.XmlSchemaProviderAttribute" /> to the class.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Xml.Schema.XmlSchema" /> that describes the XML representation of the object that is produced by the <see cref="M:System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter)" /> method and consumed by the <see cref="M:System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader)" /> method.
        /// </returns>
        XmlSchema IXmlSerializable.GetSchema()
        {
            return base.GetSchema();
        }

        #region Reading and writing to settings file

        /// <summary>
        /// Populates the parameters of this implementation of <see cref="ISPCDataExport"/>
        /// from a given xml formatted file.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns></returns>
        public override void ReadXml(XmlReader reader)
        {
            // Reads until the closing ExportOverSerialPort tag. Elements it does not know go to
            // the base class through ReadXMLElement. Text that is not a number or an enum name
            // makes Parse throw.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "ComPort":
                                ComPort = reader.ReadString();
                                break;
                            case "BaudRate":
                                BaudRate = int.Parse(reader.ReadString());
                                break;
                            case "Parity":
                                // Enum.Parse accepts the names that WriteXml produces with
                                // ToString, for example "None" or "One".
                                Parity = (Parity) Enum.Parse(typeof (Parity), reader.ReadString());
                                break;
                            case "StopBit":
                                StopBit = (StopBits) Enum.Parse(typeof (StopBits), reader.ReadString());
                                break;
                            case "DataBits":
                                DataBits = int.Parse(reader.ReadString());
                                break;
                            case "ReadTimeOut":
                                ReadTimeOut = int.Parse(reader.ReadString());
                                break;
                            case "WriteTimeOut":
                                WriteTimeOut = int.Parse(reader.ReadString());
                                break;
                            default:
                                ReadXMLElement(reader.Name, reader);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "ExportOverSerialPort")
                        {
                            // Consumes the closing tag so the caller's reader continues after this
                            // element.
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Writes data pertaining to this instance of <see cref="ISPCDataExport"/>
        /// into a given xml file.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WriteXml(XmlWriter writer)
        {
            // The class is sealed, so this name is always "ExportOverSerialPort". That is the end
            // tag ReadXml waits for.
            writer.WriteStartElement(GetType().Name);

            // The base class fields are written first inside the same element. On reading they
            // reach the default branch of the switch.
            base.WriteXml(writer);
            writer.WriteElementString("ComPort", ComPort);
            writer.WriteElementString("BaudRate", BaudRate.ToString());
            writer.WriteElementString("Parity", Parity.ToString());
            writer.WriteElementString("StopBit", StopBit.ToString());
            writer.WriteElementString("DataBits", DataBits.ToString());
            writer.WriteElementString("ReadTimeOut", ReadTimeOut.ToString());
            writer.WriteElementString("WriteTimeOut", WriteTimeOut.ToString());

            writer.WriteEndElement();
        }
        #endregion //Reading and writing to settings file
        #endregion //IXMLSerializable

        private void LogSend(string msg)
        {
            // The trace line has the form "<timestamp> > COM1.<message>", with ComPort and the
            // message joined by a dot.
            System.Diagnostics.Trace.WriteLine($"{Utils.Timestamp} > {ComPort}.{msg}");
        }

        /// <summary>
        /// Runs once per AppDomain before the type is first used, so the settings upgrade happens
        /// before any property reads Settings.Default.
        /// </summary>
        static ExportOverSerialPort()
        {
            UpgradeUserSettings();
        }

        /// <summary>
        /// Upgrades the user settings.
        /// </summary>
        static void UpgradeUserSettings()
        {
            var settings = Properties.Settings.Default;

            // UpgradeSettings defaults to True, so a fresh settings store copies the previous
            // version's user values once.
            if (settings.UpgradeSettings)
            {
                settings.Upgrade();
                // The flag is cleared after Upgrade() so that a value copied from the old store
                // cannot leave it set. Save persists both the copied values and the cleared flag.
                settings.UpgradeSettings = false;
                settings.Save();
            }

            System.Diagnostics.Trace.WriteLine($"App.config ({settings.GetType().FullName}):");
            System.Diagnostics.Trace.WriteLine(GetAppConfig());
        }

        /// <summary>
        /// Creates a string representing relevant content from the App.config file.
        /// </summary>
        /// <returns></returns>
        static string GetAppConfig()
        {
            var settings = Properties.Settings.Default;
            var builder = new StringBuilder();

            // UseLegacyFormatter is the only setting written to the trace.
            builder.AppendLine($"UseLegacyFormatter : '{settings.UseLegacyFormatter}'");

            return builder.ToString();
        }
    }
}
