/*
 * Sends collected data through a shared equipment interface and decides, from the reply, whether
 * the export succeeded. The formatter builds the message, which must parse as XML before it is
 * sent. Success depends on whether the reply's message name matches the configured okay or error
 * name. Init must create the static interface before RunExport can send, and Dispose on any
 * instance clears it for all instances. The settings raise change notifications for the bound
 * settings view and are saved and loaded through WriteXml and ReadXml inside an element named
 * after the class. The export runs under the invariant culture, and the caller's culture is
 * restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCTokenExportFormatter;
using WELRORA.UtilsManaged;
using WELRORA.RenroMex.ViewModels;
using WELRORA.RenroMex.Views;
using Pelrebex.DALVITIX.TorneMex;

namespace WELRORA.RenroMex
{
    public sealed class RenroMex : BaseSPCDataExport, ISPCDataExport, ISupportsGetOverView, IDisposable, IXmlSerializable
    {

        /// <summary>
        /// Decides how RunExport treats a null response: when true it shows an error and returns
        /// false, and when false the send counts as a success.
        /// </summary>
        private bool _ackNeeded = false;
        public bool AckNeeded
        {
            get
            {
                return _ackNeeded;
            }
            set
            {
                if (_ackNeeded != value)
                {
                    _ackNeeded = value;
                    this.OnPropertyChanged("AckNeeded");
                }
            }
        }

        /// <summary>
        /// Optional prefix for the request ID; when it is null or empty, the request ID is only the
        /// timestamp.
        /// </summary>
        private string _messageID = null; 
        public string MessageID
        {
            get
            {
                return _messageID;
            }
            set
            {
                if (_messageID != value)
                {
                    _messageID = value;
                    this.OnPropertyChanged("MessageID");
                }
            }
        }
        /// <summary>
        /// Compared by exact string equality with response.MessageName; a match shows the reply
        /// text to the user and RunExport returns false.
        /// </summary>
        private string _errorMessageName = "Stop";
        public string ErrorMessageName
        {
            get
            {
                return _errorMessageName;
            }
            set
            {
                if (_errorMessageName !=  value)
                {
                    _errorMessageName = value;
                    this.OnPropertyChanged("ErrorMessageName");
                }
            }
        }
        /// <summary>
        /// When a response arrives, a match with this name is the only outcome that makes RunExport
        /// return true.
        /// </summary>
        private string _okayMessageName = "Start";
        public string OkayMessageName
        {
            get
            {
                return _okayMessageName;
            }
            set
            {
                if (_okayMessageName != value)
                {
                    _okayMessageName = value;
                    this.OnPropertyChanged("OkayMessageName");
                }
            }
        }

        /// <summary>
        /// Static, so every instance, including sample exports, shares one interface; Init creates
        /// it when missing and Dispose on any instance disposes and clears it for all.
        /// </summary>
        private static IFXHPSActiveEquipmentInterface IFXInterface;

        public override string ExportTypeName { get { return "IFX/HPS export"; } }

        public bool ToClipBoard => false;

        public bool AlwaysEnabled => true;

        string ISPCDataExport.ExportDescription => base.ExportDescription;

        bool ISPCDataExport.EnableExport => base.EnableExport;

        public RenroMex() : base()
        {
            this.ExportDescription = this.ExportTypeName;
            Formatter = new SPCTokenFormatter();
        }
        #region Methods


        /// <summary>
        /// Creates the interface only when none exists, so repeated calls from several instances
        /// reuse one object; if creation throws, the exception is handled and the field stays null,
        /// so RunExport returns false.
        /// </summary>
        public void Init()
        {
            try
            {
                if (IFXInterface == null)
                {
                    IFXInterface = new IFXHPSActiveEquipmentInterface();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// The evaluator is static on SPCTokenFormatter, so the first one injected is kept and
        /// later calls leave it unchanged.
        /// </summary>
        public void InjectEvaluator(IEvaluator evaluator)
        {
            if (SPCTokenFormatter.Evaluator == null)
                SPCTokenFormatter.Evaluator = evaluator;
        }

        /// <summary>
        /// Disposing any instance tears down the interface shared by all instances; a later Init
        /// creates a new one.
        /// </summary>
        public void Dispose()
        {
            if (IFXInterface != null)
            {
                IFXInterface.Dispose();
                IFXInterface = null;
            }
        }

        public UIElement GetUserControlExportSettings()
        {
            var vm = new ViewModelRenroMex(this);
            var view = new ViewRenroMex() { DataContext = vm };
            return view;
        }

        /// <summary>
        /// Returns null when there is no formatter; otherwise dataSource becomes the formatter's
        /// Data before the control is built.
        /// </summary>
        public UIElement GetUserControlFormatSettings(IDictionary<string, object> dataSource)
        {
            if (Formatter != null)
            {
                Formatter.Data = dataSource;
                return Formatter.GetUserControlSpcFormatterProperties(true);
            }
            return null;
        }

        /// <summary>
        /// The new instance gets its own formatter from the constructor, while the dictionary goes
        /// to the static PrepareTokens call rather than to that instance.
        /// </summary>
        public ISPCDataExport GetSampleExport(IDictionary<string, object> datadictionary)
        {
            var exportPlugin = new RenroMex();
            if (datadictionary != null)
                SPCTokenFormatter.PrepareTokens(datadictionary);
            return exportPlugin;
        }
        /// <summary>
        /// A disabled export returns true because there is nothing to send; a missing interface or
        /// formatter returns false. Otherwise the result is true only for an okay reply, or for a
        /// null reply when AckNeeded is false.
        /// </summary>
        public bool RunExport(IList<Dictionary<string, object>> datadictlist, String samplepicturefilename = null, IEnumerable<string> measurementPictureFilenameList = null)
        {
            if (EnableExport == false)
                return true;

            bool result = false;
            if (IFXInterface == null)
            {
                return false;
            }

            // Saved so that the finally block restores the caller's culture, including after the
            // early returns inside the try.
            CultureInfo currentculture = Thread.CurrentThread.CurrentCulture;

            try
            {
                //set this to properly format into XML documents
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

                if (EnableExport)
                {
                    if (Formatter == null)
                        return false;
                    Formatter.DataCollection = datadictlist;
                    string exportData;
                    Formatter.PerformExport(out exportData);
                    // The parse only checks the text: the document is discarded and the original
                    // string is sent. Malformed output stops the export with a message and a false
                    // result.
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(string.Format("{0}", exportData));
                    }
                    catch(XmlException exc)
                    {
                        Utils.HandleException(exc, false);
                        Utils.MessageBoxImpl.MessageBoxShow("XML Error in send data, please check the export configuration!", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                        return false;
                    }
                    IFXHPSRequest request = new IFXHPSRequest();
                    // The format yields 16 digits (year, month, day, hour, minute, second,
                    // hundredths); with MessageID "A" the ID is "A" followed by those digits. Two
                    // sends within the same hundredth of a second get the same ID.
                    if (string.IsNullOrEmpty(MessageID))
                    {
                        request.RequestID = string.Format("{0:yyyyMMddHHmmssff}", DateTime.Now);
                    }
                    else
                    {
                        request.RequestID = MessageID + string.Format("{0:yyyyMMddHHmmssff}", DateTime.Now);

                    }
                    request.Message = exportData;
                    var response = IFXInterface.Invoke(request);
                    if (response == null)
                    {
                        if (AckNeeded)
                        {
                            Utils.MessageBoxImpl.MessageBoxShow(string.Format("No response from IFXHPS interface."), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                        }
                        else
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("IFXHPS Response: Expected okay message name: {0}, expected error message name: {1}, received message name: {2}", OkayMessageName, ErrorMessageName, response.MessageName));
                        // The okay name is checked first, so if both names were set to the same
                        // value, a match would count as success.
                        if (response.MessageName == this.OkayMessageName)
                        {
                            result = true;
                            Utils.ReportProgress(string.Format("Message {0} received by IFXHPS interface.", request.RequestID));
                        }
                        else if (response.MessageName == this.ErrorMessageName)
                        {
                            Utils.MessageBoxImpl.MessageBoxShow(string.Format("Error during export of message {0}.\r\nMessage:\r\n \r\n{1}", request.RequestID, Utils.RemoveXMLTagsFromString(response.Message)), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                        }
                        else
                        {
                            // A reply that matches neither name leaves result false and shows the
                            // response's ErrorMessage.
                            Utils.MessageBoxImpl.MessageBoxShow(string.Format("Unexpected response from IFXHPS interface, error message: {0}", response.ErrorMessage), false);
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                // An XmlException that escapes the inner parse check is reported here as a
                // response-structure problem; result stays false.
                Utils.HandleException(ex, false);
                Utils.MessageBoxImpl.MessageBoxShow("XML Error in response data, please check the XML structure of the response message!", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
            catch (Exception ex)
            {
                // Any other exception is passed to the handler without a dedicated message box,
                // and the method returns false.
                Utils.HandleException(ex, false);

            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = currentculture;
            }

            return result;

        }

        public UIElement GetOverView(IUserRightsEvaluator a)
        {
            // The overview shows only the export type name.
            return new TextBlock() { Text = this.ExportTypeName };
        }

        //metoda, se souborem metod pro nahrani exportu
        public override void ReadXml(XmlReader reader)
        {
            // Reads until the end element named after this class. Elements it does not recognise
            // go to the base class. If that end element never appears, it reads to the end of the
            // input.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "AckNeeded":
                                // bool.Parse accepts "True" or "False" in any letter case, which
                                // matches what WriteXml writes; any other text throws out of
                                // ReadXml.
                                this.AckNeeded = bool.Parse(reader.ReadString());
                                break;
                            case "MessageID":
                                this.MessageID = reader.ReadString();
                                break;
                            case "ErrorMessageName":
                                this.ErrorMessageName = reader.ReadString();
                                break;
                            case "OkayMessageName":
                                this.OkayMessageName = reader.ReadString();
                                break;
                            default:
                                base.ReadXMLElement(reader.Name, reader);
                                break;
                        }
                        break;

                    case XmlNodeType.EndElement:
                        // Only the closing tag that carries the class name ends the loop; all
                        // other end elements are skipped.
                        if (reader.Name == typeof(RenroMex).Name)
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        //metoda pro ulozeni exportu
        public override void  WriteXml(XmlWriter writer)
        {
               // GetType().Name on this sealed class produces the same element name that ReadXml
               // stops on.
               writer.WriteStartElement(this.GetType().Name);

               

                // Base settings are written before this class's own elements; ReadXml accepts them
                // in any order because it switches on the element name.
                base.WriteXml(writer);

                writer.WriteElementString("AckNeeded", this.AckNeeded.ToString(CultureInfo.InvariantCulture));
                // A null MessageID is written as an empty element, so it reads back as an empty
                // string, which RunExport treats the same as null.
                writer.WriteElementString("MessageID", this.MessageID);
                writer.WriteElementString("ErrorMessageName", this.ErrorMessageName);
                writer.WriteElementString("OkayMessageName", this.OkayMessageName);

                writer.WriteEndElement();
        }



        #endregion

        /// <summary>
        /// Explicit implementation that forwards to the base schema.
        /// </summary>
        XmlSchema IXmlSerializable.GetSchema()
        {
            return base.GetSchema();
        }
    }

}
