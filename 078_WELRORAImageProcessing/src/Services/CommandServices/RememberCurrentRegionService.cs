/*
 * Stores the pipeline's current input region under the command's label and Guid by handing both to
 * ImageProcessingData. Execute and the Clone, ReadXml and WriteXml overrides cast the base command
 * to RememberNewCurrentRegionImageProcessingCommand and pass it to the typed methods. A command of
 * another type becomes null, which only Execute checks for.
 */
using System;
using System.Xml;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.Wpf.MVVM;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
	public class RememberCurrentRegionService : BaseAbstractClassForCommandServices, IRememberCurrentRegionService
	{
		public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
		{
			RememberNewCurrentRegionExecute(command as RememberNewCurrentRegionImageProcessingCommand, processdata);
		}

		public void RememberNewCurrentRegionExecute(RememberNewCurrentRegionImageProcessingCommand command, ImageProcessingData processdata)
		{
			if (command == null || processdata == null)
			{
				return;
			}
			// Label and Guid are passed as stored on the command; ImageProcessingData does the
			// remembering itself.
			processdata.AddCurrentInputRegionToRememberedRegions(command.Label, command.Guid);
		}

		public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
		{
			return CloneRememberNewCurrentRegionImageProcessingCommand(command as RememberNewCurrentRegionImageProcessingCommand);
		}

		/// <summary>
		/// Only Label is set on the new command; Guid is not assigned here.
		/// </summary>
		public RememberNewCurrentRegionImageProcessingCommand CloneRememberNewCurrentRegionImageProcessingCommand(RememberNewCurrentRegionImageProcessingCommand command)
		{
			return new RememberNewCurrentRegionImageProcessingCommand()
			{
				Label = command.Label
			};
		}

		public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
		{
			ReadXmlRememberNewCurrentRegionImageProcessingCommand(reader, command as RememberNewCurrentRegionImageProcessingCommand);
		}

		/// <summary>
		/// Reading stops at the closing RememberNewCurrentRegionImageProcessingCommand tag, which
		/// is consumed. Guid.Parse throws on text that is not a Guid, and an absent element leaves
		/// its property unchanged.
		/// </summary>
		public void ReadXmlRememberNewCurrentRegionImageProcessingCommand(XmlReader reader, RememberNewCurrentRegionImageProcessingCommand command)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element: // The node is an element.
						switch (reader.Name)
						{
							case "Label":
								command.Label = reader.ReadString();
								break;
							case "Guid":
								command.Guid = Guid.Parse(reader.ReadString());
								break;
						}
						break;
					case XmlNodeType.EndElement: //Display the end of the element.
						if (reader.Name == "RememberNewCurrentRegionImageProcessingCommand")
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
			WriteXmlRememberNewCurrentRegionImageProcessingCommand(writer, command as RememberNewCurrentRegionImageProcessingCommand);
		}

		public void WriteXmlRememberNewCurrentRegionImageProcessingCommand(XmlWriter writer, RememberNewCurrentRegionImageProcessingCommand command)
		{
			writer.WriteStartElement(command.GetType().Name);
			writer.WriteElementString("Label", command.Label);
			// Guid.ToString gives the hyphenated form, which Guid.Parse in ReadXml reads back.
			writer.WriteElementString("Guid", command.Guid.ToString());
			writer.WriteEndElement();
		}
	}
}
