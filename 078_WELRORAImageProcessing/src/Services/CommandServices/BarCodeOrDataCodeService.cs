/*
 * Finds bar codes or data codes in the reduced processed image and records what was read, both as
 * text on the command and as regions on the processing data. Execute downcasts the generic command
 * and passes it to PreformBarCodeOrDataCode, which crops the image to its domain and calls one of
 * two finders according to IsDataCode. Clone and the XML pair handle only the three search
 * settings; the scanned text is a result and is neither copied nor persisted.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Services.ICommandServices;
using HalconDotNet;
using System.Windows;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
    public class BarCodeOrDataCodeService : BaseAbstractClassForCommandServices, IBarCodeOrDataCodeService
    {
        #region BarCodeOrDataCodeService
        /// <summary>
        /// The clone starts with no ScannedResultString, since only the search settings are copied.
        /// </summary>
        public BarCodeOrDataCodeCommand CloneBarCodeOrDataCodeCommand(BarCodeOrDataCodeCommand command)
        {
            var clone = new BarCodeOrDataCodeCommand()
            {                
                IsDataCode = command.IsDataCode,
                DataCodeType = command.DataCodeType,
                CodeType = command.CodeType
            };
            return clone;
        }
        
        public void PreformBarCodeOrDataCode(BarCodeOrDataCodeCommand command, ImageProcessingData processData)
        {
            if (command == null || processData == null) return;

            // The previous result is cleared first, so a run that finds nothing leaves null
            // instead of stale text from an earlier run.
            command.ScannedResultString = null;
            // Only the reduced image is searched, and the unreduced image is not used; the cropped
            // image is disposed when the block ends.
            using (var imageDomain = HOperatorSetHelpers.CropDomain(processData.ReducedProcessedImage))
            {
                // IsDataCode picks both the finder and the type setting that applies: DataCodeType
                // for data codes, CodeType for bar codes, with the other setting ignored.
                var scannedRegions = command.IsDataCode ? HOperatorSetHelpers.FindDataCode(imageDomain, command.DataCodeType) : HOperatorSetHelpers.FindBarCode(imageDomain, command.CodeType);
                if (scannedRegions != null && scannedRegions.Count > 0)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    // Texts are joined with no separator, so two codes reading AB and 12 give
                    // AB12.
                    foreach (var scanned in scannedRegions)
                    {
                        stringBuilder.Append(scanned.ScannedResultString.ToString());
                    }
                    // Found regions are appended to the existing list rather than replacing it.
                    processData.ScannedRegions.AddRange(scannedRegions);
                    command.ScannedResultString = stringBuilder.ToString();                    
                }
            }
        }
        #endregion BarCodeOrDataCodeService

        #region CloneBarCodeOrDataCode ReadXml & WriteXml

        #region BarCodeOrDataCodeCommand ReadXml & WriteXml

        /// <summary>
        /// Reads child elements until the end tag BarCodeOrDataCodeCommand, consumes it and
        /// returns; unknown elements are skipped, and a malformed IsDataCode throws FormatException
        /// from bool.Parse.
        /// </summary>
        public void ReadXmlBarCodeOrDataCodeCommand(XmlReader reader, BarCodeOrDataCodeCommand command)
        {
            while (reader.Read())
            {

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "IsDataCode":
                                command.IsDataCode = bool.Parse(reader.ReadString());
                                break;                            
                            case "CodeType":
                                command.CodeType = reader.ReadString();
                                break;
                            case "DataCodeType":
                                command.DataCodeType = reader.ReadString();
                                break;                            
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "BarCodeOrDataCodeCommand")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        public void WriteXmlBarCodeOrDataCodeCommand(XmlWriter writer, BarCodeOrDataCodeCommand command)
        {            
            writer.WriteStartElement(command.GetType().Name);
            // String interpolation turns a null type into an empty string, so a null setting is
            // written as an empty element and reads back as empty text.
            writer.WriteElementString("CodeType", $"{command.CodeType}");
            writer.WriteElementString("DataCodeType", $"{command.DataCodeType}");
            writer.WriteElementString("IsDataCode", command.IsDataCode.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        #endregion BarCodeOrDataCodeCommand ReadXml & WriteXml

        #endregion CloneBarCodeOrDataCode ReadXml & WriteXml
        
        #region Override

        public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
        {
            return CloneBarCodeOrDataCodeCommand(command as BarCodeOrDataCodeCommand);
        }

        public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
        {
            PreformBarCodeOrDataCode(command as BarCodeOrDataCodeCommand, processdata);
        }

        public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
        {
            ReadXmlBarCodeOrDataCodeCommand(reader, command as BarCodeOrDataCodeCommand);
        }

        public override void WriteXml(XmlWriter writer, BaseImageProcessingCommand command)
        {
            WriteXmlBarCodeOrDataCodeCommand(writer, command as BarCodeOrDataCodeCommand);
        }
        #endregion Override
    }
}
