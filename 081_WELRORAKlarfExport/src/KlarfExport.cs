/*
 * Builds a Klarf wafer-map file from a list of measurement dictionaries and writes it, with copies
 * of the supplied pictures, into a new time-stamped folder under ExportDirectory. RunExport drives
 * the work: DictionaryToKlarf takes lot, wafer, tester serial and result-code group from the first
 * dictionary, adds one defect per dictionary through DictionaryToDefectList, and gets class names
 * through GetDictionaryResultCodes. That lookup comes from the service passed to
 * SetLookupResultCodeService and is cached per group, so the service must be set before the first
 * export to get class names. ReadXml and WriteXml persist the folder and time format next to the
 * base settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCTokenExportFormatter;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WaferMapImportKlarf;

namespace WELRORA.KlarfExport
{
	public class KlarfExport : BaseSPCDataExportBase, ISPCDataExport, ISupportsGetOverView, INeedsToLookupResultCodes, IXmlSerializable
	{
		#region Implementation

		/// <summary>
		/// These explicit interface members forward to the inherited members of the same name.
		/// </summary>
		string ISPCDataExport.ExportDescription => ExportDescription;

		bool ISPCDataExport.EnableExport => EnableExport;

		XmlSchema IXmlSerializable.GetSchema() => GetSchema();

		/// <summary>
		/// Root folder only; each run creates its own subfolder beneath it.
		/// </summary>
		private string _exportDirectory = "C:\\tmp\\Klarf";

		public string ExportDirectory
		{
			get => _exportDirectory;
			set
			{
				// Skipping equal values keeps the settings view from being notified when nothing
				// changed.
				if (_exportDirectory == value)
					return;

				_exportDirectory = value;
				OnPropertyChanged("ExportDirectory");
			}
		}

		/// <summary>
		/// Used twice per run, for the folder name and the file name, so both carry the same time
		/// text.
		/// </summary>
		private string _timeFormatString = "yyyy-MM-dd_HH-mm-ss";

		public string TimeFormatString
		{
			get => _timeFormatString;
			set
			{
				if (_timeFormatString == value)
					return;

				_timeFormatString = value;
				OnPropertyChanged("TimeFormatString");
			}
		}

		/// <summary>
		/// Stays null until SetLookupResultCodeService is called; GetDictionaryResultCodes then
		/// yields an empty lookup.
		/// </summary>
		private ILookupResultCodesService lookupResultCodesService;

		#endregion

		#region ISPCDataExport

		public override string ExportTypeName => "Klarf export";

		public bool ToClipBoard => false;

		public bool AlwaysEnabled => false;

		/// <summary>
		/// Only the first evaluator is kept; later calls leave the shared static formatter
		/// unchanged.
		/// </summary>
		public void InjectEvaluator(IEvaluator evaluator)
		{
			if (SPCTokenFormatter.Evaluator == null)
				SPCTokenFormatter.Evaluator = evaluator;

		}

		/// <summary>
		/// Returns a new instance with default settings, not a copy of this one; tokens are
		/// prepared only for a non-null dictionary.
		/// </summary>
		public ISPCDataExport GetSampleExport(IDictionary<string, object> datadictionary)
		{
			// there is no customized export data for this
			var sampleExport = new KlarfExport();
			if (datadictionary != null)
				SPCTokenFormatter.PrepareTokens(datadictionary);
			return sampleExport;
		}

		public UIElement GetUserControlExportSettings()
		{
			return new KlarfExportView() { DataContext = new KlarfExportViewModel(this) };
		}

		public UIElement GetUserControlFormatSettings(IDictionary<string, object> dataSource)
		{
			return null;
		}

		#endregion

		public void Init()
		{
		}

		/// <summary>
		/// Builds one Defect per measurement dictionary. Only ClassNumber comes from the data;
		/// index, test and image fields are zero.
		/// </summary>
		private List<List<Defect>> DictionaryToDefectList(
			IList<Dictionary<string, object>> dictionariesWithMeasurementData, List<DefectRecordSpec> defectRecordSpecFlags
		)
		{
			var defectList = new List<Defect>();

			foreach (var measurementObj in dictionariesWithMeasurementData)
			{
				defectList.Add(new Defect()
				{
					DefectId = 0,
					XIndex = 0,
					YIndex = 0,
					ClassNumber = DataExportHelper.GetMeasResultCodeNr(measurementObj),
					Test = 0,
					ImageList = new List<ImageSpec>()
					{
						new ImageSpec() {  IndexInTiffFile = 0, ImageType = 0 }
					}
				});
			
			}

			// The outer list always holds exactly one defect list, which carries every
			// measurement.
			return new List<List<Defect>> { defectList }; 

		}

		/// <summary>
		/// Keyed by result-code group number and kept for the life of this instance.
		/// </summary>
		private Dictionary<int, IDictionary<int, string>> cachedDictionaryOfLookupCodes = new Dictionary<int, IDictionary<int, string>> { };

		private IDictionary<int, string> GetDictionaryResultCodes(int resultCodeGroupNr)
		{
			// A hit also returns an empty lookup stored while no service was set, so a service set
			// later is not consulted for that group.
			if (cachedDictionaryOfLookupCodes.TryGetValue(resultCodeGroupNr, out var resultCodeDictionary))
				return resultCodeDictionary;

			// Without a service this is null, the copy loop is skipped and an empty lookup is
			// cached.
			var resultCodeName2Nr = lookupResultCodesService?.GetDictionaryResultCodes(resultCodeGroupNr);

			var simplifiedResultcodeName2Nr = new Dictionary<int, string> { };
			if (resultCodeName2Nr != null)
				foreach (var pair in resultCodeName2Nr)
					simplifiedResultcodeName2Nr[pair.Key] = SimplifyClassName(pair.Value);

			cachedDictionaryOfLookupCodes[resultCodeGroupNr] = simplifiedResultcodeName2Nr;

			return simplifiedResultcodeName2Nr;
		}

		/// <summary>
		/// Example: "Void (large)" becomes "Void_(large)", then "Void__large)", then
		/// "Void__large_".
		/// </summary>
		private static string SimplifyClassName(string className)
		{
			// cannot have spaces or parentheses in KLA file - replace with underscore
			className = className.Replace(" ", "_");
			className = className.Replace("(", "_");
			className = className.Replace(")", "_");
			return className;
		}

		private WaferMapFormatKlarf DictionaryToKlarf(
			IList<Dictionary<string, object>> dictionariesWithMeasurementData, DateTime now
		)
		{
			var tempstringList = new List<string>();
			// Index 0 needs a non-empty list; an empty one throws, and RunExport catches that and
			// returns false.
			var testerserno = DataExportHelper.GetTesterSerialNumber(dictionariesWithMeasurementData[0]);
			var sampleDictionary = dictionariesWithMeasurementData[0];

			var spec = new List<DefectRecordSpec>()
					{
						DefectRecordSpec.XINDEX,
						DefectRecordSpec.YINDEX,
						DefectRecordSpec.CLASSNUMBER,
						DefectRecordSpec.IMAGECOUNT,
						DefectRecordSpec.IMAGELIST
					};

			// The first measurement's group selects the class-name lookup for the whole file.
			var resultCodeGroupNr = DataExportHelper.GetMeasResultcodeGroupNr(sampleDictionary);

			var classLookup = GetDictionaryResultCodes(resultCodeGroupNr);

			var inspectionStationId = new InspectionStationID()
			{
				EquipmentManufacturer = "WELRORA",
				Model = "Condor Sigma",
				UniqueEquipmentId = testerserno
			};

			var defectTypeList = DictionaryToDefectList(dictionariesWithMeasurementData, spec);
			// The file and result timestamps both use the same moment RunExport used for the
			// folder and file names.
			var fileTimeStamp = now;
			var resultTimeStamp = now;
			var lotId = DataExportHelper.GetFieldLotId(sampleDictionary);
			var waferId = DataExportHelper.GetFieldWaferId(sampleDictionary);

			var summarySpec = new List<SummarySpec>()
					{
						SummarySpec.TESTNO,
						SummarySpec.NDEFECT,
						SummarySpec.DEFDENSITY,
						SummarySpec.NDIE,
						SummarySpec.NDEFDIE
					};

			var summaryList = new List<SummaryEntry>()
						{
							new SummaryEntry()
							{
								NumberOfDefects = 0,
								DefectDensity = 0.0, // defects per square cm
								NumberOfDefectiveDies = 0,
								NumberOfDiesInspected = 0,
								TestNo = 0
							}
						};

			var klarf = new WaferMapFormatKlarf()
			{
				FileTimestamp = fileTimeStamp,
				ResultTimestamp = resultTimeStamp,
				ClassLookup = classLookup,
				TiffFileNames = tempstringList,
				DefectRecordSpecFlags = spec,
				DefectLists = defectTypeList,
				InspectionStationID = inspectionStationId,

				LotID = lotId,
				DeviceID = testerserno,
				WaferID = waferId,
				Slot = 0,
				SampleType = "<SampleType>",

				SummarySpecFlags = summarySpec,
				SummaryList = summaryList,
			};

			return klarf;
		}

		/// <summary>
		/// Returns true when the export succeeds or is disabled, and false only when an exception
		/// was caught.
		/// </summary>
		public bool RunExport(
			IList<Dictionary<string, object>> dictionariesWithMeasurementData,
			string samplePictureFilename,
			IEnumerable<string> measurementPictureFilenameList
		)
		{
			Utils45.LogFunctionCall(this);

			if (EnableExport == false)
			{
				Trace.WriteLine("  disabled");
				return true;
			}

			try
			{
				// Reading the clock once keeps the folder name, file name and Klarf timestamps in
				// agreement.
				var now = DateTime.Now;

				// filename contains maker name and datetime
				const string waferNumberName = "WELRORA";

				// Get hold of appropriate filename
				const string prefix = "Substrate";

				// Export data to an Klarf file
				var exportDirConcreteParentDir = Path.Combine(ExportDirectory, prefix + "_" + now.ToString(TimeFormatString));
				// CreateDirectory does nothing if the folder exists. Two runs with the same
				// formatted time share a folder and file name, and WriteAllText replaces the
				// earlier file.
				Directory.CreateDirectory(exportDirConcreteParentDir);

				var exportFilename = Path.Combine(exportDirConcreteParentDir, waferNumberName + "-" + now.ToString(TimeFormatString) + ".kla");

				Utils.ReportProgress($"Exporting data to '{exportFilename}'");

				var klarf = DictionaryToKlarf(dictionariesWithMeasurementData, now);

				// Encoding.ASCII writes '?' for any character outside ASCII, such as in lot IDs or
				// class names.
				File.WriteAllText(exportFilename, klarf.ToString(), Encoding.ASCII);

				// Copy supplied pictures to export directory
				foreach (var measurementPictureFilename in measurementPictureFilenameList)
					DataExportHelper.PerformCopyPictures(exportDirConcreteParentDir, measurementPictureFilename);

				// Picture that was sent in rather than the default one is used
				DataExportHelper.PerformCopyPictures(exportDirConcreteParentDir, samplePictureFilename);

			}
			catch (Exception exc)
			{
				// A failure at any step, including a picture copy after the .kla file is written,
				// is logged and reported as false.
				Utils.HandleException(exc);
				return false;
			}

			return true;
		}

		public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
		{
			return new TextBlock()
			{
				Text = ExportTypeName
			};
		}

		public void SetLookupResultCodeService(ILookupResultCodesService lookupResultCodesService)
		{
			this.lookupResultCodesService = lookupResultCodesService;
		}

		#region Xml Methods

		/// <summary>
		/// Reads until the closing tag named after this type, matching the wrapper that WriteXml
		/// writes; unknown elements go to the base class reader.
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						switch (reader.Name)
						{
							case "ExportDirectory":
								ExportDirectory = reader.ReadString();
								break;

							case "TimeFormatString":
								TimeFormatString = reader.ReadString();
								break;

							default:
								ReadXMLElement(reader.Name, reader);
								break;
						}
						break;

					case XmlNodeType.EndElement:
						// Other end elements are passed over; only the wrapper's closing tag stops
						// the loop.
						if (reader.Name == GetType().Name)
						{
							reader.ReadEndElement();
							return;
						}
						break;
				}
			}
		}

		public override void WriteXml(XmlWriter writer)
		{
			// The wrapper element is named after the runtime type, and ReadXml relies on that name
			// to stop. Base settings come first, then the two local ones.
			writer.WriteStartElement(GetType().Name);
			base.WriteXml(writer);

			writer.WriteElementString("ExportDirectory", ExportDirectory);
			writer.WriteElementString("TimeFormatString", TimeFormatString);

			writer.WriteEndElement();
		}
		#endregion

	}
}
