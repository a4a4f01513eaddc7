/*
 * Replaces the current input region with its axis-parallel bounding rectangle, scaled to a target
 * Width and Height about that rectangle's centre. It then reduces the unreduced image to the new
 * rectangle. The current size comes from the rectangle's diameter end points and the fixed point
 * of the scaling from AreaCenter. The affine result becomes both the input region and the reduced
 * image. An empty input region leaves both unchanged. Clone and the XML methods copy or persist
 * the two target sizes.
 */
using System;
using System.Xml;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.Wpf.MVVM;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
	public class ResizeRegionService : BaseAbstractClassForCommandServices, IResizeRegionService
	{
		public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
		{
			ResizeRegionExecute(command as ResizeRegionImageProcessingCommand, processdata);
		}

		public void ResizeRegionExecute(ResizeRegionImageProcessingCommand command, ImageProcessingData processdata)
		{
			if (command == null || processdata == null)
			{
				return;
			}


			if (!HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion)) {
				// Turns any shape into its smallest enclosing axis-parallel rectangle, so the
				// output is always a rectangle whatever the original shape was.
				using (var regionRectangle = HOperatorSetHelpers.ShapeTrans(processdata.InputRegion, "rectangle1"))
				using (var retVal = HOperatorSetHelpers.DiameterRegion(regionRectangle))
				{
					// A null result skips the resize and leaves both the region and the image
					// untouched.
					if (retVal != null)
					{
						HalconDotNet.HTuple Row1;
						retVal.TryGetValue("row1", out Row1);
						HalconDotNet.HTuple Column1;
						retVal.TryGetValue("col1", out Column1);
						HalconDotNet.HTuple Row2;
						retVal.TryGetValue("row2", out Row2);
						HalconDotNet.HTuple Column2;
						retVal.TryGetValue("col2", out Column2);

						// Sizes are truncated to int; the corner difference plus one gives the
						// extent in pixels, so a region one pixel wide or tall gives 1.
						int ImageWidth = Math.Abs((int)(Column2 - Column1)) + 1;
						int ImageHeight = Math.Abs((int)(Row2 - Row1)) + 1;

						// The rectangle's centre is used as the fixed point, so the resized
						// rectangle stays centred where the old one was.
						using (var retVal2 = HOperatorSetHelpers.AreaCenter(regionRectangle))
						{

							HalconDotNet.HTuple RegionRow;
							retVal2.TryGetValue("row", out RegionRow);
							HalconDotNet.HTuple RegionColumn;
							retVal2.TryGetValue("column", out RegionColumn);

							//Scale factor in width and height
							using (var HomMat2D = HOperatorSetHelpers.HomMat2dScale(command.Height / ImageHeight, command.Width / ImageWidth, RegionRow, RegionColumn))
							{
								// The plus one above keeps both divisors at least 1. For example,
								// a rectangle of 50 rows by 100 columns with Height 100 and Width
								// 50 gets factors 2 and 0.5 and becomes 100 by 50 about the same
								// centre.
								using (var newRegion = HOperatorSetHelpers.AffineTransRegion(regionRectangle, HomMat2D, "nearest_neighbor"))
								{
									// The unreduced image, not the previous reduced one, is
									// restricted to the new rectangle, so the reduced image
									// follows the resized region.
									using (var newImageReduced = HOperatorSetHelpers.ReduceDomain(processdata.UnreducedProcessedImage, newRegion))
									{
										processdata.InputRegion = newRegion;
										processdata.ReducedProcessedImage = newImageReduced;
									}
								}
							}
						}
					}
				}
			}
		}

		public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
		{
			return CloneResizeRegionImageProcessingCommand(command as ResizeRegionImageProcessingCommand);
		}

		/// <summary>
		/// Copies the two target sizes; a null command throws on the first property read.
		/// </summary>
		public ResizeRegionImageProcessingCommand CloneResizeRegionImageProcessingCommand(ResizeRegionImageProcessingCommand command)
		{
			return new ResizeRegionImageProcessingCommand()
			{
				Width = command.Width,
				Height = command.Height
			};
		}

		public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
		{
			ReadXmlResizeRegionImageProcessingCommand(reader, command as ResizeRegionImageProcessingCommand);
		}

		/// <summary>
		/// Reads Width and Height with the invariant culture until the closing
		/// ResizeRegionImageProcessingCommand tag, which it consumes. Absent elements leave their
		/// values unchanged.
		/// </summary>
		public void ReadXmlResizeRegionImageProcessingCommand(XmlReader reader, ResizeRegionImageProcessingCommand command)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element: // The node is an element.
						switch (reader.Name)
						{
							case "Width":
								command.Width = Double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
								break;
							case "Height":
								command.Height = Double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
								break;
						}
						break;
					case XmlNodeType.EndElement: //Display the end of the element.
						if (reader.Name == "ResizeRegionImageProcessingCommand")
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
			WriteXmlResizeRegionImageProcessingCommand(writer, command as ResizeRegionImageProcessingCommand);
		}

		public void WriteXmlResizeRegionImageProcessingCommand(XmlWriter writer, ResizeRegionImageProcessingCommand command)
		{
			writer.WriteStartElement(command.GetType().Name);
			writer.WriteElementString("Width", command.Width.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("Height", command.Height.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}
	}
}
