/*
 * Pipeline step that inverts either the processed image or the current input region, with XML
 * reading, writing and cloning for its two boolean settings. In image mode the reduced and
 * unreduced processed images are both replaced by inverted versions. In region mode the input
 * region is replaced by the Difference of the unreduced image and that region, and is optionally
 * intersected with the most recently remembered region.
 */
using System.Globalization;
using System.Linq;
using System.Xml;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
	public class InvertRegionOrImageService : BaseAbstractClassForCommandServices, IInvertRegionOrImageService
	{
		/// <summary>
		/// The as cast turns a command of another type into null, which InvertRegionOrImageExecute
		/// ignores.
		/// </summary>
		public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
		{
			InvertRegionOrImageExecute(command as InvertRegionOrImageImageProcessingCommand, processdata);
		}

		public void InvertRegionOrImageExecute(InvertRegionOrImageImageProcessingCommand command, ImageProcessingData processdata)
		{
			if (command == null || processdata == null)
			{
				return;
			}

			// Both processed images are inverted, so the reduced and unreduced versions stay in
			// the same state.
			if (command.Image)
			{
				using (var invertedImage = HOperatorSetHelpers.InvertImage(processdata.ReducedProcessedImage))
				{
					processdata.ReducedProcessedImage = invertedImage;
				}

				using (var invertedImage = HOperatorSetHelpers.InvertImage(processdata.UnreducedProcessedImage))
				{
					processdata.UnreducedProcessedImage = invertedImage;
				}
			}
			else
			{
				// An empty input region leaves processdata unchanged.
				if (!HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
				{
					using (var invertedRegion = HOperatorSetHelpers.Difference(processdata.UnreducedProcessedImage, processdata.InputRegion))
					{
						// With UseCurrentlyRememberedRegion set, the result is intersected with
						// the last remembered region if one exists and is non-empty; for
						// remembered regions [A, B] the result is the intersection with B.
						// Otherwise the plain inverted region is used.
						if (command.UseCurrentlyRememberedRegion)
						{
							if (processdata.RememberedRegions != null)
							{
								var lastRGns = processdata.RememberedRegions.LastOrDefault()?.Region;
								if (!HalconHelperMethods.IsRegionEmptyCheck(lastRGns))
								{
									using (var intersection = HOperatorSetHelpers.Intersection(lastRGns, invertedRegion))
									{
										processdata.InputRegion = intersection;
										return;
									}
								}
								processdata.InputRegion = invertedRegion;
								return;
							}

							processdata.InputRegion = invertedRegion;
							return;
						}
						processdata.InputRegion = invertedRegion;
					}
				}
			}
		}

		public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
		{
			ReadXmlInvertRegionOrImageImageProcessingCommand(reader, command as InvertRegionOrImageImageProcessingCommand);
		}

		/// <summary>
		/// Reads child elements until its own end element; unknown children are ignored. bool.Parse
		/// accepts "True" or "False" in any case and throws FormatException for any other text.
		/// </summary>
		public void ReadXmlInvertRegionOrImageImageProcessingCommand(XmlReader reader, InvertRegionOrImageImageProcessingCommand command)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (reader.Name)
                            {
                                case nameof(InvertRegionOrImageImageProcessingCommand.Image):
                                    command.Image = bool.Parse(reader.ReadString());
                                    break;
                                case nameof(InvertRegionOrImageImageProcessingCommand.UseCurrentlyRememberedRegion):
                                    command.UseCurrentlyRememberedRegion = bool.Parse(reader.ReadString());
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Consumes its own end element and returns, so the outer program reader
                        // carries on after this command.
                        if (reader.Name == nameof(InvertRegionOrImageImageProcessingCommand))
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
            WriteXmlInvertRegionOrImageImageProcessingCommand(writer, command as InvertRegionOrImageImageProcessingCommand);
        }

        /// <summary>
        /// The element is named by the command's runtime type name, the same key the program reader
        /// uses to find this service. Flags are written with the invariant culture as "True" or
        /// "False", which bool.Parse reads back.
        /// </summary>
        public void WriteXmlInvertRegionOrImageImageProcessingCommand(XmlWriter writer, InvertRegionOrImageImageProcessingCommand command)
        {
            var type = command.GetType();
            writer.WriteStartElement(type.Name);
            writer.WriteElementString(nameof(InvertRegionOrImageImageProcessingCommand.Image), command.Image.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(InvertRegionOrImageImageProcessingCommand.UseCurrentlyRememberedRegion), command.UseCurrentlyRememberedRegion.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
        {
            return CloneInvertRegionOrImageImageProcessingCommand(command as InvertRegionOrImageImageProcessingCommand);
        }

        /// <summary>
        /// Returns a new command that carries both flags of the given one.
        /// </summary>
        public InvertRegionOrImageImageProcessingCommand CloneInvertRegionOrImageImageProcessingCommand(InvertRegionOrImageImageProcessingCommand command)
        {
            return new InvertRegionOrImageImageProcessingCommand()
            {
                Image = command.Image,
                UseCurrentlyRememberedRegion = command.UseCurrentlyRememberedRegion
            };
        }
    }
}
