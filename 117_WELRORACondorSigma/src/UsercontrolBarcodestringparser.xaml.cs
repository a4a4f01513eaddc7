/*
 * Shows the result of parsing a barcode string with a BarcodeStringParser in the textParsed box.
 * The barcode comes from one of two sources, chosen by the constructor used: a form's
 * FORM_Barcode, or the AutomationBarcode of a MachineParameters; the other source field stays
 * null. The text is parsed once at construction and again whenever the parser or the source raises
 * PropertyChanged. Those subscriptions are made on Loaded and removed on Unloaded.
 */
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using WELRORA.UtilsManaged45;
namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UsercontrolBarcodestringparser.xaml
    /// </summary>
    public partial class UserControlBarcodeStringParser : UserControl
    {
        BarcodeStringParser barcodeParser;

        #region Constructor

        public UserControlBarcodeStringParser()
        {
            // Both overloaded constructors chain here, so the XAML elements, including textParsed,
            // exist before UpdateParseText writes to them.
            InitializeComponent();
        }

        
		/// <summary>
        /// This is the constructor for form barcode display.
        /// </summary>
        public UserControlBarcodeStringParser(BarcodeStringParser barcodeParser, WELRORA.SPCDatabase.FORM_Forms form): this()
        {
			this.barcodeParser = barcodeParser;
			this.form = form;
            // Makes the parser the binding source for the XAML, so bound elements reflect and edit
            // the parser's own properties.
            this.DataContext = barcodeParser;
            UpdateParseText(barcodeParser, form);
            // Subscribing only while loaded means the parser and the source hold no reference to
            // this control once it is unloaded, and a later reload subscribes again.
            this.Loaded += (s, e) =>
                {
                    barcodeParser.PropertyChanged += BarcodeOrForm_PropertyChanged;
                    form.PropertyChanged += BarcodeOrForm_PropertyChanged;
                };
            this.Unloaded += (s, e) =>
                {
                    barcodeParser.PropertyChanged -= BarcodeOrForm_PropertyChanged;
                    form.PropertyChanged -= BarcodeOrForm_PropertyChanged;
                };
        }
        /// <summary>
        /// Any property change on either object, whatever its name, re-parses the whole barcode.
        /// </summary>
        void BarcodeOrForm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateParseText(barcodeParser, form);
        }

        void UpdateParseText(BarcodeStringParser barcodeParser, WELRORA.SPCDatabase.FORM_Forms form)
        {
            // When the barcode is null, the text from the previous parse stays in place instead of
            // being cleared.
            if (barcodeParser != null && form != null && form.FORM_Barcode != null)
            {
                this.textParsed.Text = barcodeParser.Parse(form.FORM_Barcode);
            }
        }
        
        /// <summary>
        /// This is the constructor for the modification of machineParameter AutomationBarcode.
        /// </summary>
        public UserControlBarcodeStringParser(BarcodeStringParser barcodeParser, MachineParameters machineParameters): this()
        {
			this.barcodeParser = barcodeParser;
			this.machineParameters = machineParameters;
            this.DataContext = barcodeParser;
            UpdateParseText(barcodeParser, machineParameters);
            this.Loaded += (s, e) =>
                {
                    barcodeParser.PropertyChanged += BarcodeOrMachineParameters_PropertyChanged;
                    machineParameters.PropertyChanged += BarcodeOrMachineParameters_PropertyChanged;
                };
            this.Unloaded += (s, e) =>
                {
                    barcodeParser.PropertyChanged -= BarcodeOrMachineParameters_PropertyChanged;
                    machineParameters.PropertyChanged -= BarcodeOrMachineParameters_PropertyChanged;
                };
		}
        #endregion

        void BarcodeOrMachineParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateParseText(barcodeParser, machineParameters);
        }

        void UpdateParseText(BarcodeStringParser barcodeParser, MachineParameters machineParameters)
        {
            // As with the form overload, a null AutomationBarcode leaves the last parsed text
            // unchanged.
            if (barcodeParser != null && machineParameters != null && machineParameters.AutomationBarcode != null)
            {
                this.textParsed.Text = barcodeParser.Parse(machineParameters.AutomationBarcode);
            }
        }
		
        /// <summary>
        /// Set only by the form constructor; null when the machine-parameters constructor is used.
        /// </summary>
        private WELRORA.SPCDatabase.FORM_Forms form;
		
        /// <summary>
        /// Set only by the machine-parameters constructor; null when the form constructor is used.
        /// </summary>
        private MachineParameters machineParameters;
    }
}
