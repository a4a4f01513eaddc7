/*
 * Converts the working images of a processing pipeline either to grayscale or to one colour
 * channel. HandleImageProcessingCommand takes the channel count from the reduced image. It then
 * applies the same HALCON operator to the reduced image and to the unreduced image, so the two
 * images stay in the same colour format. The settings are bindable properties edited through the
 * control that GetUserControl returns. ReadXml and WriteXml store Channel and BWMode inside an
 * element named after the class.
 */
using HalconDotNet;
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;
using WELRORA.UtilsManaged;
using WELRORA.Halcon.PatternRecognition.Services;

namespace WELRORA.Halcon.PatternRecognition
{
    public class AccessChannelImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// The enum's integer value is handed to HALCON as the channel index. ENColorChannel.All
        /// means no channel is extracted.
        /// </summary>
        private ENColorChannel _channel;
        private bool _bwMode = false;
        private ENListeningModes _listenMode;


        public ENColorChannel Channel
        {
            get
            {
                return _channel;
            }
            set
            {
                // Like the other setters, this one raises the change notification only when the
                // value really differs, so assigning the current value fires no event.
                if (this._channel != value)
                {
                    this._channel = value;
                    OnPropertyChanged("Channel");
                }
            }
        }

        public bool BWMode
        {
            get
            {
                return _bwMode;
            }
            set
            {
                if (this._bwMode != value)
                {
                    this._bwMode = value;
                    OnPropertyChanged("BWMode");
                }
            }
        }

        public ENListeningModes ListenMode
        {
            get
            {
                return _listenMode;
            }
            set
            {
                if (this._listenMode != value)
                {
                    this._listenMode = value;
                    OnPropertyChanged("ListenMode");
                }
            }
        }
        public UIElement GetUserControl()
        {
            return new ImageProcessingCommandUserInterfaces.UserControlAccessChannel() { DataContext = this };
        }

        #region IImageProcessingCommand
        public override void HandleImageProcessingCommand(ImageProcessingData processData, HalconViewAreaDrawService service)
        {
            Utils.ReportProgress("Execute Access channel: " + ToString());
            HTuple channelsOutput;
            // The count is taken from the reduced image only and decides the branch for both
            // images. A single-channel image matches neither branch and passes through unchanged.
            HOperatorSet.CountChannels(processData.ReducedProcessedImage, out channelsOutput);

            // Grayscale takes priority. When BWMode is set, Channel is ignored and the method
            // returns right after the conversion.
            if (BWMode && channelsOutput > 1)
            {
                HObject output;
                HOperatorSet.Rgb1ToGray(processData.ReducedProcessedImage, out output);
                processData.ReducedProcessedImage = output;

                HOperatorSet.Rgb1ToGray(processData.UnreducedProcessedImage, out output);
                processData.UnreducedProcessedImage = output;

                return;
            }
            else if (Channel != ENColorChannel.All && channelsOutput > 1)
            {
                HObject output;
                // The enum is cast to int and passed straight through as the channel to extract.
                HOperatorSet.AccessChannel(processData.ReducedProcessedImage, out output, (int)Channel);
                processData.ReducedProcessedImage = output;

                HOperatorSet.AccessChannel(processData.UnreducedProcessedImage, out output, (int)Channel);
                processData.UnreducedProcessedImage = output;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (BWMode)
            {
                sb.Append(string.Format("Grayscale image={0}", BWMode));
            }
            else
            {
                sb.Append(string.Format("Color channel={0}", Channel));
            }

            return sb.ToString();
        }

        public IImageProcessingCommand Clone()
        {
            return new AccessChannelImageProcessingCommand() { Channel = this.Channel, BWMode = this.BWMode };
        }
        #endregion

        #region  Read and write Xml

        /// <summary>
        /// Walks the child elements until it reaches the end tag named after this class. It
        /// consumes that end tag, so the caller's reader is left just past this command. Unknown
        /// elements are skipped. Enum.Parse throws on an unknown channel name, and bool.Parse
        /// throws on text that is not a boolean.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "Channel":
                                this.Channel = (ENColorChannel)Enum.Parse(typeof(ENColorChannel), reader.ReadString());
                                break;
                            case "BWMode":
                                this.BWMode = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "AccessChannelImageProcessingCommand")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }

        }

        public override void WriteXml(XmlWriter writer)
        {
            // The element name comes from the runtime type. ReadXml waits for an end tag with
            // exactly this name, so reading and writing must use the same class name.
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("Channel", this.Channel.ToString());
            writer.WriteElementString("BWMode", this.BWMode.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        #endregion
    }
}
