/*
 * Wraps the library's fiducial registration object as an IFiducialRecognitionApi with bindable
 * properties. SetFiducial overloads hand a template image, together with the current rotation
 * range, step and level count, to the internal overload that calls the library. GetFiducial then
 * searches a bitmap and turns the raw score into a certainty measured against
 * RecognitionThreshold. The five search parameters round-trip through compressed XML via
 * GetFiducialRecognitionParameters and SetFiducial(byte[], byte[]), and they also define equality
 * and hashing. Library calls in registration and search are serialized by one private lock, and
 * library failures there clear ValidFiducialSet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.BridgeInterfaces;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using XmlWriter = System.Xml.XmlWriter;

namespace WELRORA.Syvelia
{
    /// <summary>
    /// The base class supplies OnPropertyChanged; most setters below call it only when the value
    /// actually changes, so bindings are not refreshed for repeated identical assignments.
    /// </summary>
    public class FiducialRecognitionApiImplWithSyvelia : SimpleINotifyPropertyChangedImplementation, IFiducialRecognitionApi, INotifyPropertyChanged, IXmlSerializable, IEquatable<FiducialRecognitionApiImplWithSyvelia>
    {
        /// <summary>
        /// Library registration object created in the constructor; it holds the current template
        /// and is only called while syncObject is held.
        /// </summary>
        private global::Syvelia.CV.SyveliaFiducialRegistration mforeg;
        /// <summary>
        /// Set by ScoreToFraction on each public GetFiducial call: a message when the score is
        /// below the threshold, null otherwise.
        /// </summary>
        private string _reasonOfFailure;

        #region Properties

        private const bool compress = true;

        private ImageSource _fiducialImageSource;
        /// <summary>
        /// Display form of the template; it is assigned from queued work after a template is
        /// stored, not directly inside the SetFiducial call.
        /// </summary>
        public ImageSource FiducialImageSource
        {
            get { return _fiducialImageSource; }
            private set
            {
                _fiducialImageSource = value;
                OnPropertyChanged("FiducialImageSource");
            }
        }

        public string TypeName { get { return GetType().Name; } }

        public string FiducialTypeName
        {
            get { return "Default fiducial recognition"; }
        }

        #region FiducialByteArray
        private byte[] _fiducialByteArray;
        /// <summary>
        /// Encoded template image, either the bytes passed in or the encoding produced from the
        /// bitmap; FiducialImageSource is built from it.
        /// </summary>
        public byte[] FiducialByteArray
        {
            get { return _fiducialByteArray; }
            private set { _fiducialByteArray = value; OnPropertyChanged("FiducialByteArray"); }
        }
        #endregion

        #region ValidFiducialSet
        private bool _validFiducialSet;
        /// <summary>
        /// False while a template is being registered and after a failed registration or search; it
        /// becomes true only once the library has accepted a template.
        /// </summary>
        public bool ValidFiducialSet 
        {
            get
            {
                return _validFiducialSet;
            }
            
            set
            {
                if (_validFiducialSet != value)
                {
                    _validFiducialSet = value;
                    base.OnPropertyChanged("ValidFiducialSet");
                }
            }
        }
        #endregion
        
        #region WidthActiveFiducial
        private int _widthActiveFiducial;
        /// <summary>
        /// Size of the last template handed to the library, recorded even if the library then
        /// rejects it.
        /// </summary>
        public int WidthActiveFiducial
        {
            get { return _widthActiveFiducial; }
            private set
            {
                if (_widthActiveFiducial != value)
                {
                    _widthActiveFiducial = value;
                    base.OnPropertyChanged("WidthActiveFiducial");
                }
            }
        }
        #endregion

        #region HeightActiveFiducial
        private int _heightActiveFiducial;
        public int HeightActiveFiducial
        {
            get { return _heightActiveFiducial; }
            private set { if (_heightActiveFiducial != value) { _heightActiveFiducial = value; base.OnPropertyChanged("HeightActiveFiducial"); } }
        }
        #endregion

        #region ShowFiducialInCameraWindow
        /// <summary>
        /// Fixed to true.
        /// </summary>
        public bool ShowFiducialInCameraWindow
        {
            get { return true; }
        }
        #endregion

        #region FiducialNumLevels
        private int _fiducialNumLevels;
        public int FiducialNumLevels
        {
            get { return _fiducialNumLevels; }
            set
            {
                if (_fiducialNumLevels != value)
                {
                    _fiducialNumLevels = value;
                    base.OnPropertyChanged("FiducialNumLevels");
                }
            }
        }
        #endregion

        #region FiducialRotDomainMin
        /// <summary>
        /// The rotation range, step and level count are read only when a template is registered;
        /// changing them does not re-register the current template and takes effect on the next
        /// SetFiducial.
        /// </summary>
        private double _fiducialRotDomainMin;
        public double FiducialRotDomainMin
        {
            get { return _fiducialRotDomainMin; }
            set
            {
                if (_fiducialRotDomainMin != value)
                {
                    _fiducialRotDomainMin = value;
                    base.OnPropertyChanged("FiducialRotDomainMin");
                }
            }
        }
        #endregion

        #region FiducialRotDomainMax
        private double _fiducialRotDomainMax;
        public double FiducialRotDomainMax
        {
            get { return _fiducialRotDomainMax; }
            set
            {
                if (_fiducialRotDomainMax != value)
                {
                    _fiducialRotDomainMax = value;
                    base.OnPropertyChanged("FiducialRotDomainMax");
                }
            }
        }
        #endregion

        #region FiducialRotDomainStep
        private double _fiducialRotDomainStep;
        public double FiducialRotDomainStep
        {
            get { return _fiducialRotDomainStep; }
            set
            {
                if (_fiducialRotDomainStep != value)
                {
                    _fiducialRotDomainStep = value;
                    base.OnPropertyChanged("FiducialRotDomainStep");
                }
            }
        }
        #endregion

        #region RecognitionThreshold
        private double _recognitionThreshold;
        /// <summary>
        /// Minimum raw score counted as a match; it is also the zero point of the certainty scale
        /// in ScoreToFraction.
        /// </summary>
        public double RecognitionThreshold
        {
            get { return _recognitionThreshold; }
            set
            {
                if (_recognitionThreshold != value)
                {
                    _recognitionThreshold = value;
                    base.OnPropertyChanged("RecognitionThreshold");
                }
            }
        }
        #endregion

        #region FiducialAngle
        private double _fiducialAngle;
        /// <summary>
        /// Updated on every public GetFiducial call, including failed ones, unlike the location and
        /// score properties.
        /// </summary>
        public double FiducialAngle
        {
            get { return _fiducialAngle; }
            private set
            {
                if (_fiducialAngle != value)
                {
                    _fiducialAngle = value;
                    base.OnPropertyChanged("FiducialAngle");
                }
            }
        }
        #endregion

        #region FiducialLocationXInPixels
        private double _fiducialLocationXInPixels;
        public double FiducialLocationXInPixels
        {
            get { return _fiducialLocationXInPixels; }
            private set
            {
                if (_fiducialLocationXInPixels != value)
                {
                    _fiducialLocationXInPixels = value;
                    base.OnPropertyChanged("FiducialLocationXInPixels");
                }
            }
        }
        #endregion

        #region FiducialLocationYInPixels
        private double _fiducialLocationYInPixels;
        public double FiducialLocationYInPixels
        {
            get { return _fiducialLocationYInPixels; }
            private set
            {
                if (_fiducialLocationYInPixels != value)
                {
                    _fiducialLocationYInPixels = value;
                    base.OnPropertyChanged("FiducialLocationYInPixels");
                }
            }
        }
        #endregion

        #region FiducialScore
        private double _fiducialScore;
        public double FiducialScore
        {
            get { return _fiducialScore; }
            private set
            {
                if (_fiducialScore != value)
                {
                    _fiducialScore = value;
                    base.OnPropertyChanged("FiducialScore");
                }
            }
        }
        #endregion

        #region FiducialScore2
        private double _fiducialScore2;
        public double FiducialScore2
        {
            get { return _fiducialScore2; }
            private set
            {
                if (_fiducialScore2 != value)
                {
                    _fiducialScore2 = value;
                    base.OnPropertyChanged("FiducialScore2");
                }
            }
        }
        #endregion

        #region FiducialRecognized
        private bool _fiducialRecognized;
        /// <summary>
        /// True when the last successful search scored at or above RecognitionThreshold.
        /// </summary>
        public bool FiducialRecognized
        {
            get { return _fiducialRecognized; }
            private set
            {
                if (_fiducialRecognized != value)
                {
                    _fiducialRecognized = value;
                    base.OnPropertyChanged("FiducialRecognized");
                }
            }
        }
        #endregion
        #endregion Properties

        /// <summary>
        /// Private instance, so no code outside this class can take the same lock.
        /// </summary>
        private readonly object syncObject = new LockClass();

        public FiducialRecognitionApiImplWithSyvelia()
        {
			// A new instance has no template: ValidFiducialSet stays false until a SetFiducial
			// overload succeeds.
			mforeg = new global::Syvelia.CV.SyveliaFiducialRegistration();
            SetFactoryDefaults();
        }

        /// <summary>
        /// Restores a template and its parameters from stored bytes. A null image returns with
        /// nothing changed. Null parameters reset to factory defaults; otherwise the bytes are
        /// decompressed where possible and read as XML into the parameter properties before the
        /// template is registered with them.
        /// </summary>
        public void SetFiducial(byte[] fiducialImage, byte[] fiducialRecognitionParameters)
        {
            if (fiducialImage == null)
            {
                return;
            }
            System.Drawing.Image im = WELRORA.UtilsManaged.Utils.ImageFromByteArray(fiducialImage);

            Bitmap fiducialBmp = im as Bitmap;

            if (fiducialRecognitionParameters == null)
            {
                SetFactoryDefaults();
                SetFiducial(fiducialBmp, FiducialRotDomainMin, FiducialRotDomainMax, FiducialRotDomainStep,
                            FiducialNumLevels);
            }
            else
            {
                // Starts as the raw input, so if decompression reports invalid data the bytes are
                // parsed as uncompressed XML instead.
                byte[] buf = fiducialRecognitionParameters;
                try
                {
                    buf = WELRORA.UtilsManaged.UtilsCompress.decompress(fiducialRecognitionParameters);
                }
                catch (InvalidDataException invalidDataException)
                {
                    Utils.HandleExpectedException(invalidDataException);
                }
                using (var ms = new MemoryStream(buf))
                using (var xReader = XmlReader.Create(ms)) ReadXml(xReader);
                SetFiducial(fiducialBmp, FiducialRotDomainMin, FiducialRotDomainMax, FiducialRotDomainStep,
                            FiducialNumLevels);
            }
            // The decoded bitmap is needed only for registration; the original bytes are what gets
            // kept.
            fiducialBmp.Dispose();
            FiducialByteArray = fiducialImage;
            // Builds the WPF image as queued work; a failure there goes to HandleException and
            // never reaches the caller of SetFiducial.
            WpfControlExtensions.QueueInvoke(new Action(() =>
            {
                try
                {
                    FiducialImageSource = ImageUtils.GetImageFromByteArray(FiducialByteArray);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }));
        }

        /// <summary>
        /// Registers a bitmap with the current parameter properties, then stores its encoding. The
        /// caller keeps ownership of bitmap, and a registration error is thrown before
        /// FiducialByteArray changes.
        /// </summary>
        public void SetFiducial(System.Drawing.Bitmap bitmap)
        {
            SetFiducial(bitmap, FiducialRotDomainMin, FiducialRotDomainMax, FiducialRotDomainStep,
                        FiducialNumLevels);
            FiducialByteArray = Utils.ImageToByteArray(bitmap);
            WpfControlExtensions.QueueInvoke(new Action(() =>
            {
                try
                {
                    FiducialImageSource = ImageUtils.GetImageFromByteArray(FiducialByteArray);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }));
        }

        /// <summary>
        /// Serializes the five search parameters under a root element that carries this type's full
        /// name, then compresses the result; SetFiducial(byte[], byte[]) reverses these steps.
        /// </summary>
        public byte[] GetFiducialRecognitionParameters()
        {
            using (var ms = new MemoryStream())
            {
                // The writer is disposed before ms.ToArray, so all buffered XML is flushed into
                // the stream first.
                using (XmlWriter xw = XmlWriter.Create(ms, Utils.MyXmlWriterSettings))
                {
                    xw.WriteStartElement("FiducialRecognitionParameters");
                    xw.WriteAttributeString("type", this.GetType().FullName);
                    WriteXml(xw);
                    xw.WriteEndElement();
                }

                return WELRORA.UtilsManaged.UtilsCompress.compress(ms.ToArray());
            }
        }

        public UIElement GetUserControlFiducialRecognitionParameters()
        {
            return new UserControlFiducialRecognitionParameters(this);
        }

        /// <summary>
        /// Searches bitmap for the registered template. Certainty is 0 below RecognitionThreshold
        /// and rises linearly to 1 at a score of 1, and reasonOfFailure explains a low score.
        /// Returns false if the library reports no result; otherwise returns whether the score
        /// reaches the threshold, after updating the location and score properties.
        /// </summary>
        public bool GetFiducial(System.Drawing.Bitmap bitmap, out double fiducialLocationXInPixels, out double fiducialLocationYInPixels, out double fiducialAngle, out double recognitionCertainty, out string reasonOfFailure)
        {
            System.Drawing.PointF loc;
            double score, score2;
            bool res = GetFiducial(bitmap, out loc, out fiducialAngle, out score, out score2);
            fiducialLocationXInPixels = loc.X;
            fiducialLocationYInPixels = loc.Y;
            // Runs before the result check, so the certainty and reason outputs are set even when
            // the library returned false.
            recognitionCertainty = ScoreToFraction(score);
            FiducialAngle = fiducialAngle;
            reasonOfFailure = _reasonOfFailure;
            if (!res)
            {
                Trace.WriteLine("The call to GetFiducial failed");
                return false;
            }
            FiducialLocationXInPixels = fiducialLocationXInPixels;
            FiducialLocationYInPixels = fiducialLocationYInPixels;
            FiducialScore = score;
            FiducialScore2 = score2;
            // Written as not-less-than, so with threshold 0.974 a score of exactly 0.974 counts as
            // recognized.
            FiducialRecognized = !(FiducialScore < RecognitionThreshold);
            return FiducialRecognized;
        }

        #region Internal

        /// <summary>
        /// Hands bitmap and parameters to the library under the lock. ValidFiducialSet is cleared
        /// first, so it ends true only when this call returns normally; library exceptions are
        /// converted through ErrorMessage, and any other exception is rethrown unchanged.
        /// </summary>
        internal void SetFiducial(System.Drawing.Bitmap bitmap, double rotDomainMin, double rotDomainMax, double rotDomainStep, int numLevels)
        {
            Trace.WriteLine(
                string.Format(CultureInfo.InvariantCulture,
                    "{0}(bitmap(Width = {1}, Height = {2}, PixelFormat = {3}), rotDomainMin = {4}, rotDomainMax = {5}, rotDomainStep = {6}, numLevels = {7})",
                    Utils45.GetNameOfCallingFunction(),
                    bitmap.Width,
                    bitmap.Height,
                    bitmap.PixelFormat,
                    rotDomainMin,
                    rotDomainMax,
                    rotDomainStep,
                    numLevels
                    ));
            // Flushes so the parameter trace is written out before the library call runs.
            Trace.Flush();
            try
            {
                ValidFiducialSet = false;
                // Recorded before the library call, so they describe the attempted template even
                // if it is rejected.
                WidthActiveFiducial = bitmap.Width;
                HeightActiveFiducial = bitmap.Height;
                lock (syncObject)
                {
                    this.mforeg.setFiducial(bitmap, rotDomainMin, rotDomainMax, rotDomainStep, numLevels);
                }
                ValidFiducialSet = true;
            }
            catch (global::Syvelia.SyveliaException e)
            {
                ValidFiducialSet = false;
                throw ErrorMessage.GetBestPossibleException(e);
            }
            catch (Exception)
            {
                ValidFiducialSet = false;
                throw;
            } 
        }

        public bool CheckIfAvailable()
        {
            return true;
        }

        public UIElement GetImageProcessEditorControl(IContainsImagingProcessData control, ENFiducialresults result,
            string halconPath, string imagePath, ICameraServiceUi selectedCamera)
        {
            return null;
        }

        public UIElement GetImageProcessMonitorControl(ENFiducialresults result)
        {
            return null;
        }

        public void SetShapeModelDictionary(IDictionary<string, byte[]> dictionary)
        {
        }

        public bool GetFiducialFromCenter(string imagePath, ICameraServiceUi camera, byte[] fiducialRecognitionParameters,
            ENFiducialresults result, out double fiducialLocationXInPixels, out double fiducialLocationYInPixels,
            out double fiducialAngle)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs the library search under the same lock as registration, so a search never overlaps
        /// a template change. A bridge or library exception clears ValidFiducialSet before it
        /// propagates.
        /// </summary>
        internal bool GetFiducial(System.Drawing.Bitmap bitmap, out System.Drawing.PointF loc, out double angle, out double score, out double score2)
        {
            try
            {
                lock (syncObject)
                {
                    return this.mforeg.getFiducial(bitmap, out loc, out angle, out score, out score2);
                }
            }
            catch (BridgeInterfaces.ImageProcessingException)
            {
                ValidFiducialSet = false;
                throw;
            }
            catch (global::Syvelia.SyveliaException ex)
            {
                ValidFiducialSet = false;
                // This library message is matched exactly and rethrown with the searched bitmap's
                // size added; other messages go through ErrorMessage.
                if (ex.Message == "Fiducial is too large for the input bitmap.")
                {
                    throw new BridgeInterfaces.ImageProcessingException(
                        string.Format("Fiducial is too large for the input bitmap (w={0}, h={1})", bitmap.Width, bitmap.Height),
                        ImageProcessingErrors.ErrorInFiducialRecognitionLibrary,
                        ex);
                }

                throw ErrorMessage.GetBestPossibleException(ex);
            }
        }

        /// <summary>
        /// Resets only the five parameters; the registered template stays as it is until the next
        /// SetFiducial.
        /// </summary>
        internal void SetFactoryDefaults()
        {
            FiducialNumLevels = 5;
            FiducialRotDomainMin = -2;
            FiducialRotDomainMax = 2;
            FiducialRotDomainStep = 0.1;
            RecognitionThreshold = 0.974;
        }

        /// <summary>
        /// Maps a raw score onto 0..1 above the threshold. With a threshold of 0.974, score 0.987
        /// gives 0.013 / 0.026 = 0.5 and score 1.0 gives 1. Score 0.9 gives 0 and sets a failure
        /// reason quoting both values to three decimals.
        /// </summary>
        private double ScoreToFraction(double score)
        {
            if (score < RecognitionThreshold)
            {
                _reasonOfFailure = string.Format(CultureInfo.InvariantCulture, "Fiducial not recognized (score = {0:F3}, RecognitionThreshold = {1:F3})", score, RecognitionThreshold);
                return 0;
            }

            _reasonOfFailure = null;
            return (score - RecognitionThreshold) / (1.0 - RecognitionThreshold);
        }
        #endregion Internal

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads until the first end element the loop itself reaches. Known child elements are
        /// parsed with invariant culture into their properties, unknown ones go to
        /// XmlUtils.HandleUnhandledElement, and absent ones leave their properties unchanged.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // The root element carries no value of its own; its children follow as
                            // further elements.
                            case "FiducialRecognitionParameters": break;

                            case "FiducialNumLevels":
                                FiducialNumLevels = int.Parse(reader.ReadString(), NumberStyles.Integer, CultureInfo.InvariantCulture);
                                break;
                            case "FiducialRotDomainMin":
                                FiducialRotDomainMin = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "FiducialRotDomainMax":
                                FiducialRotDomainMax = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "FiducialRotDomainStep":
                                FiducialRotDomainStep = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case "RecognitionThreshold":
                                RecognitionThreshold = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            default:
                                XmlUtils.HandleUnhandledElement(reader, reader.Name, this.GetType(), false, true);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement: return;
                }
            }
        }

        /// <summary>
        /// Writes the doubles in round-trip "R" format with invariant culture, so ReadXml restores
        /// them exactly and Equals still holds after a round trip.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("FiducialNumLevels", FiducialNumLevels.ToString());
            writer.WriteElementString("FiducialRotDomainMin", FiducialRotDomainMin.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FiducialRotDomainMax", FiducialRotDomainMax.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("FiducialRotDomainStep", FiducialRotDomainStep.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("RecognitionThreshold", RecognitionThreshold.ToString("R", CultureInfo.InvariantCulture));
        }

        #endregion IXmlSerializable Members

        #region Non functional members

        /// <summary>
        /// Compares only the five search parameters; the template image and the last search results
        /// do not affect equality.
        /// </summary>
        public bool Equals(FiducialRecognitionApiImplWithSyvelia other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (this.FiducialNumLevels != other.FiducialNumLevels)
                return false;
            if (this.FiducialRotDomainMin != other.FiducialRotDomainMin)
                return false;
            if (this.FiducialRotDomainMax != other.FiducialRotDomainMax)
                return false;
            if (this.FiducialRotDomainStep != other.FiducialRotDomainStep)
                return false;
            if (this.RecognitionThreshold != other.RecognitionThreshold)
                return false;
            return true;
        }

        public override bool Equals(object other)
        {
            if (!(other is FiducialRecognitionApiImplWithSyvelia))
                return false;
            return this.Equals((FiducialRecognitionApiImplWithSyvelia)other);
        }

        /// <summary>
        /// XORs the hashes of the same five values that Equals compares, so equal instances hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hc = 0;
            hc = hc ^ this.FiducialNumLevels.GetHashCode();
            hc = hc ^ this.FiducialRotDomainMin.GetHashCode();
            hc = hc ^ this.FiducialRotDomainMax.GetHashCode();
            hc = hc ^ this.FiducialRotDomainStep.GetHashCode();
            hc = hc ^ this.RecognitionThreshold.GetHashCode();
            return hc;
        }

        /// <summary>
        /// Formats doubles with the current culture, unlike WriteXml, so the decimal separator here
        /// can differ from the one in the XML form.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("FiducialNumLevels = {0}", this.FiducialNumLevels.ToString());
            sb.AppendFormat(", FiducialRotDomainMin = {0}", this.FiducialRotDomainMin.ToString());
            sb.AppendFormat(", FiducialRotDomainMax = {0}", this.FiducialRotDomainMax.ToString());
            sb.AppendFormat(", FiducialRotDomainStep = {0}", this.FiducialRotDomainStep.ToString());
            sb.AppendFormat(", RecognitionThreshold = {0}", this.RecognitionThreshold.ToString());
            return sb.ToString();
        }

        #endregion Non functional members

        public void SaveImageProcessProgramInControl(UIElement editElement, IContainsImagingProcessData containsImageProcessData)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Empty type used only to create the lock object instance.
        /// </summary>
        class LockClass
        {
            public LockClass()
            {
            }
        }
    }
}
