/*
 * Defines the contract each command service implements: run a command on processing data, read and
 * write its XML, and clone it, with every method receiving the command as its base type.
 */
using WELRORA.ImageProcessing.Models;
using System.Xml.Serialization;
using System.Xml;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
    public abstract class BaseAbstractClassForCommandServices
    {
        public abstract void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata);

        public abstract void ReadXml(XmlReader reader, BaseImageProcessingCommand command);

        public abstract void WriteXml(XmlWriter writer, BaseImageProcessingCommand command);

        public abstract BaseImageProcessingCommand Clone(BaseImageProcessingCommand command);
    }
}
