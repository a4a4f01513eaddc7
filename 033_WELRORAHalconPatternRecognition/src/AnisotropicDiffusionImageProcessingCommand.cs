/*
 * Smooths the working images with HALCON's anisotropic diffusion as one step of an image
 * processing pipeline. Mode, Contrast, Theta and Iterations are bindable properties, and their
 * setters silently reject values that are out of range. HandleImageProcessingCommand passes these
 * settings unchanged to the operator, once for the reduced image and once for the unreduced image.
 * ReadXml assigns stored values through the same setters, so loaded settings face the same range
 * checks as values typed into the control from GetUserControl.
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
    public class AnisotropicDiffusionImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// These defaults make the command usable before anything is loaded: weickert mode,
        /// contrast 5.0, theta 1.0 and 10 iterations.
        /// </summary>
        private ENAnisotropicMode _mode = ENAnisotropicMode.weickert;
        private double _contrast = 5.0;
        private double _theta = 1.0;
        private int _iterations = 10;
        private ENListeningModes _listenMode;

        public ENAnisotropicMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (this._mode != value)
                {
                    this._mode = value;
                    OnPropertyChanged("Mode");
                }
            }

        }

        public double Contrast
        {
            get
            {
                return _contrast;
            }
            set
            {
                // A value of zero or below is dropped and the old value stays; for example,
                // setting 0 or -2 leaves Contrast at 5.0. Theta follows the same rule.
                if (this._contrast != value && value > 0)
                {
                    this._contrast = value;
                    OnPropertyChanged("Contrast");
                }
            }
        }

        public double Theta
        {
            get
            {
                return _theta;
            }
            set
            {
                if (this._theta != value && value > 0)
                {
                    this._theta = value;
                    OnPropertyChanged("Theta");
                }
            }
        }

        public int Iterations
        {
            get
            {
                return _iterations;
            }
            set
            {
                // At least one iteration is required. Setting 0 or a negative number keeps the
                // previous count.
                if (this._iterations != value && value >= 1)
                {
                    this._iterations = value;
                    OnPropertyChanged("Iterations");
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
            return new ImageProcessingCommandUserInterfaces.UserControlAnisotropicDiffusion() { DataContext = this };
        }

        #region IImageProcessingCommand
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The four settings are appended one after another with no separator; the defaults
            // give Mode=weickertContrast=5Theta=1Iterations=10.
            sb.Append(string.Format("Mode={0}", Mode));
            sb.Append(string.Format("Contrast={0}", Contrast));
            sb.Append(string.Format("Theta={0}", Theta));
            sb.Append(string.Format("Iterations={0}", Iterations));

            return sb.ToString();
        }

        public IImageProcessingCommand Clone()
        {
            // Each value goes through its setter, and every source value has already passed the
            // same checks, so the copy holds identical filter settings.
            return new AnisotropicDiffusionImageProcessingCommand()
            {
                Mode = this.Mode
                    ,
                Contrast = this.Contrast
                    ,
                Theta = this.Theta
                    ,
                Iterations = this.Iterations
            };
        }

        public override void HandleImageProcessingCommand(ImageProcessingData processData, HalconViewAreaDrawService service)
        {
            Utils.ReportProgress("Execute Anisotropic diffusion to image: " + ToString());

            HObject output;
            // Mode is passed by its enum member name, so those names must be mode strings that the
            // HALCON operator accepts.
            HOperatorSet.AnisotropicDiffusion(processData.ReducedProcessedImage, out output, Mode.ToString(), Contrast, Theta, Iterations);
            HObject output2;
            HOperatorSet.AnisotropicDiffusion(processData.UnreducedProcessedImage, out output2, Mode.ToString(), Contrast, Theta, Iterations);


            // Both images are filtered with identical parameters, which keeps the reduced and
            // unreduced versions comparable for later steps.
            processData.ReducedProcessedImage = output;
            processData.UnreducedProcessedImage = output2;
        }
        #endregion
        #region  Read and write Xml

        /// <summary>
        /// Reads child elements in any order until the end tag named
        /// AnisotropicDiffusionImageProcessingCommand. Contrast and Theta are parsed with the
        /// invariant culture to match WriteXml. A stored value that a setter rejects, such as
        /// Iterations 0, leaves the current value in place. A missing element also leaves the
        /// current value untouched.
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
                            case "Mode":
                                this.Mode = (ENAnisotropicMode)Enum.Parse(typeof(ENAnisotropicMode), reader.ReadString());
                                break;
                            case "Contrast":
                                this.Contrast = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "Theta":
                                this.Theta = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "Iterations":
                                // int.Parse uses the current culture here, while WriteXml formats
                                // Iterations with the invariant culture. A plain positive integer
                                // reads the same either way.
                                this.Iterations = int.Parse(reader.ReadString());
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
            // The wrapping element is named after the runtime type. This is the same name ReadXml
            // waits for as its closing tag.
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("Mode", this.Mode.ToString());
            writer.WriteElementString("Contrast", this.Contrast.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Theta", this.Theta.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Iterations", this.Iterations.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        #endregion
    }
}
