/*
 * Runs deep-learning OCR on the processed image and returns the recognized text in two forms: a
 * space-joined string on the command, and one OCRRegion per word appended to
 * processData.OCRRegions. PreformOCR creates an OCR handle, picks a device, crops the image to its
 * domain and applies the OCR. GetOCRResultString and AddOCRResultsToProcessData then both read the
 * same words dictionary from that result. Clone copies Enabled and OCRResult, but the XML methods
 * persist only Enabled, so a reloaded command has no OCR text.
 */
using HalconDotNet;
using System.Linq;
using System.Text;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
    public class DeepOcrService:
        BaseAbstractClassForCommandServices, IDeepOcrService
    {
        /// <summary>
        /// Casts with as; a command of the wrong type arrives as null, and PreformOCR then returns
        /// without doing anything.
        /// </summary>
        public override void Execute(
            BaseImageProcessingCommand command,
            ImageProcessingData processdata)
        {
            PreformOCR(
                command as DeepOcrCommand,
                processdata);
        }

        /// <summary>
        /// Creates the device list and the OCR handle on every call and disposes them afterwards.
        /// processData.ReducedProcessedImage is the only image it reads.
        /// </summary>
        public void PreformOCR(
            DeepOcrCommand command,
            ImageProcessingData processData)
        {
            HTuple ocrResult;
            if (command == null
                || processData == null)
            {
                return;
            }
            using (var allOcrDevice = HOperatorSetHelpers.GetOcrDevices())
            {
                using (var ocrClassifier = HOperatorSetHelpers.CreateDeepOcr(
                    "mode",
                    "auto"))
                {
                    // With two or more devices the entry at index 1 is used; otherwise the first
                    // entry is used.
                    if (allOcrDevice.TupleLength() >= 2)
                    {
                        HOperatorSet.SetDeepOcrParam(
                            ocrClassifier,
                            "device",
                            allOcrDevice[1]);
                    }
                    else
                    {
                        HOperatorSet.SetDeepOcrParam(
                            ocrClassifier,
                            "device",
                            allOcrDevice[0]);
                    }
                    // CropDomain cuts the image down to its domain, so OCR sees only the reduced
                    // area and word positions refer to the cropped image.
                    using (var domainimage = HOperatorSetHelpers.CropDomain(
                        processData.ReducedProcessedImage))
                    {
                        // Both readers finish with the result before this using disposes it.
                        using (ocrResult = HOperatorSetHelpers.ApplyDeepOcr(
                            domainimage,
                            ocrClassifier,
                            "auto"))
                        {
                            // OCRResult is replaced on every run, while AddOCRResultsToProcessData
                            // appends to OCRRegions without clearing it.
                            command.OCRResult = GetOCRResultString(ocrResult);
                            AddOCRResultsToProcessData(ocrResult, processData);
                        }
                    }
                }
            }          
        }

        /// <summary>
        /// Joins the recognized words with single spaces, so words AB and 12 give "AB 12". A null
        /// result or an empty word tuple gives an empty string.
        /// </summary>
        private string GetOCRResultString(HTuple OCRResult)
        {
            if (OCRResult!=null)
            {
                using (var words = HOperatorSetHelpers.GetDictTuple(OCRResult, "words"))
                {
                    using (var word = HOperatorSetHelpers.GetDictTuple(words, "word"))
                    {
                        var sr = word.ToSArr();
                        var result = new StringBuilder();
                        int tupleLength = sr.Length;
                        for (int i = 0; i < tupleLength; i++)
                        {
                            if (i == 0)
                            {
                                result.Append(sr[i]);
                            }
                            else
                            {
                                result.Append(" ");
                                result.Append(sr[i]);
                            }
                        }
                        return result.ToString();
                    }
                }            
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the word, row, col, phi, length1 and length2 tuples from the words dictionary;
        /// these are indexed in step. It adds one OCRRegion per word, and adds nothing when the
        /// result or the data is null.
        /// </summary>
        public void AddOCRResultsToProcessData(
            HTuple OCRResult,
            ImageProcessingData processData)
        {
            if (OCRResult != null &&
                processData != null)
            {
                using (var words = HOperatorSetHelpers.GetDictTuple(OCRResult, "words"))
                {
                    using (var word = HOperatorSetHelpers.GetDictTuple(words, "word"))
                    {
                        var words_word = word.ToSArr();
                        using (var row = HOperatorSetHelpers.GetDictTuple(words, "row"))
                        {
                            using (var col = HOperatorSetHelpers.GetDictTuple(words, "col"))
                            {
                                using (var phi = HOperatorSetHelpers.GetDictTuple(words, "phi"))
                                {
                                    using (var length1 = HOperatorSetHelpers.GetDictTuple(words, "length1"))
                                    {
                                        using (var length2 = HOperatorSetHelpers.GetDictTuple(words, "length2"))
                                        {
                                            // The loop count comes from the word tuple, so the
                                            // geometry tuples are expected to hold at least as
                                            // many entries.
                                            var numofwords = words_word.Count();
                                            for (int i = 0; i < numofwords; i++)
                                            {
                                                // The contour is not disposed here, because
                                                // OCRRegion keeps a reference to it and later use
                                                // of Region needs the object to stay alive.
                                                HObject region = HOperatorSetHelpers.GenRectangle2ContourXld((double)row[i], (double)col[i], (double)phi[i], (double)length1[i], (double)length2[i]);
                                                {
                                                    // row, col, phi, length1 and length2 describe an
                                                    // oriented rectangle by center, angle and half
                                                    // lengths. hypotenuse is its half diagonal, and atan
                                                    // is the angle of that diagonal against length1.
                                                    using (var hypotenuse = HOperatorSetHelpers.TupleHypot(length1[i], length2[i]))
                                                    {
                                                        using (var atan = HOperatorSetHelpers.TupleAtan2(length2[i], length1[i]))
                                                        {
                                                            // WordRow and WordCol are a point one half diagonal
                                                            // from the center. For example, with phi 0, length1
                                                            // 30 and length2 10, hypotenuse is about 31.62 and
                                                            // atan about 0.322, giving row + 10 and col - 30.
                                                            double displace_circlerowlength = System.Math.Sin(atan.D + phi[i].D);
                                                            double displace_circlecolumnlength = System.Math.Cos(atan.D + phi[i].D);
                                                            var rowcenterpos = (double)row[i] + (displace_circlerowlength * hypotenuse);
                                                            var colcenterpos = (double)col[i] - (displace_circlecolumnlength * hypotenuse);
                                                            // Word and Region use the same index i, so each
                                                            // entry pairs a word with its own rectangle contour.
                                                            processData.OCRRegions.Add(new OCRRegion
                                                            {
                                                                Word = words_word[i],
                                                                Region = region,
                                                                WordRow = rowcenterpos,
                                                                WordCol = colcenterpos,
                                                            });
                                                        }
                                                    }
                                                } 
                                            } 
                                        }
                                    }
                                }
                            }
                        }
                    }
                }       
            }
        }

        public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
        {
            return CloneDeepOcrCommand(command as DeepOcrCommand);
        }

        /// <summary>
        /// OCRResult is copied along with Enabled, so a clone made after a run carries that run's
        /// text.
        /// </summary>
        public DeepOcrCommand CloneDeepOcrCommand(DeepOcrCommand command)
        {
            return new DeepOcrCommand
            {
                Enabled = command.Enabled,
                OCRResult = command.OCRResult
            };
        }

        public override void ReadXml(System.Xml.XmlReader reader, BaseImageProcessingCommand command)
        {
            ReadXmlDeepOcrCommand(reader, command as DeepOcrCommand);
        }

        /// <summary>
        /// Reads only an Enabled element until the DeepOcrCommand end tag. Other elements are
        /// skipped, and OCRResult is not restored.
        /// </summary>
        public void ReadXmlDeepOcrCommand(
            System.Xml.XmlReader reader,
            DeepOcrCommand command)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (reader.Name == "Enabled")
                        {
                            command.Enabled = bool.Parse(reader.ReadString());
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        if (reader.Name == "DeepOcrCommand")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        public override void WriteXml(System.Xml.XmlWriter writer, BaseImageProcessingCommand command)
        {
            WriteXmlDeepOcrCommand(writer, command as DeepOcrCommand);
        }

        public void WriteXmlDeepOcrCommand(
            System.Xml.XmlWriter writer,
            DeepOcrCommand command)
        {
            // Uses the runtime type name as the element name, which matches ReadXml's
            // DeepOcrCommand end tag; OCRResult is not written.
            writer.WriteStartElement(command.GetType().Name);
            writer.WriteElementString(
                "Enabled",
                command.Enabled.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
