/*
 * View model for a window that edits barcode and OCR parsers for a set of parser data entries and
 * supplies them with the text to parse. Each entry's parser gets this view model as its
 * parse-string container, so parsers read ParseString. That string is filled by an internal scan,
 * by Scanned from a barcode host, or by binding. A mode flag switches title and prompt between
 * automation and form wording and is mirrored into ParserModeSingleton. Commands create, clear and
 * save parsers and send the current string over SECS/GEM.
 */
using System.Windows.Input;
using WELRORA.Wpf.MVVM;
using System.Collections.Generic;
using System.Linq;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.Viewmodels
{
    /// <summary>
    /// Instance is the shared object that ViewModelBarcodeAndOCRParser writes its mode to; an
    /// object made with the public constructor has its own separate flag.
    /// </summary>
    public sealed class ParserModeSingleton : SimpleINotifyPropertyChangedImplementation
    {
        private static readonly ParserModeSingleton instance = new ParserModeSingleton();
        public static ParserModeSingleton Instance => instance;

        public ParserModeSingleton() { }

        private bool _automationParser = false;
        public bool AutomationParser 
        { 
            get
            {
                return _automationParser;
            }
            set
            {
                if(_automationParser != value)
                {
                    _automationParser = value;
                    OnPropertyChanged("AutomationParser");
                }
            }
        }

    }

    public class ViewModelBarcodeAndOCRParser : ViewModelBase, IContainsParseString, IBarcodeHost
    {
        private bool _automationParser = false;
        public bool AutomationParser
        {
            get
            {
                return _automationParser;
            }
            set
            {
                // Written before the change check, so the singleton is updated even when this view
                // model's flag already holds the value.
                ParserModeSingleton.Instance.AutomationParser = value;

                if (_automationParser != value)
                {
                    _automationParser = value;
                    OnPropertyChanged("AutomationParser");
                    // Title is derived from the flag, so its binding is refreshed as well.
                    OnPropertyChanged("Title");
                }
            }
        }

        public string Title
        {
            get
            {
                if(AutomationParser)
                {
                    return Resources.ViewModelBarcodeAndOCRParser_Title_Automation;
                }
                else
                {
                    return Resources.ViewModelBarcodeAndOCRParser_Title_Form;
                }
            }
        }

        public string ParseText
        {
            get
            {
                if (AutomationParser)
                {
                    return Resources.ViewModelBarcodeAndOCRParser_ParseText_Automation;
                }
                else
                {
                    return Resources.ViewModelBarcodeAndOCRParser_ParseText_Form;
                }
            }
        }

        private string _parseString;
        public string ParseString
        {
            get
            {
                return _parseString;
            }
            set
            {
                if (_parseString != value)
                {
                    _parseString = value;
                    OnPropertyChanged("ParseString");
                }
            }
        }

        private bool _onlineRemote = false;
        public bool OnlineRemote
        {
            get
            {
                return _onlineRemote;
            }
            set
            {
                if (this.OnlineRemote != value)
                {
                    this._onlineRemote = value;
                    OnPropertyChanged("OnlineRemote");
                }
            }
        }

        public IEnumerable<IStringParserData> AvailableParserData { get; set; }

        private IStringParserData _selectedParserData;
        public IStringParserData SelectedParserData
        {
            get
            {
                return _selectedParserData;
            }
            set
            {
                // Compares by LineNr and LineInfo rather than by reference. A different object
                // with the same LineNr and LineInfo is not stored and raises nothing. A change
                // from null to a value, or from a value to null, counts as a change.
                if (_selectedParserData?.LineNr != value?.LineNr || _selectedParserData?.LineInfo != value?.LineInfo)
                {
                    _selectedParserData = value;
                    OnPropertyChanged("SelectedParserData");
                }

            }
        }

        public bool InternalScannerAvailable
        {
            get
            {
                // Queried on every read, so the result follows the current provider settings;
                // missing settings give false.
                var providerSettings = BarcodeServices.GetBarcodeProviderSettings();
                return providerSettings?.BarcodeScannerAvailable ?? false;
            }
        }

        public ICommand InternalBarcodeScanCommand { get; private set; }
        public ICommand InternalBarcodeControlCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand AddBarcodeParserCommand { get; private set; }
        public ICommand AddOCRParserCommand { get; private set; }
        public ICommand DelBarcodeParserCommand { get; private set; }
        public ICommand BarcodeSendToSecsGemCommand { get; private set; }

        public ViewModelBarcodeAndOCRParser(IEnumerable<IStringParserData> availableBarcodeData, bool automationparser = false)
        {
            // Commands are built before the properties are set, so they already exist when the
            // flag and the selection raise notifications.
            this.InitCommands();
            this.AutomationParser = automationparser;
            this.AvailableParserData = availableBarcodeData;

            if (availableBarcodeData != null && availableBarcodeData.Count() > 0)
            {
                foreach (var item in availableBarcodeData)
                {
                    // Entries without a parser are skipped here and get their container when a
                    // parser is added through a command.
                    item.Parser?.SetParseStringContainer(this);
                }
                // The last entry starts out selected.
                SelectedParserData = availableBarcodeData.LastOrDefault();
            }

        }


        public override void InitCommands()
        {
            var methodname = "ViewModelBarcodeAndOCRParser";
            InternalBarcodeScanCommand = new AsyncRelayCommand(InternalBarcodeScan, methodname+ ".InternalBarcodeScan");
            InternalBarcodeControlCommand = new RelayCommand(InternalBarcodeControl, methodname + ".InternalBarcodeControl", true);
            SaveCommand = new RelayCommand(Save, methodname + ".Save", true);
            // DelegateCommand receives the delegate returned by the factory method, which runs
            // once here and not on every execution.
            AddOCRParserCommand = new DelegateCommand(AddOCRParser(), methodname + ".AddOCRParser", true);
            AddBarcodeParserCommand = new DelegateCommand(AddBarcodeParser(), methodname + ".AddBarcodeParser", true);
            DelBarcodeParserCommand = new DelegateCommand(DelBarcodeParser(), methodname + ".DelBarcodeParser", true);
            BarcodeSendToSecsGemCommand = new AsyncRelayCommand(BarcodeSendToSecsGem, methodname + ".BarcodeSendToSecsGem");
        }

        private void InternalBarcodeControl()
        {
            BarcodeServices.ShowInternalBarcodeControl();
        }

        private void BarcodeSendToSecsGem()
        {
            if (!string.IsNullOrEmpty(ParseString))
            {
                BarcodeServices.BarcodeSendToSecsGem(ParseString);
            }
        }

        private System.Action<object> AddBarcodeParser()
        {
            return new System.Action<object>(x =>
            {
                // A command parameter that is not an IStringParserData is ignored.
                if (x is IStringParserData stringParserData)
                {
                    stringParserData.CreateBarcodeParser();
                    // Links the new parser to this view model so it can read ParseString.
                    stringParserData.Parser.SetParseStringContainer(this);
                }
            });
        }
        private System.Action<object> AddOCRParser()
        {
            return new System.Action<object>(x =>
            {
                if (x is IStringParserData stringParserData)
                {
                    stringParserData.CreateOCRParser();
                    stringParserData.Parser.SetParseStringContainer(this);
                }
            });
        }
        private System.Action<object> DelBarcodeParser()
        {
            return new System.Action<object>(x =>
            {
                if (x is IStringParserData stringParserData)
                {
                    stringParserData.ClearStringParser();
                }
            });
        }

        private void Save()
        {
            // Saves each entry's parser; nothing happens when the list is null or empty.
            if (AvailableParserData != null && AvailableParserData.Count() > 0)
            {
                foreach (var item in AvailableParserData)
                {
                    item.SaveParser();
                }
            }
        }

        private void InternalBarcodeScan()
        {
            // Overwrites the current string with the scan result, raising ParseString only when
            // the text changed.
            ParseString = BarcodeServices.InternalBarcodeScan();
        }

        /// <summary>
        /// IBarcodeHost callback: a barcode delivered from outside replaces ParseString just like
        /// an internal scan.
        /// </summary>
        public void Scanned(string barcode)
        {
            ParseString = barcode;
        }
    }
}
