/*
 * Builds a rectangle or ellipse from two corner points and a rotation, then either replaces the
 * pipeline's current input region with it or unites the two. Execute and the Clone, ReadXml and
 * WriteXml overrides cast the base command to RegionOfInteresImageProcessingCommand and hand it to
 * the typed methods. A command of another type becomes null, which Execute ignores and the other
 * typed methods do not check. WriteXml and ReadXml are a pair, and the outer element name links
 * them.
 */
using System;
using System.Xml;
using WELRORA.ImageProcessing.Generics;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
	public class RegionOfInterestService : BaseAbstractClassForCommandServices, IRegionOfInterestService
	{
		public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
		{
			RegionOfInterestExecute(command as RegionOfInteresImageProcessingCommand, processdata);
		}

		public void RegionOfInterestExecute(RegionOfInteresImageProcessingCommand command, ImageProcessingData processdata)
		{
			if (command == null || processdata == null)
			{
				return;
			}
			// Half of the row span, so Row1 = 10 and Row2 = 50 give 20 and a centre row of 30. The
			// next line does the same for columns, so rows feed the variable named Width and
			// columns the one named Height.
			double Width = (command.Row2 - command.Row1) / 2;
			double Height = (command.Col2 - command.Col1) / 2;
			double row = command.Row1 + Width;
			double col = command.Col1 + Height;
			System.Diagnostics.Trace.WriteLine(String.Format("Center row {0}, col {1}, width {2}, height {3}, rotation {4}",
				row, col, Width, Height, command.Rotation));
			if (!command.Ellipse)
			{
				// Rotation is stored in degrees and converted to radians here. The half column
				// span is passed as the first length and the half row span as the second, the same
				// order the ellipse branch uses.
				using (var _ROI = HOperatorSetHelpers.GenRectangle2(row, col, SiUnitsBase.RadiansFromDegrees(command.Rotation), Height, Width))
				{
					// With Subtract set, the previous region is dropped and the new shape alone
					// becomes the input region.
					if (command.Subtract)
					{
						processdata.InputRegion = _ROI;
					}
					else if (!HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
					{
						// Reached only when a non-empty region already exists. With an empty
						// current region and Subtract off, the shape is disposed and the input
						// region stays empty.
						using (var _unitedRegions = HOperatorSetHelpers.Union2(_ROI, processdata.InputRegion))
						{
							processdata.InputRegion = _unitedRegions;
						}
					}
				}
			}
			else
			{
				// Same two cases as the rectangle branch, using an ellipse built from the same
				// centre, rotation and half spans.
				using (var _ROI = HOperatorSetHelpers.GenEllipse(row, col, SiUnitsBase.RadiansFromDegrees(command.Rotation), Height, Width))
				{
					if (command.Subtract)
					{
						processdata.InputRegion = _ROI;
					}
					else if (!HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
					{
						using (var _unitedRegions = HOperatorSetHelpers.Union2(_ROI, processdata.InputRegion))
						{
							processdata.InputRegion = _unitedRegions;
						}
					}
				}
			}
		}

		public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
		{
			return CloneRegionOfInteresImageProcessingCommand(command as RegionOfInteresImageProcessingCommand);
		}

		/// <summary>
		/// Copies all seven settings into a new command; a null command throws on the first
		/// property read.
		/// </summary>
		public RegionOfInteresImageProcessingCommand CloneRegionOfInteresImageProcessingCommand(RegionOfInteresImageProcessingCommand command)
		{
			return new RegionOfInteresImageProcessingCommand()
			{
				Row1 = command.Row1,
				Col1 = command.Col1,
				Row2 = command.Row2,
				Col2 = command.Col2,
				Rotation = command.Rotation,
				Subtract = command.Subtract,
				Ellipse = command.Ellipse
			};
		}

		public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
		{
			ReadXmlRegionOfInteresImageProcessingCommand(reader, command as RegionOfInteresImageProcessingCommand);
		}

		/// <summary>
		/// Reads child elements until the closing RegionOfInteresImageProcessingCommand tag, which
		/// it consumes before returning. Numbers use the invariant culture, unknown elements are
		/// skipped and an absent element leaves its property unchanged.
		/// </summary>
		public void ReadXmlRegionOfInteresImageProcessingCommand(XmlReader reader, RegionOfInteresImageProcessingCommand command)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element: // The node is an element.
						switch (reader.Name)
						{
							case "Row1":
								command.Row1 = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
								break;
							case "Col1":
								command.Col1 = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
								break;
							case "Row2":
								command.Row2 = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
								break;
							case "Col2":
								command.Col2 = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
								break;
							case "Rotation":
								command.Rotation = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
								break;
							case "Ellipse":
								command.Ellipse = bool.Parse(reader.ReadString());
								break;
							// Legacy
							case "Substract":
								command.Subtract = bool.Parse(reader.ReadString());
								break;
							// Both this spelling and the one above set Subtract, so whichever
							// comes later in the element wins.
							case "Subtract":
								command.Subtract = bool.Parse(reader.ReadString());
								break;
						}
						break;
					case XmlNodeType.EndElement: //Display the end of the element.
						if (reader.Name == "RegionOfInteresImageProcessingCommand")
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
			WriteXmlRegionOfInteresImageProcessingCommand(writer, command as RegionOfInteresImageProcessingCommand);
		}

		/// <summary>
		/// The "R" format with the invariant culture lets ReadXml get back the same doubles, and
		/// bools come out as True or False, which bool.Parse accepts. The outer tag is the runtime
		/// type name, which matches the tag ReadXml stops at only for this exact type.
		/// </summary>
		public void WriteXmlRegionOfInteresImageProcessingCommand(XmlWriter writer, RegionOfInteresImageProcessingCommand command)
		{
			writer.WriteStartElement(command.GetType().Name);
			writer.WriteElementString("Row1", command.Row1.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("Col1", command.Col1.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("Row2", command.Row2.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("Col2", command.Col2.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("Rotation", command.Rotation.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("Ellipse", command.Ellipse.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("Subtract", command.Subtract.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}
	}
}
