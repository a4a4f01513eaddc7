/*
 * Shrinks the current InputRegion by morphological erosion with either a rectangle or a circle,
 * merges the result into one region and stores it back in InputRegion for the next command. Clone
 * and the XML methods copy and persist the four erosion settings. The overrides cast the base
 * command with as before calling the typed methods.
 */
namespace WELRORA.ImageProcessing.Services.CommandServices
{
	using System.Globalization;
	using System.Xml;

	using WELRORA.ImageProcessing.Helpers;
	using WELRORA.ImageProcessing.Models;

	public class ErosionService : BaseAbstractClassForCommandServices, Services.ICommandServices.IErosionService
	{
		public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
		{
			this.ErosionExecute(command as ErosionImageProcessingCommand, processdata);
		}

		public void ErosionExecute(ErosionImageProcessingCommand command, ImageProcessingData processData)
		{
			// A null or mismatched command, missing process data or an empty InputRegion leaves
			// the region unchanged.
			if (command == null || processData == null)
			{
				return;
			}

			if (HalconHelperMethods.IsRegionEmptyCheck(processData?.InputRegion))
			{
				return;
			}

			// Only Rectangle selects the Width by Height element, and every other StructElement
			// value erodes with a circle of Diameter.
			if (command.StructElement == ENStructuringElements.Rectangle)
			{
				using (var erosionWithRectangle = HOperatorSetHelpers.ErosionRectangle(processData.InputRegion, command.Width, command.Height))
				{
					// Union1 combines the eroded parts into a single region before it replaces
					// InputRegion.
					using (var erosionImageWithRec = HOperatorSetHelpers.Union1(erosionWithRectangle))
					{
						processData.InputRegion = erosionImageWithRec;
					}
				}
			}
			else
			{
				using (var erosionWithCircle = HOperatorSetHelpers.ErosionCircle(processData.InputRegion, command.Diameter))
				{
					using (var erosionImageWithCir = HOperatorSetHelpers.Union1(erosionWithCircle))
					{
						processData.InputRegion = erosionImageWithCir;
					}
				}
			}
		}

		public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
		{
			return this.CloneErosionImageProcessingCommand(command as ErosionImageProcessingCommand);
		}

		public ErosionImageProcessingCommand CloneErosionImageProcessingCommand(ErosionImageProcessingCommand command)
		{
			// All four settings are copied whatever StructElement is, so switching the element
			// later keeps the other sizes.
			return new ErosionImageProcessingCommand()
			{
				StructElement = command.StructElement,
				Width = command.Width,
				Height = command.Height,
				Diameter = command.Diameter
			};
		}

		public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
		{
			this.ReadXmlErosionImageProcessingCommand(reader, command as ErosionImageProcessingCommand);
		}

		/// <summary>
		/// Stops at the end tag named ErosionImageProcessingCommand and consumes it. Unknown
		/// elements are ignored, and absent ones keep the command's current values.
		/// </summary>
		public void ReadXmlErosionImageProcessingCommand(XmlReader reader, ErosionImageProcessingCommand command)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						switch (reader.Name)
						{
							case "StructElement":
								// Enum.Parse throws when the text is neither a name nor a number
								// of ENStructuringElements.
								command.StructElement = (ENStructuringElements)System.Enum.Parse(typeof(ENStructuringElements), reader.ReadString());
								break;
							case "Width":
								command.Width = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "Height":
								command.Height = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "Diameter":
								command.Diameter = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							default:
								break;
						}

						break;
					case XmlNodeType.EndElement:
						if (reader.Name == "ErosionImageProcessingCommand")
						{
							reader.ReadEndElement();
							return;
						}

						break;
					default:
						break;
				}
			}
		}

		public override void WriteXml(XmlWriter writer, BaseImageProcessingCommand command)
		{
			this.WriteXmlErosionImageProcessingCommand(writer, command as ErosionImageProcessingCommand);
		}

		public void WriteXmlErosionImageProcessingCommand(XmlWriter writer, ErosionImageProcessingCommand command)
		{
			writer.WriteStartElement(command.GetType().Name);

			writer.WriteElementString("StructElement", command.StructElement.ToString());
			// The R format writes doubles so that they parse back to the same value under the
			// invariant culture.
			writer.WriteElementString("Width", command.Width.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("Height", command.Height.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("Diameter", command.Diameter.ToString("R", CultureInfo.InvariantCulture));

			writer.WriteEndElement();
		}
	}
}
