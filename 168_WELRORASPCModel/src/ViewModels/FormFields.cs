/*
 * View model for one line of a form. It pairs the form field with its field definition and exposes
 * a string parser that is stored as bytes in the form field's BarcodeParser. The constructor
 * rebuilds those bytes into either an OCR parser or a barcode parser. CreateBarcodeParser,
 * CreateOCRParser and ClearStringParser replace the parser in memory, and SaveParser serialises
 * the current parser back into the form field.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using WELRORA.SharedClasses;
using BarcodeStringParser = WELRORA.CondorSigma.BarcodeStringParser;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    public class FormFields : SimpleINotifyPropertyChangedImplementation, IStringParserData
    {
        public ISPCFormFields FormField { get; private set; }

        public ISPCFields Field { get; private set; }

        public int LineNr => FormField.LineNr;

        public string LineInfo => Field.Name;

        private OCRStringParser _parser;

        public OCRStringParser Parser
        {
            get => _parser;
            set
            {
                _parser = value;
                OnPropertyChanged("Parser");
            }
        }

        /// <summary>
        /// FormFields viewmodel. Contains all the information regarding a line in a form.
        /// </summary>
        /// <param name="formfield"></param>
        /// <param name="field"></param>
        public FormFields(ISPCFormFields formfield, ISPCFields field)
        {
            this.FormField = formfield;
            this.Field = field;

            var rawdata = FormField.BarcodeParser;
            if (rawdata != null)
            {
                var checkOCRParser = Utils.ByteArrayToString(rawdata);
                if (!string.IsNullOrEmpty(checkOCRParser))
                {
                    // The stored bytes are first read as text. If that text contains
                    // OCRStringParser, the bytes are deserialised as that type; otherwise they are
                    // deserialised as a barcode parser. The parser type therefore depends on that
                    // marker text.
                    if (checkOCRParser.Contains("OCRStringParser"))
                        Parser = Utils.GetObjectFromByteArray(rawdata, typeof(OCRStringParser)) as OCRStringParser;
                    else
                        Parser = Utils.GetObjectFromByteArray(rawdata, typeof(BarcodeStringParser)) as BarcodeStringParser;

                    // Each restored or newly created parser receives the barcode container. If
                    // deserialisation yields null, this call is skipped.
                    Parser?.SetParseStringContainer(BarcodeServices.GetBarcodeContainer());
                }
            }
        }

        public void CreateBarcodeParser()
        {
            Parser = new BarcodeStringParser();
            Parser?.SetParseStringContainer(BarcodeServices.GetBarcodeContainer());
        }

        public void CreateOCRParser()
        {
            Parser = new OCRStringParser();
            Parser?.SetParseStringContainer(BarcodeServices.GetBarcodeContainer());
        }

        public void ClearStringParser()
        {
            Parser = null;
        }

        public void SaveParser()
        {
            // This only writes into the FormField object; nothing is saved through a data provider
            // here. The cast requires Parser to implement IXmlSerializable.
            FormField.BarcodeParser = Utils.ByteArrayFromObject((IXmlSerializable) Parser);
        }

    }
}
