/*
 * Fills holes in the current InputRegion and stores the result back as InputRegion. It fills
 * either all holes or only holes whose chosen shape feature falls between Min and Max. Clone and
 * the XML methods copy and persist the four fill settings. The overrides pass the base command
 * through as, so a command of another type does nothing in Execute.
 */
namespace WELRORA.ImageProcessing.Services.CommandServices
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Xml;

	using WELRORA.ImageProcessing.Generics;
	using WELRORA.ImageProcessing.Helpers;
	using WELRORA.ImageProcessing.Models;

	public class FillUpShapeService : BaseAbstractClassForCommandServices, Services.ICommandServices.IFillUpShapeService
	{
		public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
		{
			this.FillUpShapeExecute(command as FillUpShapeImageProcessingCommand, processdata);
		}

		public void FillUpShapeExecute(FillUpShapeImageProcessingCommand command, ImageProcessingData processdata)
		{
			if (command == null || processdata == null)
			{
				return;
			}

			// With no command, no process data or an empty region, InputRegion stays as it was.
			if (HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
			{
				return;
			}

			// When FillWithShape is true, Feature's enum name is passed as the feature to test, so
			// with Min 0 and Max 100 only holes whose feature value lies between 0 and 100 are
			// filled.
			if (command.FillWithShape)
			{
				using (var fillUpShapeRegion = HOperatorSetHelpers.FillUpShape(processdata.InputRegion, command.Feature.ToString(), command.Min, command.Max))
				{
					processdata.InputRegion = fillUpShapeRegion;
				}
			}
			else
			{
				// Otherwise every hole is filled, and Min, Max and Feature are not used.
				using (var fillUpRegion1 = HOperatorSetHelpers.FillUp(processdata.InputRegion))
				{
					processdata.InputRegion = fillUpRegion1;
				}
			}
		}

		public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
		{
			return this.CloneFillUpShapeImageProcessingCommand(command as FillUpShapeImageProcessingCommand);
		}

		public FillUpShapeImageProcessingCommand CloneFillUpShapeImageProcessingCommand(FillUpShapeImageProcessingCommand command)
		{
			// Copies all four settings even when FillWithShape is false, so the feature range
			// survives switching the mode back on.
			return new FillUpShapeImageProcessingCommand() { FillWithShape = command.FillWithShape, Feature = command.Feature, Min = command.Min, Max = command.Max };
		}

		public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
		{
			this.ReadXmlFillUpShapeImageProcessingCommand(reader, command as FillUpShapeImageProcessingCommand);
		}

		/// <summary>
		/// Reads until the end tag named FillUpShapeImageProcessingCommand and consumes it.
		/// Unrecognised elements are skipped, and missing ones leave existing values. bool.Parse
		/// accepts True or False in any letter case.
		/// </summary>
		public void ReadXmlFillUpShapeImageProcessingCommand(XmlReader reader, FillUpShapeImageProcessingCommand command)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						switch (reader.Name)
						{
							case "FillWithShape":
								command.FillWithShape = bool.Parse(reader.ReadString());
								break;
							case "Feature":
								command.Feature = (ENFeatures)System.Enum.Parse(typeof(ENFeatures), reader.ReadString());
								break;
							case "Min":
								command.Min = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "Max":
								command.Max = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							default:
								break;
						}

						break;
					case XmlNodeType.EndElement:
						if (reader.Name == "FillUpShapeImageProcessingCommand")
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
			this.WriteXmlFillUpShapeImageProcessingCommand(writer, command as FillUpShapeImageProcessingCommand);
		}

		public void WriteXmlFillUpShapeImageProcessingCommand(XmlWriter writer, FillUpShapeImageProcessingCommand command)
		{
			writer.WriteStartElement(command.GetType().Name);

			// Element names come from nameof, so renaming a property changes the written tag while
			// the reader still looks for the old literal name.
			writer.WriteElementString(nameof(command.FillWithShape), command.FillWithShape.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(nameof(command.Feature), command.Feature.ToString());
			writer.WriteElementString(nameof(command.Min), command.Min.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString(nameof(command.Max), command.Max.ToString("R", CultureInfo.InvariantCulture));

			writer.WriteEndElement();
		}
	}
}
