/*
 * Keeps only the connected parts of the current input region whose width, height and area lie in
 * configured ranges, each check switched on by its own flag. The checks run in the order width,
 * height, area, each on the output of the one before, so a part must pass every enabled check to
 * survive. After each check the surviving parts are merged back into one region; if none survive,
 * the input region is set to null. Clone, ReadXml and WriteXml copy or persist the three flags and
 * six limits.
 */
using System.Xml;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.Wpf.MVVM;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
	public class RegionSelectionSizeOrAreaService : BaseAbstractClassForCommandServices, IRegionSelectionSizeOrAreaService
	{
		public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
		{
			RegionSelectionSizeOrAreaExecute(command as RegionSelectionSizeOrArea, processdata);
		}

		public void RegionSelectionSizeOrAreaExecute(RegionSelectionSizeOrArea command, ImageProcessingData processdata)
		{
			if (command == null || processdata == null)
			{
				return;
			}

			// An already empty region has nothing to filter, so the command leaves it as it is.
			if (HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
			{
				return;
			}

			#region Width
			if (command.CheckWidth)
			{
				bool WidthFlag = false;
				// Connection splits the region into connected parts so each is measured on its
				// own. For example, parts 5, 12 and 30 pixels wide with MinWidth 10 and MaxWidth
				// 20 leave only the 12-pixel part.
				using (var con = HOperatorSetHelpers.Connection(processdata.InputRegion))
				{
					if (!HalconHelperMethods.IsRegionEmptyCheck(con))
					{
						// With a single feature the "and" operation just keeps the parts whose
						// width lies between MinWidth and MaxWidth.
						using (var selectedRegions = HOperatorSetHelpers.SelectShape(con, "width", "and", command.MinWidth, command.MaxWidth))
						{
							if (!HalconHelperMethods.IsRegionEmptyCheck(selectedRegions))
							{
								// Union1 merges the surviving parts into one region, which becomes
								// the new input region.
								using (var NewRegion =
									HOperatorSetHelpers.Union1(selectedRegions))
								{
									processdata.InputRegion = NewRegion;
									WidthFlag = true;
								}
							}
						}
					}
				}
				// The flag stays false when the connection or the selection came out empty, and
				// the input region is then cleared.
				if (!WidthFlag)
				{
					processdata.InputRegion = null;
				}
			}
			#endregion

			// Checked again because the width stage may have emptied the region.
			if (HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
			{
				return;
			}
			#region Height
			if (command.CheckHeight)
			{
				bool HeightFlag = false;
				// Connection re-splits the merged width result into its parts, and the same steps
				// as the width stage then run on the height feature against MinHeight and
				// MaxHeight.
				using (var con = HOperatorSetHelpers.Connection(processdata.InputRegion))
				{
					if (!HalconHelperMethods.IsRegionEmptyCheck(con))
					{
						using (var selectedRegions = HOperatorSetHelpers.SelectShape(con, "height", "and", command.MinHeight, command.MaxHeight))
						{
							if (!HalconHelperMethods.IsRegionEmptyCheck(selectedRegions))
							{
								using (var NewRegion =
									HOperatorSetHelpers.Union1(selectedRegions))
								{
									processdata.InputRegion = NewRegion;
									HeightFlag = true;
								}
							}
						}
						// Clears the region when no part fell in the height range.
						if (!HeightFlag)
						{
							processdata.InputRegion = null;
						}
					}
				}
			}
			#endregion

			if (HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
			{
				return;
			}
			#region Area
			if (command.CheckArea)
			{
				bool AreaFlag = false;
				// Last stage, which filters the parts by the area feature between MinArea and
				// MaxArea.
				using (var con = HOperatorSetHelpers.Connection(processdata.InputRegion))
				{
					if (!HalconHelperMethods.IsRegionEmptyCheck(con))
					{
						using (var selectedRegions = HOperatorSetHelpers.SelectShape(con, "area", "and", command.MinArea, command.MaxArea))
						{
							if (!HalconHelperMethods.IsRegionEmptyCheck(selectedRegions))
							{
								using (var NewRegion =
									HOperatorSetHelpers.Union1(selectedRegions))
								{
									processdata.InputRegion = NewRegion;
									AreaFlag = true;
								}
							}
						}
					}
				}
				if (!AreaFlag)
				{
					processdata.InputRegion = null;
				}

			}
			#endregion
		}

		public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
		{
			return CloneRegionSelectionSizeOrArea(command as RegionSelectionSizeOrArea);
		}
		/// <summary>
		/// Copies all nine settings into a new command; a null command throws on the first property
		/// read.
		/// </summary>
		public RegionSelectionSizeOrArea CloneRegionSelectionSizeOrArea(RegionSelectionSizeOrArea command)
		{
			return new RegionSelectionSizeOrArea()
			{
				MinHeight = command.MinHeight,
				MaxHeight = command.MaxHeight,
				MinWidth = command.MinWidth,
				MaxWidth = command.MaxWidth,
				MinArea = command.MinArea,
				MaxArea = command.MaxArea,
				CheckHeight = command.CheckHeight,
				CheckArea = command.CheckArea,
				CheckWidth = command.CheckWidth
			};
		}

		public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
		{
			ReadXmlRegionSelectionSizeOrArea(reader, command as RegionSelectionSizeOrArea);
		}

		/// <summary>
		/// Reads child elements until the closing RegionSelectionSizeOrArea tag, which is consumed
		/// before returning. Unknown elements are skipped, absent ones leave their property
		/// unchanged, and numbers are parsed with the invariant culture.
		/// </summary>
		public void ReadXmlRegionSelectionSizeOrArea(XmlReader reader, RegionSelectionSizeOrArea command)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element: // The node is an element.
						switch (reader.Name)
						{
							case "CheckWidth":
								command.CheckWidth = bool.Parse(reader.ReadString());
								break;
							case "MinWidth":
								command.MinWidth = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
								break;
							case "MaxWidth":
								command.MaxWidth = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
								break;
							case "CheckHeight":
								command.CheckHeight = bool.Parse(reader.ReadString());
								break;
							case "MinHeight":
								command.MinHeight = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
								break;
							case "MaxHeight":
								command.MaxHeight = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
								break;
							case "CheckArea":
								command.CheckArea = bool.Parse(reader.ReadString());
								break;
							case "MinArea":
								command.MinArea = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
								break;
							case "MaxArea":
								command.MaxArea = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
								break;
						}
						break;
					case XmlNodeType.EndElement: //Display the end of the element.
						if (reader.Name == "RegionSelectionSizeOrArea")
						{
							reader.ReadEndElement();
							return;
						}
						break;
				}
			}
		}

		public override void WriteXml(XmlWriter writer, BaseImageProcessingCommand command)
		{
			WriteXmlRegionSelectionSizeOrArea(writer, command as RegionSelectionSizeOrArea);
		}

		/// <summary>
		/// ReadXml dispatches by element name, so the order written here is not required for
		/// reading. The "R" format keeps doubles exact when they are reloaded.
		/// </summary>
		public void WriteXmlRegionSelectionSizeOrArea(XmlWriter writer, RegionSelectionSizeOrArea command)
		{
			writer.WriteStartElement(command.GetType().Name);
			writer.WriteElementString("CheckWidth", command.CheckWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("MinWidth", command.MinWidth.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("MaxWidth", command.MaxWidth.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("CheckHeight", command.CheckHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("MinHeight", command.MinHeight.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("MaxHeight", command.MaxHeight.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("CheckArea", command.CheckArea.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("MinArea", command.MinArea.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("MaxArea", command.MaxArea.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}
	}
}
