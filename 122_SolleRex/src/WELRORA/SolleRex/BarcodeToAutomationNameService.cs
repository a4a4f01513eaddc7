/*
 * Turns a scanned barcode into an automation name by asking a SOAP service.
 * LookupNameBySampleIdAndTesterId trims the code, xmlFromBarcode wraps it in a SolleRexTN/MSGINFO
 * request, and the proxy in the service field sends it through DSI_Vender_Service.
 * GetPartsForAutomationNameFromXml then checks RESULTCODE and returns three fields, which are
 * joined with underscores. Network failures become RemoteNameCouldNotBeResolved errors and a
 * non-OK result becomes ResultCodeIsNotOk. The manual-control user control works on the same
 * proxy, and Dispose releases it.
 */
using System;
using System.Text;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using System.IO;
using System.Net;

namespace WELRORA.SolleRex
{
    /// <summary>
    /// Sealed, so the Name property always yields the plain class name, which matches deviceName.
    /// </summary>
    public sealed class BarcodeToAutomationNameService : SimpleINotifyPropertyChangedImplementation, ILookupRecipeNameService
    {
        /// <summary>
        /// Starts with the proxy's built-in default URL. It is internal so the user control can
        /// call HelloWorld on this same instance, and every lookup shares it until Dispose clears
        /// it.
        /// </summary>
        internal PSForVenderService service = new PSForVenderService();

        public UIElement UserControl
        {
            get
            {
                // Each read builds a fresh control bound to this instance, so callers should keep
                // the one they place rather than read the property again.
                return new UserControlBarcodeToAutomationNameService(this);
            }
        }

        private const string deviceName = "BarcodeToAutomationNameService";

        /// <summary>
        /// Name of this device
        /// </summary>
        public string Name
        {
            get
            {
                return this.GetType().Name;
            }
        }

        public string UrlBarcodeToAutomationNameService
        {
            get
            {
                return service.Url;
            }
            set
            {
                // Assigning the current URL again does nothing: there is no change notification
                // and no trace line.
                if (service.Url != value)
                {
                    service.Url = value;
                    OnPropertyChanged("UrlBarcodeToAutomationNameService");
                    Trace.WriteLine("UrlBarcodeToAutomationNameService = " + UrlBarcodeToAutomationNameService);
                }
            }
        }

        public string FormNameForLotIdWaferId
        {
            get
            {
                return "SolleRex";
            }
        }

        static BarcodeToAutomationNameService()
        {
            // Runs once per process, before the first instance or static member is used, so the
            // settings upgrade and configuration trace happen even if no lookup is ever made.
            UpgradeUserSettings();
        }

        private string LookupName(string searchString)
        {
            // Only space characters are stripped, so tabs or line breaks stay in the ASSYLOT
            // value. A null argument fails here with NullReferenceException, outside the try, so
            // it is not wrapped.
            string trimmedSearchString = searchString.Trim(' ');
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}('{nameof(searchString)}' = '{searchString}' = '{trimmedSearchString}')");

            try
            {
                string xmlString = xmlFromBarcode(trimmedSearchString);

                string customerCode;
                string pinPackage;
                string leadFrame;

                // Sends the request synchronously on the caller's thread. Parsing throws before
                // any out value is used if RESULTCODE is not OK.
                GetPartsForAutomationNameFromXml(service.DSI_Vender_Service(xmlString),
                    out customerCode,
                    out pinPackage,
                    out leadFrame);

                // Example: CUSTOMER_CODE 'AB', PIN_PACKAGE '64' and LEAD_FRAME 'X1' give
                // 'AB_64_X1'. Empty fields keep their underscores, so three empty parts give '__'.
                return customerCode + "_" + pinPackage + "_" + leadFrame;
            }
            catch (WebException webException)
            {
                // Only WebException is translated. XML parse errors, missing reply nodes and the
                // ResultCodeIsNotOk exception pass through unchanged.
                throw new BarcodeToAutomationNameServiceException("Error retrieving recipe name",
                    ApplicationErrors.RemoteNameCouldNotBeResolved,
                    webException)
                {
                    ShowInMessageBox = true,
                    Accumulate = true,
                };
            }
        }

        /// <summary>
        /// Automation name requests have to provide a string for testerId. We can just pass on a static string, as it will be disregarded anyway 
        /// when the actually accessed test station provides its own.
        /// </summary>
        public string LookupNameBySampleIdAndTesterId(string sampleId, string testerId)
        {
            // testerId is dropped here; only sampleId becomes the request's ASSYLOT value.
            return LookupName(sampleId);
        }


        private static string xmlFromBarcode(string barcode)
        {
            var sb = new StringBuilder();
            // The writer must be disposed before the builder is read, because closing it flushes
            // the final end tags into sb.
            using (var writer = XmlWriter.Create(sb, Utils.MyXmlWriterSettings))
            {
                xmlFromBarcode(writer, barcode);
            }
            return sb.ToString();
        }

        private static void xmlFromBarcode(XmlWriter writer, string barcode)
        {
            // The reply is parsed using this same SolleRexTN/MSGINFO layout. RESULTCODE and the
            // three name parts are sent empty here and read back from the reply.
            writer.WriteStartElement("SolleRexTN");
            writer.WriteStartElement("MSGINFO");
            writer.WriteElementString("ACTION", "REQ-GET-ASSYLOT-DATA");
            writer.WriteElementString("FACILITY", "APG");
            writer.WriteElementString("STATION_TYPE", "PS-BGA");
            writer.WriteElementString("FORM_SPEC_NO", "");
            writer.WriteElementString("FORM_TABLE_NO", "");
            writer.WriteElementString("FORM_VISION", "");
            writer.WriteElementString("FORM_EFFECTIVE_DATE", "");
            writer.WriteElementString("ENTITY", "ENTITY");
            // The trimmed barcode is the only value in the request that comes from the caller, and
            // WriteElementString escapes any XML special characters in it.
            writer.WriteElementString("ASSYLOT", barcode);
            writer.WriteElementString("CUSTOMER", "");
            writer.WriteElementString("CUSTOMER_CODE", "");
            writer.WriteElementString("PIN_PACKAGE", "");
            writer.WriteElementString("OPERATOR_NO", "ExtraA");
            writer.WriteElementString("INSPECTION_CODE", "CB");
            writer.WriteElementString("TRAY", "");
            writer.WriteElementString("LEAD_FRAME", "");
            writer.WriteElementString("LEAD_FRAME_VENDOR", "");
            writer.WriteElementString("FS_FP_MM", "");
            writer.WriteElementString("BODY_SIZE", "");
            writer.WriteElementString("SAMPLE_QTY", "");
            writer.WriteElementString("JOB_NAME", "");
            writer.WriteElementString("INSERT_SORT", "");
            writer.WriteElementString("FIELD_SORT", "");
            writer.WriteElementString("CHINESE_FIELD", "");
            writer.WriteElementString("ENGLISH_FIELD", "");
            writer.WriteElementString("ENABLE_FLAG", "");
            writer.WriteElementString("SPC_LO", "");
            writer.WriteElementString("SPC_HIGH", "");
            writer.WriteElementString("RANGE_FLAG", "");
            writer.WriteElementString("AXIS", "");
            writer.WriteElementString("FORMULA", "");
            writer.WriteElementString("UNIT", "");
            writer.WriteElementString("ANGLE_FLAG", "");
            writer.WriteElementString("RAW_DATE", "");
            writer.WriteElementString("RESULTCODE", "");
            writer.WriteElementString("RESULTMESSAGE", "");
            writer.WriteElementString("RESERVE01", "");
            writer.WriteElementString("RESERVE02", "");
            writer.WriteElementString("RESERVE03", "");
            writer.WriteElementString("RESERVE04", "");
            writer.WriteElementString("RESERVE05", "");
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private static void GetPartsForAutomationNameFromXml(
            string xmlString,
            out string customerCode,
            out string pinPackage,
            out string leadFrame)
        {
            using (TextReader sr = new StringReader(xmlString))
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, loading fetches no external DTDs or entities that the reply
                // might reference.
                xmlDocument.XmlResolver = null;
                // A reply that is not well-formed XML throws XmlException here, and LookupName
                // does not wrap it.
                xmlDocument.Load(sr);
                // SelectSingleNode returns null when the path is absent, so a reply without
                // RESULTCODE fails with NullReferenceException on InnerText.
                string resultCode = xmlDocument.SelectSingleNode("SolleRexTN/MSGINFO/RESULTCODE").InnerText;
                // The comparison ignores case, so 'ok' or 'Ok' pass. Anything else, including an
                // empty RESULTCODE, is rejected before any name part is read.
                if (resultCode.ToUpper() != "OK")
                {
                    throw new BarcodeToAutomationNameServiceException("RESULTCODE = " + resultCode,
                        ApplicationErrors.ResultCodeIsNotOk)
                    {
                        ShowInMessageBox = true,
                        Accumulate = true,
                    };
                }

                // The paths are relative to the document, so the reply's root element must be
                // SolleRexTN.
                customerCode = xmlDocument.SelectSingleNode("SolleRexTN/MSGINFO/CUSTOMER_CODE").InnerText;
                // As with CUSTOMER_CODE, a missing element throws, while a present but empty one
                // yields an empty part.
                pinPackage = xmlDocument.SelectSingleNode("SolleRexTN/MSGINFO/PIN_PACKAGE").InnerText;
                leadFrame = xmlDocument.SelectSingleNode("SolleRexTN/MSGINFO/LEAD_FRAME").InnerText;

                // Logged only after all three parts were read, so a failed parse leaves no trace
                // line here.
                Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}(out {nameof(customerCode)}: '{customerCode}', out {nameof(pinPackage)}: '{pinPackage}', out {nameof(leadFrame)}: '{leadFrame}')");
            }
        }

        #region ILaunchableAssembly Members

        public void Initialize(System.Threading.CancellationToken cancellationToken)
        {
        }

        #endregion

        #region ISupportsReportGetOverView Members

        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            StackPanel sp = new StackPanel()
            {
                Orientation = Orientation.Horizontal
            };
            sp.Children.Add(new TextBlock() { Text = "SolleRex barcode to automation name service" });

            TreeViewItem tvi = new TreeViewItem()
            {
                Header = sp,
                Tag = this
            };

            ContextMenu cm = new ContextMenu();

            // The evaluator travels in the menu item's Tag, and the click handler reads it back to
            // find the parent window.
            MenuItem menuItemControlManually = new MenuItem()
            {
                Header = "Control manually",
                Tag = userRightsEvaluator
            };
            menuItemControlManually.Click += new RoutedEventHandler(menuItemControlManually_Click);

            cm.Items.Add(menuItemControlManually);

            tvi.ContextMenu = cm;

            return tvi;
        }

        public void ReportConfiguration(XmlWriter writer)
        {
            // Only the element name and the runtime type are reported; the service URL is not
            // written.
            writer.WriteStartElement("SolleRexBarcodeToRecipeNameService");
            writer.WriteAttributeString("type", this.GetType().FullName);
            writer.WriteEndElement();
        }

        public void SanityCheck()
        {
        }

        #endregion

        #region liveboard support

        private void menuItemControlManually_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // If the sender is not a MenuItem, or its Tag is not an IUserRightsEvaluator, this
                // throws NullReferenceException, which the catch below passes to
                // Utils.HandleException.
                Window window = ((sender as MenuItem).Tag as IUserRightsEvaluator).ParentWindow;

                // The window's control is bound to this instance, so URL changes and lookups made
                // there act on the shared proxy.
                Utils.GetSimpleWindowClose(
                        "Manually control " + deviceName,
                        new UserControlBarcodeToAutomationNameService(this),
                        window,
                        true)
                    .Show();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        #endregion

        #region getting application configuration

        private static void UpgradeUserSettings()
        {
            var settings = Properties.Settings.Default;

            // UpgradeSettings defaults to true, so the first start runs Upgrade. Clearing and
            // saving the flag makes later starts skip it.
            if (settings.UpgradeSettings)
            {
                settings.Upgrade();
                settings.UpgradeSettings = false;
                settings.Save();
            }

            Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");

            Trace.WriteLine(GetAppConfig());
        }

        private static string GetAppConfig()
        {
            var settings = Properties.Settings.Default;
            var sb = new StringBuilder();

            return sb.ToString();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // A second Dispose does nothing. After disposal a lookup fails with
            // NullReferenceException inside the try, and that exception is not translated.
            service?.Dispose();
            service = null;
        }

        #endregion
    }
}
