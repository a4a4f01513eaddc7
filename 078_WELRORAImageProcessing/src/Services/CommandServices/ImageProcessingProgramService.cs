/*
 * Runs an image processing program, an ordered list of commands, against the grabbed image, and
 * loads or saves such programs as XML in files or byte arrays. Both run methods wrap the grabbed
 * image in a disposable ImageProcessingData, clear the view's drawing and text items, run the
 * commands in order through the service keyed by each command's runtime type name, then copy the
 * results into the view model. The analyse variant also calls an optional analysis service and
 * stores analysis data before the processing data is disposed. The XML methods use the same
 * dictionary: a command's type name is its element name, and its service reads or writes the
 * element's contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text;
using WELRORA.ImageProcessing.Generics;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.AnalysisServices;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
	public class ImageProcessingProgramService : IImageProcessingProgramService
	{

        /// <summary>
        /// Returns without touching the view when the program is null, has a null or empty command
        /// list, or the view model is null. Otherwise the steps run in a fixed order: offsets are
        /// set before execution so commands can use them, and analysis and storage come after the
        /// results are copied to the view.
        /// </summary>
        public void ImageProcessingProgramAnalyse(ImageProcessingProgram program, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary, IAnalysisService analysisService,
                                                  ViewModelDrawingItems viewModelDrawingItems, IImageProsessingTestOffsets testOffsets, bool document, BaseImageProcessingCommand selectedCommand = null)
        {
            if (program?.ImageProcessingCommandList == null || program.ImageProcessingCommandList.Count == 0 || viewModelDrawingItems == null)
            {
                return;
            }

            // processingData is disposed when this block ends, so analysis and storage must happen
            // inside it.
            using (ImageProcessingData processingData = new ImageProcessingData(viewModelDrawingItems.GrabbedImage))
            {
                processingData.TestOffsets = testOffsets;
                ClearDrawingItems(viewModelDrawingItems);
                ProgramExecute(program.ImageProcessingCommandList, processingData, commandServiceDictionary, selectedCommand);
                AddExecutionItems(viewModelDrawingItems, processingData);

                if (analysisService != null)
                {
                    analysisService.Analyze(viewModelDrawingItems, processingData);
                }
                // Called last, after the optional analysis, while processingData is still
                // undisposed; it receives this service and the dictionary along with the program.
                HalconHelperMethods.StoreAnalysisData(processingData, viewModelDrawingItems, program, this, commandServiceDictionary, document);
            }
        }

        /// <summary>
        /// Same pipeline as ImageProcessingProgramAnalyse with the same early return, but without
        /// the analysis service or the stored analysis data.
        /// </summary>
        public void ImageProcessingProgramExecute(ImageProcessingProgram program, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary,
                                                  ViewModelDrawingItems viewModelDrawingItems, IImageProsessingTestOffsets testOffsets, BaseImageProcessingCommand selectedCommand = null)
        {
            if (program?.ImageProcessingCommandList == null || program.ImageProcessingCommandList.Count == 0 || viewModelDrawingItems == null)
            {
                return;
            }

            using (ImageProcessingData processingData = new ImageProcessingData(viewModelDrawingItems.GrabbedImage))
            {
                processingData.TestOffsets = testOffsets;
                ClearDrawingItems(viewModelDrawingItems);
                ProgramExecute(program.ImageProcessingCommandList, processingData, commandServiceDictionary, selectedCommand);
                AddExecutionItems(viewModelDrawingItems, processingData);
            }
        }

        /// <summary>
        /// Null-conditional calls skip missing collections; clearing before execution keeps items
        /// from an earlier run out of the new results.
        /// </summary>
        private void ClearDrawingItems(ViewModelDrawingItems viewModelDrawingItems)
        {
            viewModelDrawingItems?.DrawingItems?.Clear();
            viewModelDrawingItems?.TextItems?.Clear();
        }

        /// <summary>
        /// Unlike ClearDrawingItems, this dereferences DrawingItems and TextItems directly, so both
        /// must exist when it is called.
        /// </summary>
        private void AddExecutionItems(ViewModelDrawingItems viewModelDrawingItems, ImageProcessingData processingData)
        {
            viewModelDrawingItems.ProcessedImage = processingData.UnreducedProcessedImage;
            viewModelDrawingItems.ViewGrabbedImage = false;
            // The current input region is drawn in margin mode with LineColor. Regions are passed
            // through Clone rather than handed over directly, since processingData is disposed
            // when the caller's using block ends.
            viewModelDrawingItems.DrawingItems.Add(new HalconDrawingData()
            {
                Color = processingData.LineColor,
                HalconObject = processingData.InputRegion?.Clone(),
                Mode = "margin"
            });

            // Each remembered region becomes its own margin drawing item in RememberedColor, in
            // list order.
            List<RememberedRegion> rememberedRegionsList = processingData.RememberedRegions;
            if (rememberedRegionsList != null && rememberedRegionsList.Count > 0)
            {
                foreach (RememberedRegion rememberedRegion in rememberedRegionsList)
                {
                    viewModelDrawingItems.DrawingItems.Add(new HalconDrawingData()
                    {
                        Color = processingData.RememberedColor,
                        HalconObject = rememberedRegion.Region?.Clone(),
                        Mode = "margin"
                    });
                }
            }

            // One text label per shape model match, placed at the match's row and column and
            // showing its score to three decimals, so a score of 0.87654 becomes "0.877".
            processingData.GetShapeModelResults(out double[] rows, out double[] columns, out double[] angles, out double[] scores, out double[] scales);

            // Only rows is null-checked; the loop count comes from rows, so columns and scores
            // must be non-null and at least as long as rows whenever rows has entries.
            if (rows != null && rows.Length > 0 && columns.Length > 0 && scores.Length > 0)
            {
                int n = rows.Length;
                for (int i = 0; i < n; i++)
                {
                    viewModelDrawingItems.TextItems.Add(new HalconTextData()
                    {
                        Color = processingData.RegionColor,
                        Row = rows[i],
                        Column = columns[i],
                        Text = string.Format("{0:0.000}", scores[i])
                    });
                }
            }

            // Each OCR result is labelled with its recognised word at the word's row and column.
            if (processingData.OCRRegions.Count > 0)
            {
                foreach (var OCRRegion in processingData.OCRRegions)
                {
                    viewModelDrawingItems.TextItems.Add(new HalconTextData()
                    {
                        Color = processingData.RegionColor,
                        Row = OCRRegion.WordRow,
                        Column = OCRRegion.WordCol,
                        Text = OCRRegion.Word
                    });
                }
            }

            // Each scanned code is labelled with its result string at the centre of its region.
            // The object class decides the helper: a class string containing "xld" uses
            // AreaCenterXld, anything else AreaCenter. If the class or its string is null, or the
            // result lacks a "row" or "column" entry, that code gets no label.
            if (processingData.ScannedRegions.Count > 0)
            {
                foreach (BarCodeDataCodeModel model in processingData.ScannedRegions)
                {
                    using (var clas = HOperatorSetHelpers.GetObjClass(model.Region))
                    {
                        if (clas != null && clas.S != null)
                        {
                            if (clas.S.Contains("xld"))
                            {
                                using (var metrics = HOperatorSetHelpers.AreaCenterXld(model.Region))
                                {
                                    if (metrics.TryGetValue("row", out var row) && metrics.TryGetValue("column", out var column))
                                    {
                                        viewModelDrawingItems.TextItems.Add(new HalconTextData()
                                        {
                                            Color = processingData.RegionColor,
                                            Row = row,
                                            Column = column,
                                            Text = model.ScannedResultString
                                        });
                                    }
                                }
                            }
                            else
                            {
                                using (var metrics = HOperatorSetHelpers.AreaCenter(model.Region))
                                {
                                    if (metrics.TryGetValue("row", out var row) && metrics.TryGetValue("column", out var column))
                                    {
                                        viewModelDrawingItems.TextItems.Add(new HalconTextData()
                                        {
                                            Color = processingData.RegionColor,
                                            Row = row,
                                            Column = column,
                                            Text = model.ScannedResultString
                                        });
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Runs the commands in list order against the shared processingData, so each command sees
        /// the state left by the ones before it. Commands with no registered service are skipped.
        /// selectedcommand is compared by reference; the loop stops right after that command runs,
        /// so the view shows the program's state up to and including it. If it is null or not in
        /// the list, every command runs.
        /// </summary>
        private void ProgramExecute(List<BaseImageProcessingCommand> processingCommands, ImageProcessingData processingData, IDictionary<string, IImageProcessingCommandService> commandservicedictionary, BaseImageProcessingCommand selectedcommand = null)
        {
            foreach (BaseImageProcessingCommand command in processingCommands)
            {
                // The key is the short runtime type name without namespace, for example
                // InvertRegionOrImageImageProcessingCommand.
                if (commandservicedictionary.TryGetValue(command.GetType().Name, out IImageProcessingCommandService service))
                {
                    service.Execute(command, processingData);
                }

                if (selectedcommand != null && selectedcommand == command)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Loads into the given program instance, replacing its command list. Nothing happens, and
        /// no error is raised, when program is null or the file does not exist.
        /// </summary>
        public void SerializeFromXmlFile(string filepath, ImageProcessingProgram program, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary)
        {
            if (program != null && File.Exists(filepath))
            {
                Utils.ReportProgress("Load image processing program from '" + filepath + "'");
                using (XmlReader reader = XmlReader.Create(filepath))
                {
                    ReadXml(reader, program, commandServiceDictionary);
                }
            }
        }

        /// <summary>
        /// Writes to the file path with the shared writer settings. There is no null check here,
        /// and WriteXml calls program.GetType, so program must not be null.
        /// </summary>
        public void SerializeToXmlFile(string filepath, ImageProcessingProgram program, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary)
        {
            Utils.ReportProgress("Save image processing program as '" + filepath + "'");
            using (XmlWriter writer = XmlWriter.Create(filepath, Utils.MyXmlWriterSettings))
            {
                WriteXml(writer, program, commandServiceDictionary);
            }
        }

        /// <summary>
        /// Returns null for a null program. Otherwise the XML is built in a StringBuilder and
        /// converted with Utils.StringToByteArray; the writer is disposed first so all output is
        /// flushed before ToString is called.
        /// </summary>
        public byte[] SerializeToByteArray(ImageProcessingProgram program, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary)
        {
            if (program != null)
            {
                StringBuilder sb = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(sb, Utils.MyXmlWriterSettings))
                {
                    WriteXml(writer, program, commandServiceDictionary);
                }

                return Utils.StringToByteArray(sb.ToString());
            }
            return null;
        }

        /// <summary>
        /// Reverses SerializeToByteArray: bytes to string via Utils.ByteArrayToString, then parsed
        /// into a new program. A null array gives null.
        /// </summary>
        public ImageProcessingProgram SerializeFromByteArray(byte[] bytearray, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary)
        {
            if (bytearray != null)
            {
                var program = new ImageProcessingProgram();
                using (var sr = new StringReader(Utils.ByteArrayToString(bytearray)))
                using (var reader = XmlReader.Create(sr))
                {
                    ReadXml(reader, program, commandServiceDictionary);
                    return program;
                }
            }
            return null;
        }        

        /// <summary>
        /// The command list is created or cleared first, so reading replaces the program's commands
        /// rather than appending to them. The ImageProcessingProgram and ImageProcessingCommandList
        /// wrapper elements are stepped into; any other element name is treated as a command type
        /// name.
        /// </summary>
        private void ReadXml(XmlReader reader, ImageProcessingProgram program, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary)
        {
            // Namespace prefix that is joined with an element name to build the command's type
            // name.
            string FullyQualifiedAssemblyPathForBaseImageProcessingCommand = ResolveQualifiedNameHelper.GetFullyQualifiedAssemblyPathForBaseImageProcessingCommand();
            if (program.ImageProcessingCommandList == null)
            {
                program.ImageProcessingCommandList = new List<BaseImageProcessingCommand>();
            }
            else
            {
                program.ImageProcessingCommandList.Clear();
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string elementName = reader.Name;

                    if (elementName == nameof(ImageProcessingProgram))
                    {
                        reader.ReadStartElement(nameof(ImageProcessingProgram));
                    }
                    else if (elementName == nameof(ImageProcessingProgram.ImageProcessingCommandList))
                    {
                        reader.ReadStartElement(nameof(ImageProcessingProgram.ImageProcessingCommandList));
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        if (elementName == nameof(ImageProcessingProgram))
                        {
                            reader.ReadEndElement();
                            break;
                        }
                        else if (elementName == nameof(ImageProcessingProgram.ImageProcessingCommandList))
                        {
                            reader.ReadEndElement();
                        }
                    }
                    else
                    {
                        // An element named RememberCurrentRegionImageProcessingCommand is loaded
                        // as RememberNewCurrentRegionImageProcessingCommand, both for the service
                        // lookup and for the type that is created.
                        if (elementName == "RememberCurrentRegionImageProcessingCommand")
                        {
                            elementName = "RememberNewCurrentRegionImageProcessingCommand";
                        }

                        // Only element names with a registered service become commands; that
                        // service reads the command's child elements. Other names go to
                        // XmlUtils.HandleUnhandledElement.
                        if (commandServiceDictionary.TryGetValue(elementName, out IImageProcessingCommandService service))
                        {
                            // If the combined name does not resolve, Type.GetType returns null and
                            // Activator.CreateInstance throws.
                            BaseImageProcessingCommand command = (BaseImageProcessingCommand)Activator.CreateInstance(Type.GetType(FullyQualifiedAssemblyPathForBaseImageProcessingCommand + "." + elementName));
                            service.ReadXml(reader, command);
                            program.ImageProcessingCommandList.Add(command);
                        }
                        else
                        {
                            XmlUtils.HandleUnhandledElement(reader, nameof(ImageProcessingProgram), program.GetType(), false, false);
                        }
                    }
                }
            }
            // Runs once, after the loop, on the complete command list.
            ImageProcessingProgram.UpdateRememberedRegionCommandsList(program.ImageProcessingCommandList);

        }

        /// <summary>
        /// The root element takes the program's runtime type name. The list wrapper is written only
        /// when there are commands, so an empty program is just the root element. Commands with no
        /// registered service are left out, so reading the output back drops them.
        /// </summary>
        private void WriteXml(XmlWriter writer, ImageProcessingProgram program, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary)
        {
            var type = program.GetType();
            writer.WriteStartElement(type.Name);

            // Write the image processing commands
            List<BaseImageProcessingCommand> commandsList = program.ImageProcessingCommandList;
            if (commandsList != null && commandsList.Count > 0)
            {
                writer.WriteStartElement(nameof(ImageProcessingProgram.ImageProcessingCommandList));
                foreach (BaseImageProcessingCommand command in program.ImageProcessingCommandList)
                {
                    string typeName = command.GetType().Name;
                    if (commandServiceDictionary.TryGetValue(typeName, out IImageProcessingCommandService service))
                    {
                        service.WriteXml(writer, command);
                    }
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }
}
