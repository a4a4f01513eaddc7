using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.WaferMapImport;

namespace WELRORA.WaferMapImportKlarf
{
	/// <summary>
	/// A KLARF 1.2 file (the defects an inspection found on a wafer) as a wafer map. The records are
	/// held in the properties; ReadFromFile reads them and ToString writes them. Positions are held in
	/// metres and written in µm, as the defect records are. A die's index counts from die (0, 0),
	/// whose lower left corner is DieOrigin; Y points up. Holds no WPF types (WaferMapFormatKlarf adds
	/// the screens).
	/// </summary>
	public class KlarfWaferMap : WaferMap
	{
		/// <summary>KLARF time stamps, e.g. "06-23-21 14:05:00".</summary>
		public const string DateParseFormat = "MM-dd-yy HH:mm:ss";

		private static readonly Encoding encoding = Encoding.ASCII;
		private static readonly Regex token = new Regex("\"[^\"]*\"|[^\\s\"]+");

		public DateTime FileTimestamp { get; set; }
		public InspectionStationID InspectionStationID { get; set; }
		public string SampleType { get; set; }
		public DateTime ResultTimestamp { get; set; }
		public string LotID { get; set; }
		public SampleSize SampleSize { get; set; }
		public string DeviceID { get; set; }
		public SetupID SetupID { get; set; }
		public TiffSpec TiffSpec { get; set; }
		public List<string> TiffFileNames { get; set; } = new List<string>();
		/// <summary>Lower left corner of die (0, 0).</summary>
		public System.Windows.Point DieOrigin { get; set; }
		public string WaferID { get; set; }
		public int Slot { get; set; }
		/// <summary>Centre of the wafer, in the coordinates of DieOrigin.</summary>
		public System.Windows.Point SampleCenterLocation { get; set; }
		/// <summary>Class number to class name.</summary>
		public IDictionary<int, string> ClassLookup { get; set; } = new Dictionary<int, string>();
		/// <summary>Indices of the dies inspected.</summary>
		public List<Point> SampleTestPlan { get; set; } = new List<Point>();
		public List<DefectRecordSpec> DefectRecordSpecFlags { get; set; } = new List<DefectRecordSpec>();
		/// <summary>One list per inspection test.</summary>
		public List<List<Defect>> DefectLists { get; set; } = new List<List<Defect>>();
		public List<SummarySpec> SummarySpecFlags { get; set; } = new List<SummarySpec>();
		public List<SummaryEntry> SummaryList { get; set; } = new List<SummaryEntry>();

		private Point minIndex, maxIndex;

		/// <summary>
		/// True when one of the first two lines holds the KLARF FileVersion record.
		/// </summary>
		public static bool IsThisTypesFileFormat(string path)
		{
			return Utils.FileContains(path, encoding, 2, "FileVersion");
		}

		/// <summary>
		/// Reads the file into this instance. A file of another format is refused with
		/// FileFormatException; a record that cannot be read is reported and skipped. Defects without
		/// absolute positions get them from their die and relative position.
		/// </summary>
		public void ReadFromFile(string pathName)
		{
			Trace.WriteLine(string.Format("ReadFromFile('{0}')", pathName));
			if (!IsThisTypesFileFormat(pathName))
			{
				throw new FileFormatException(string.Format("The file '{0}' is not of type {1}", pathName, GetType().Name));
			}
			Utils.ReportProgress(string.Format("Reading '{0}' ...", pathName));
			TiffFileNames = new List<string>();
			ClassLookup = new Dictionary<int, string>();
			SampleTestPlan = new List<Point>();
			DefectLists = new List<List<Defect>>();
			SummaryList = new List<SummaryEntry>();
			foreach (string record in SplitRecords(File.ReadAllText(pathName, encoding)))
			{
				try
				{
					ParseRecord(record);
				}
				catch (Exception ex)
				{
					Utils.HandleException(new WaferMapKlarfException(string.Format("'{0}': cannot read the record '{1}': {2}", pathName, record, ex.Message), ex));
				}
			}
			foreach (Defect defect in DefectLists.SelectMany(list => list).Where(d => !d.AbsolutePositionsGiven))
			{
				defect.Normalize(DieOrigin, DiePitch);
			}
			// Dies report tested defects to the map shown on screen.
			Die.WaferMap = this as WaferMapFormatKlarf;
			CreateDies();
			Utils.ReportProgress(string.Format("'{0}' read", pathName));
		}

		/// <summary>
		/// Writes the map, with the column marking the defects tested here. uniqueEquipmentId is not
		/// used: InspectionStationID names the inspecting equipment.
		/// </summary>
		public void WriteToFile(string pathName, string uniqueEquipmentId = null)
		{
			if (!DefectRecordSpecFlags.Contains(DefectRecordSpec.TESTED_WITH_SIGMA))
			{
				DefectRecordSpecFlags.Add(DefectRecordSpec.TESTED_WITH_SIGMA);
			}
			File.WriteAllText(pathName, ToString(), encoding);
		}

		/// <summary>
		/// Marks the defect as tested on its die; null marks nothing. A defect of no die of the map
		/// throws.
		/// </summary>
		public void MarkAsTested(IDefect defect)
		{
			if (defect == null)
			{
				return;
			}
			var die = WaferDies?.OfType<Die>().FirstOrDefault(d => d.Index == defect.Index);
			if (die == null)
			{
				throw new WaferMapKlarfException(string.Format("No die {0} in the wafer map", defect.Index));
			}
			die.MarkAsTested(defect);
		}

		/// <summary>
		/// A die's defects became all tested (or not): the map is to be drawn again.
		/// </summary>
		internal void MarkAsTested(Die die)
		{
			OnPropertyChanged(nameof(WaferDies));
		}

		/// <summary>
		/// Index of the die at a pixel of the image drawn by CreateWaferImage(bitMapSize, bitMapSize).
		/// </summary>
		public Point GetDieIndexFromPixel(double x, double y, int bitMapSize)
		{
			return new Point(minIndex.X + (int)Math.Floor(x * NCols / bitMapSize), maxIndex.Y - (int)Math.Floor(y * NRows / bitMapSize));
		}

		/// <summary>
		/// The file's text: records end with ';', list records hold one row a line.
		/// </summary>
		public override string ToString()
		{
			var b = new StringBuilder();
			b.AppendLine("FileVersion 1 2;");
			b.AppendLine("FileTimestamp " + FileTimestamp.ToString(DateParseFormat, CultureInfo.InvariantCulture) + ";");
			if (InspectionStationID != null)
			{
				b.AppendLine(string.Format("InspectionStationID \"{0}\" \"{1}\" \"{2}\";", InspectionStationID.EquipmentManufacturer, InspectionStationID.Model, InspectionStationID.UniqueEquipmentId));
			}
			if (SampleType != null)
			{
				b.AppendLine("SampleType " + SampleType + ";");
			}
			b.AppendLine("ResultTimestamp " + ResultTimestamp.ToString(DateParseFormat, CultureInfo.InvariantCulture) + ";");
			AppendQuoted(b, "LotID", LotID);
			if (SampleSize != null)
			{
				b.AppendLine("SampleSize " + SampleSize + ";");
			}
			AppendQuoted(b, "DeviceID", DeviceID);
			if (SetupID != null)
			{
				b.AppendLine("SetupID " + SetupID.ToString(DateParseFormat) + ";");
			}
			if (TiffSpec != null)
			{
				b.AppendLine("TiffSpec " + TiffSpec + ";");
			}
			foreach (string tiffFileName in TiffFileNames)
			{
				b.AppendLine("TiffFilename " + tiffFileName + ";");
			}
			b.AppendLine("DiePitch " + Microns(DiePitch) + ";");
			b.AppendLine("DieOrigin " + Microns(DieOrigin) + ";");
			AppendQuoted(b, "WaferID", WaferID);
			b.AppendLine("Slot " + Slot + ";");
			b.AppendLine("SampleCenterLocation " + Microns(SampleCenterLocation) + ";");
			if (ClassLookup != null && ClassLookup.Count > 0)
			{
				AppendList(b, "ClassLookup " + ClassLookup.Count, ClassLookup.Select(pair => pair.Key + " \"" + pair.Value + "\""));
			}
			if (SampleTestPlan.Count > 0)
			{
				AppendList(b, "SampleTestPlan " + SampleTestPlan.Count, SampleTestPlan.Select(p => p.X + " " + p.Y));
			}
			for (int i = 0; i < DefectLists.Count; i++)
			{
				b.AppendLine("InspectionTest " + (i + 1) + ";");
				b.AppendLine("DefectRecordSpec " + DefectRecordSpecFlags.Count + " " + Defect.SpecFlagsToString(DefectRecordSpecFlags) + ";");
				AppendList(b, "DefectList", DefectLists[i].Select(d => d.ToString(DefectRecordSpecFlags)));
			}
			if (SummarySpecFlags.Count > 0)
			{
				b.AppendLine("SummarySpec " + SummarySpecFlags.Count + " " + SummaryEntry.SpecFlagsToString(SummarySpecFlags) + ";");
				AppendList(b, "SummaryList", SummaryList.Select(s => s.ToString(SummarySpecFlags)));
			}
			b.AppendLine("EndOfFile;");
			return b.ToString();
		}

		#region reading and writing records

		private void ParseRecord(string record)
		{
			var lines = record.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
			List<string> head = Tokenize(lines[0]);
			List<List<string>> rows = lines.Skip(1).Select(Tokenize).ToList();
			switch (head[0])
			{
				case "FileTimestamp":
					FileTimestamp = ParseTimestamp(head, 1);
					break;
				case "InspectionStationID":
					InspectionStationID = new InspectionStationID { EquipmentManufacturer = head[1], Model = head[2], UniqueEquipmentId = head[3] };
					break;
				case "SampleType":
					SampleType = head[1];
					break;
				case "ResultTimestamp":
					ResultTimestamp = ParseTimestamp(head, 1);
					break;
				case "LotID":
					LotID = head[1];
					break;
				case "SampleSize":
					// The field count tells the shape: 1 diameter, or 2 length and width.
					SampleSize = head[1] == "1"
						? new SampleSizeCircular { DiameterInMm = int.Parse(head[2], CultureInfo.InvariantCulture) }
						: (SampleSize)new SampleSizeRectangular { LengthInMm = int.Parse(head[2], CultureInfo.InvariantCulture), WidthInMm = int.Parse(head[3], CultureInfo.InvariantCulture) };
					break;
				case "DeviceID":
					DeviceID = head[1];
					break;
				case "SetupID":
					SetupID = new SetupID { SetupDataOnInspector = head[1], TimeStamp = ParseTimestamp(head, 2) };
					break;
				case "TiffSpec":
					TiffSpec = TiffSpec.FromStrings(head[1], head[2], head[3]);
					break;
				case "TiffFilename":
					TiffFileNames.Add(head[1]);
					break;
				case "DiePitch":
					DiePitch = ParseMicrons(head);
					break;
				case "DieOrigin":
					DieOrigin = ParseMicrons(head);
					break;
				case "WaferID":
					WaferID = head[1];
					break;
				case "Slot":
					Slot = int.Parse(head[1], CultureInfo.InvariantCulture);
					break;
				case "SampleCenterLocation":
					SampleCenterLocation = ParseMicrons(head);
					break;
				case "ClassLookup":
					ClassLookup = rows.ToDictionary(r => int.Parse(r[0], CultureInfo.InvariantCulture), r => r[1]);
					break;
				case "SampleTestPlan":
					SampleTestPlan = rows.Select(r => new Point(int.Parse(r[0], CultureInfo.InvariantCulture), int.Parse(r[1], CultureInfo.InvariantCulture))).ToList();
					break;
				case "DefectRecordSpec":
					DefectRecordSpecFlags = Defect.SpecFlagsFromStrings(head, 2);
					break;
				case "DefectList":
					DefectLists.Add(rows.Select(r => Defect.FromStrings(DefectRecordSpecFlags, r)).ToList());
					break;
				case "SummarySpec":
					SummarySpecFlags = SummaryEntry.SpecFlagsFromStrings(head, 2);
					break;
				case "SummaryList":
					SummaryList = rows.Select(r => SummaryEntry.FromStrings(SummarySpecFlags, r)).ToList();
					break;
				default:
					Trace.WriteLine(string.Format("Skipping record '{0}'", head[0]));
					break;
			}
		}

		/// <summary>Records end with ';' outside quotes.</summary>
		private static IEnumerable<string> SplitRecords(string text)
		{
			var record = new StringBuilder();
			bool quoted = false;
			foreach (char c in text)
			{
				if (c == '"')
				{
					quoted = !quoted;
				}
				if (c == ';' && !quoted)
				{
					if (record.ToString().Trim().Length > 0)
					{
						yield return record.ToString();
					}
					record.Clear();
				}
				else
				{
					record.Append(c);
				}
			}
		}

		/// <summary>Words, and quoted texts without their quotes.</summary>
		private static List<string> Tokenize(string line)
		{
			return token.Matches(line).Cast<Match>().Select(m => m.Value.Trim('"')).ToList();
		}

		private static DateTime ParseTimestamp(List<string> tokens, int index)
		{
			return DateTime.ParseExact(tokens[index] + " " + tokens[index + 1], DateParseFormat, CultureInfo.InvariantCulture);
		}

		private static System.Windows.Point ParseMicrons(List<string> tokens)
		{
			return new System.Windows.Point(double.Parse(tokens[1], CultureInfo.InvariantCulture) / 1000000.0, double.Parse(tokens[2], CultureInfo.InvariantCulture) / 1000000.0);
		}

		private static string Microns(System.Windows.Point p)
		{
			return (1000000.0 * p.X).ToString(CultureInfo.InvariantCulture) + " " + (1000000.0 * p.Y).ToString(CultureInfo.InvariantCulture);
		}

		private static void AppendQuoted(StringBuilder b, string name, string value)
		{
			if (value != null)
			{
				b.AppendLine(name + " \"" + value + "\";");
			}
		}

		private static void AppendList(StringBuilder b, string head, IEnumerable<string> rows)
		{
			b.Append(head);
			foreach (string row in rows)
			{
				b.AppendLine().Append(row);
			}
			b.AppendLine(";");
		}

		#endregion

		#region map display

		/// <summary>
		/// One die for each die of the test plan and each die with defects; the grid spans their
		/// indices.
		/// </summary>
		private void CreateDies()
		{
			var dies = new Dictionary<Point, Die>();
			foreach (Point index in SampleTestPlan)
			{
				GetDie(dies, index).IsInSampleDieMap = true;
			}
			foreach (Defect defect in DefectLists.SelectMany(list => list))
			{
				GetDie(dies, defect.Index).AddDefect(defect);
			}
			foreach (Die die in dies.Values)
			{
				die.EvaluateAllDefects();
			}
			WaferDies = dies.Values.Cast<BaseDie>().ToList();
			minIndex = dies.Count == 0 ? Point.Empty : new Point(dies.Keys.Min(p => p.X), dies.Keys.Min(p => p.Y));
			maxIndex = dies.Count == 0 ? Point.Empty : new Point(dies.Keys.Max(p => p.X), dies.Keys.Max(p => p.Y));
			NCols = maxIndex.X - minIndex.X + 1;
			NRows = maxIndex.Y - minIndex.Y + 1;
		}

		private static Die GetDie(Dictionary<Point, Die> dies, Point index)
		{
			if (!dies.TryGetValue(index, out Die die))
			{
				die = new Die { Index = index };
				dies[index] = die;
			}
			return die;
		}

		public override void GetSampleSize(out double waferWidth, out double waferHeight)
		{
			waferWidth = NCols * DiePitch.X;
			waferHeight = NRows * DiePitch.Y;
		}

		protected override void DrawOutline(int bitMapXSize, int bitMapYSize, Graphics graphics, Pen pen)
		{
			graphics.DrawEllipse(pen, new Rectangle(0, 0, bitMapXSize, bitMapYSize));
		}

		/// <summary>Top left corner of the die; the top row holds the highest Y index.</summary>
		protected override System.Windows.Point GetSampleLocationInPixels(int bitMapXSize, int bitMapYSize, double waferWidth, double waferHeight, Point index)
		{
			return new System.Windows.Point(
				MeterToPixel((index.X - minIndex.X) * DiePitch.X, waferWidth, bitMapXSize),
				MeterToPixel((maxIndex.Y - index.Y) * DiePitch.Y, waferHeight, bitMapYSize));
		}

		protected override PointF GetSampleCenterLocation(int bitMapXSize, int bitMapYSize, double waferWidth, double waferHeight)
		{
			double left = DieOrigin.X + minIndex.X * DiePitch.X;
			double top = DieOrigin.Y + (maxIndex.Y + 1) * DiePitch.Y;
			return new PointF(
				(float)MeterToPixel(SampleCenterLocation.X - left, waferWidth, bitMapXSize),
				(float)MeterToPixel(top - SampleCenterLocation.Y, waferHeight, bitMapYSize));
		}

		/// <summary>Dies without defects white, with untested defects red, all tested green.</summary>
		protected override Brush GetBrush(BaseDie die)
		{
			var klarfDie = (Die)die;
			if (klarfDie.Defects == null)
			{
				return Brushes.White;
			}
			return klarfDie.AllDefectsTested ? Brushes.LimeGreen : Brushes.Red;
		}

		protected override List<BaseDie> GetSampleDies()
		{
			return WaferDies;
		}

		/// <summary>Die (0, 0), the die of DieOrigin.</summary>
		public override Point GetLocationReferenceDie()
		{
			return Point.Empty;
		}

		#endregion
	}
}
