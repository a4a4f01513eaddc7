/*
 * Holds the barcode string parser that reads an automation name, and keeps it in the provider
 * settings as an XML string. The constructor rebuilds the parser from the stored XML when there is
 * any. SaveParser writes the parser back under a BarcodeStringParser root, and ClearStringParser
 * drops both the parser and the stored text. Create and clear raise PropertyChanged for Parser;
 * setting the property directly does not.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
	public class AutomationBarcodeParserData : SimpleINotifyPropertyChangedImplementation, IStringParserData
	{

		private readonly ISPCDataProviderSettings _settings;
		public int LineNr { get; } = 1;

		public string LineInfo { get; } = "Automation name";

		public AutomationBarcodeParserData(ISPCDataProviderSettings settings)
		{
			// With null settings, no settings are kept and Parser stays null.
			if (settings == null)
				return;
			_settings = settings;

			if (!String.IsNullOrEmpty(_settings.AutomationBarcodeParser))
			{
				CreateBarcodeParser();
			}
		}

		public OCRStringParser Parser { get; set; }

		public void ClearStringParser()
		{
			Parser = null;
			base.OnPropertyChanged(nameof(Parser));
			_settings.AutomationBarcodeParser = null;
		}

		public void CreateOCRParser()
		{
		}

		public void CreateBarcodeParser()
		{
			if (String.IsNullOrEmpty(_settings.AutomationBarcodeParser))
			{
				// When nothing is stored, a fresh default parser is used.
				Parser = new BarcodeStringParser();
			}
			else
			{

				try
				{
					using (StringReader stringReader = new StringReader(_settings.AutomationBarcodeParser))
					{
						using (XmlReader reader = XmlReader.Create(stringReader))
						{
							var barcodeParser = new BarcodeStringParser();
							barcodeParser.ReadXml(reader);
							Parser = barcodeParser;
						}
					}
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
				finally
				{
					// A failed read leaves Parser unchanged, and only a null Parser is replaced by
					// a default one, so Parser is not null once this method returns.
					if (Parser == null)
						Parser = new BarcodeStringParser();
				}
			}
			base.OnPropertyChanged(nameof(Parser));
		}

		public void SaveParser()
		{
			if (Parser != null)
			{
				StringBuilder sb = new StringBuilder();
				using (XmlWriter writer = XmlWriter.Create(sb, Utils.MyXmlWriterSettings))
				{
					writer.WriteStartElement("BarcodeStringParser"); // Must be first! required for the reading back
					Parser.WriteXml(writer);
					writer.WriteEndElement();
				}
				_settings.AutomationBarcodeParser = sb.ToString();
			}
		}
	}
}
