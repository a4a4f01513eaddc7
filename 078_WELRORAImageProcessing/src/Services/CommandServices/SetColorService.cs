/*
 * Copies four display colours, for regions, circles, lines and remembered regions, from a command
 * onto ImageProcessingData. It also clones the command and saves it to or loads it from XML.
 * Execute and the Clone, ReadXml and WriteXml overrides cast the base command to
 * SetColorImageProcessingCommand for the typed methods. Colours are written as enum names and read
 * back through CheckColor.
 */
using System;
using System.Xml;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.Wpf.MVVM;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
	public class SetColorService : BaseAbstractClassForCommandServices, ISetColorService
	{
		public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
		{
			SetColorExecute(command as SetColorImageProcessingCommand, processdata);
		}

		public void SetColorExecute(SetColorImageProcessingCommand command, ImageProcessingData processdata)
		{
			if (command == null || processdata == null)
			{
				return;
			}
			// All four colours are set together; this command cannot change just one of them.
			processdata.RegionColor = command.RegionColor;
			processdata.CircleColor = command.CircleColor;
			processdata.LineColor = command.LineColor;
			processdata.RememberedColor = command.RememberedColor;
		}

		public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
		{
			return CloneSetColorImageProcessingCommand(command as SetColorImageProcessingCommand);
		}
		/// <summary>
		/// Copies the four colours; a null command throws on the first property read.
		/// </summary>
		public SetColorImageProcessingCommand CloneSetColorImageProcessingCommand(SetColorImageProcessingCommand command)
		{
			return new SetColorImageProcessingCommand()
			{
				RegionColor = command.RegionColor,
				CircleColor = command.CircleColor,
				LineColor = command.LineColor,
				RememberedColor = command.RememberedColor
			};
		}
		/// <summary>
		/// Enum.Parse is case-sensitive here and throws ArgumentException for a name ENColors does
		/// not define. A numeric string is accepted as a raw value.
		/// </summary>
		private ENColors CheckColor(String colorString)
		{
			return (ENColors)Enum.Parse(typeof(ENColors), colorString);
		}
		public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
		{
			ReadXmlSetColorImageProcessingCommand(reader, command as SetColorImageProcessingCommand);
		}

		/// <summary>
		/// Reads until the closing SetColorImageProcessingCommand tag, which it consumes. An absent
		/// colour element leaves that colour unchanged.
		/// </summary>
		public void ReadXmlSetColorImageProcessingCommand(XmlReader reader, SetColorImageProcessingCommand command)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element: // The node is an element.
						switch (reader.Name)
						{
							case "RegionColor":
								command.RegionColor = CheckColor(reader.ReadString());
								break;
							case "CircleColor":
								command.CircleColor = CheckColor(reader.ReadString());
								break;
							case "LineColor":
								command.LineColor = CheckColor(reader.ReadString());
								break;
							case "RememberedColor":
								command.RememberedColor = CheckColor(reader.ReadString());
								break;
						}
						break;
					case XmlNodeType.EndElement: //Display the end of the element.
						if (reader.Name == "SetColorImageProcessingCommand")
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
			WriteXmlSetColorImageProcessingCommand(writer, command as SetColorImageProcessingCommand);
		}

		/// <summary>
		/// Enum ToString writes each member's name, which CheckColor turns back into the same value
		/// when the file is read.
		/// </summary>
		public void WriteXmlSetColorImageProcessingCommand(XmlWriter writer, SetColorImageProcessingCommand command)
		{
			writer.WriteStartElement(command.GetType().Name);
			writer.WriteElementString("RegionColor", command.RegionColor.ToString());
			writer.WriteElementString("CircleColor", command.CircleColor.ToString());
			writer.WriteElementString("LineColor", command.LineColor.ToString());
			writer.WriteElementString("RememberedColor", command.RememberedColor.ToString());
			writer.WriteEndElement();
		}
	}
}
