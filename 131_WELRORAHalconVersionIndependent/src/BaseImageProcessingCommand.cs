using WELRORA.UtilsManaged45;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WELRORA.Halcon.VersionIndependent
{
    /// <summary>
    /// Common base of all commands. It provides change notification and the XML hooks that each
    /// derived command overrides.
    /// </summary>
    public class BaseImageProcessingCommand : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {
        private ENListeningModes _listenMode;

        public ENListeningModes ListenMode
        {
            get { return _listenMode; }
            set { if (_listenMode != value) { _listenMode = value; OnPropertyChanged(nameof(ListenMode)); } }
        }

        public const string GenericRootElementName = "ImagingProcessingCommand";
        public const string GenericRootElementListName = "ImagingProcessingList";

        /// <summary>
        /// The default does nothing, so a command that does not override it is skipped when run.
        /// </summary>
        public virtual void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
        }

        public virtual string GetBrightnessInformation(object area, object region)
        {
            // Returns null when no engine implementation is available, rather than throwing.
            return HalconVersionIndependent.GetHalconExecuteImageProcessing()?.GetBaseBrightnessInformation(area, region);
        }

            #region IXmlSerializable memebers

                // Part of the Xml serializability interface; BaseImageProcessingCommand is the base class of all image processing commands
                public XmlSchema GetSchema()
                {
                    // Returning null is the expected value for IXmlSerializable implementations.
                    return null;
                }

                /// <summary>
                /// Each derived class needs to override ReadXml and WriteXml methods.
                /// </summary>
                /// <remarks>
                /// A derived class reads its elements until it reaches its own end element.
                /// </remarks>
                public virtual void ReadXml(XmlReader reader)
                {
                }

                /// <summary>
                /// Each derived class should override ReadXml and WriteXML methods (with the minimal implementation, that they write and read root/END element).
                /// 
                /// Also, each derived class should override ToString method.
                /// </summary>
                public virtual void WriteXml(XmlWriter writer)
                {
                }

                #endregion

    }
}
