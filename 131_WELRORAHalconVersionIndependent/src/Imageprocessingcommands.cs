/*
 * Two image processing steps built on the same pattern. Each has change-notifying settings, a
 * GetUserControl that returns a new WPF editor, and a HandleImageProcessingCommand that logs
 * through Utils.ReportProgress and passes the instance to the Halcon executor. Each also has
 * Clone, plus XML reading and writing inside an element named after the class. One step picks a
 * single channel of a color space or a grayscale mode. The other holds the mode, contrast, theta
 * and iteration count for anisotropic diffusion, and its setters refuse values out of range.
 */
using System;
using System.Linq;
using System.Text;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

using WELRORA.Halcon.VersionIndependent.ViewModels;

using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Globalization;

namespace WELRORA.Halcon.VersionIndependent
{
    public class AccessChannelImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// Starts as rgb. The setter accepts any string without checking it against known color
        /// spaces.
        /// </summary>
        private string _colorSpace = "rgb";

        /// <summary>
        /// Correct number of channel.
        /// </summary>
        /// <remarks>
        /// For color channels: Red = 0, Green = 1, Blue = 2
        /// For hue, saturation, intensity color spaces: 0 ... channel 1, 1 ... channel 2, 2 ... channel 3.
        /// </remarks>
        private int _channelNr;
        /// <summary>
        /// No range check here, so any int is kept.
        /// </summary>
        public int ChannelNr
        {
            get { return _channelNr; }
            set { if (_channelNr != value)  { _channelNr = value; OnPropertyChanged(nameof(ChannelNr)); } }
        }

        private bool _bwMode;
        /// <summary>
        /// When true, ToString reports only the grayscale flag and leaves out ColorSpace and
        /// ChannelNr.
        /// </summary>
        public bool BWMode
        {
            get { return _bwMode; }
            set { if (_bwMode != value) { _bwMode = value; OnPropertyChanged(nameof(BWMode)); } }
        }

        /// <summary>
        /// Color channel (rgb, hsv, hsi, cie, yuv)
        /// </summary>
        public string ColorSpace
        {
            get { return _colorSpace; }
            set { if (_colorSpace != value) { _colorSpace = value; OnPropertyChanged(nameof(ColorSpace)); } }
        }


        public System.Windows.UIElement GetUserControl()
        {
            // This editor goes through a ViewModelAccessChannel that wraps the command, and the
            // view gets that view model as its DataContext rather than the command itself.
            ViewModelAccessChannel vm = new ViewModelAccessChannel(this);

            return new Views.ViewAccessChannel() { DataContext = vm };
        }

        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService  drawservice)
        {
            // Logs the settings text first, then runs the channel access on idprocessData through
            // the executor from HalconVersionIndependent.
            Utils.ReportProgress(string.Format("Execute Access channel: {0}", this.ToString()));

            HalconVersionIndependent.GetHalconExecuteImageProcessing().AccessChannelExecute(this, idprocessData);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (BWMode)
                sb.Append(string.Format("AccessChannelImageProcessingCommand, gray scale image {0}", this.BWMode));
            else
            {
                sb.Append("AccessChannelImageProcessingCommand, color space = " + ColorSpace + ", ");

                sb.Append(string.Format("color space = {0}", this.ChannelNr));
            }

            return sb.ToString();
        }


        /// <summary>
        /// Copies the channel number, the grayscale flag and the color space into a new instance.
        /// </summary>
        public IImageProcessingCommand Clone()
        {
            AccessChannelImageProcessingCommand icmd = new AccessChannelImageProcessingCommand()
            {
               ChannelNr = this.ChannelNr,
               BWMode= this.BWMode,
               ColorSpace=this.ColorSpace
            };

            return icmd;
        }

        #region XML serialization

            public override void ReadXml(XmlReader reader)
            {
                // Walks node by node until the AccessChannelImageProcessingCommand end tag. The
                // children's end tags pass because their names differ, and ReadEndElement moves
                // past the closing tag before the method returns.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                // Holds an ENColorChannel name whose numeric enum value becomes
                                // ChannelNr. If both Channel and ChannelNr appear, whichever comes
                                // later in the XML wins.
                                case "Channel":
                                    // enum ColorChannel  // Deprecated
                                    ENColorChannel ecc = (ENColorChannel)Enum.Parse(typeof(ENColorChannel), reader.ReadString());
                                    ChannelNr = (int)ecc;
                                    break;
                                case "ChannelNr": ChannelNr = int.Parse(reader.ReadString()); break;
                                // For an empty element, ReadString returns an empty string, which
                                // then replaces the rgb default.
                                case "ColorSpace": ColorSpace = reader.ReadString(); break;
                                case "BWMode":
                                    BWMode = bool.Parse(reader.ReadString());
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
                writer.WriteStartElement(this.GetType().Name);
                // Only ChannelNr is written, never a Channel element, so files written here use
                // the numeric form.
                writer.WriteElementString("ChannelNr", this.ChannelNr.ToString());
                writer.WriteElementString("BWMode", this.BWMode.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("ColorSpace", this.ColorSpace);
                writer.WriteEndElement();
            }

        #endregion

    }

    public class AnisotropicDiffusionImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// Defaults are weickert mode, contrast 5, theta 1 and 10 iterations. The setters refuse a
        /// contrast or theta of 0 or less and fewer than 1 iteration, and keep the old value
        /// instead.
        /// </summary>
        private ENAnisotropicMode _mode = ENAnisotropicMode.weickert;
        public ENAnisotropicMode Mode
        {
            get { return _mode; }
            set { if (this._mode != value) { this._mode = value; OnPropertyChanged(nameof(Mode)); } }
        }

        private double _contrast = 5.0;
        public double Contrast
        {
            get { return _contrast; }
            set { if (this._contrast != value && value > 0) { this._contrast = value; OnPropertyChanged(nameof(Contrast)); } }
        }

        private double _theta = 1.0;
        public double Theta
        {
            get { return _theta; }
            set { if (this._theta != value && value >0 ) { this._theta = value; OnPropertyChanged(nameof(Theta)); } }
        }

        private int _iterations = 10;   // we offer integer value
        public int Iterations
        {
            get { return _iterations; }
            set { if (this._iterations != value && value >=1 ) { this._iterations = value; OnPropertyChanged(nameof(Iterations)); } }
        }

        public System.Windows.UIElement GetUserControl()
        {
            ImageProcessingCommandUserInterfaces.UserControlAnisotropicDiffusion ip = new ImageProcessingCommandUserInterfaces.UserControlAnisotropicDiffusion() { DataContext = this };

            return ip;
        }

        /// <summary>
        /// Doubles are formatted in the current culture here, while WriteXml uses invariant
        /// culture.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format("Mode={0}", this.Mode));
            sb.Append(string.Format("Contrast={0}", this.Contrast));
            sb.Append(string.Format("Theta={0}", this.Theta));
            sb.Append(string.Format("Iterations={0}", this.Iterations));

            return sb.ToString();
        }

        #region IImageProcessingCommand Members

        /// <summary>
        /// Copies the four settings; the setters accept them because the source already meets their
        /// bounds.
        /// </summary>
        public IImageProcessingCommand  Clone()
        {
            AnisotropicDiffusionImageProcessingCommand icmd = new AnisotropicDiffusionImageProcessingCommand()
            {
                Mode = this.Mode,
                Contrast = this.Contrast,
                Theta = this.Theta,
                Iterations = this.Iterations
            };

            return icmd;
        }

        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData , IViewAreaDrawService drawservice)
        {
            Utils.ReportProgress(string.Format("Execute Anisotropic diffusion to image: {0}", this.ToString()));

            HalconVersionIndependent.GetHalconExecuteImageProcessing().AnsitropicDiffusionExecute(this, idprocessData);
        }

        #endregion

        #region XML serialization

            public override void ReadXml(XmlReader reader)
            {
                // A value its setter rejects, such as Iterations 0 or Contrast -1 in the file, is
                // dropped without error and the previous value stays.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "Mode":
                                    // Enum.Parse throws ArgumentException for a name outside
                                    // ENAnisotropicMode, which ends the read with that exception.
                                    Mode = (ENAnisotropicMode)Enum.Parse(typeof(ENAnisotropicMode), reader.ReadString());
                                    break;
                                case "Contrast":
                                    Contrast = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "Theta":
                                    Theta = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "Iterations":
                                    // int.Parse uses the current culture, while WriteXml writes
                                    // Iterations in invariant culture; plain digits read the same
                                    // either way.
                                    Iterations = int.Parse(reader.ReadString());
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (reader.Name == "AnisotropicDiffusionImageProcessingCommand")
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
                writer.WriteStartElement(this.GetType().Name);
                writer.WriteElementString("Mode", this.Mode.ToString());
                // Invariant culture keeps the decimal point a dot, which matches the invariant
                // parse in ReadXml.
                writer.WriteElementString("Contrast", this.Contrast.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("Theta", this.Theta.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("Iterations", this.Iterations.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

        #endregion

    }
}
