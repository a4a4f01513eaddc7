/*
 * Finds edge contours by training a scaled shape model on the reduced image in
 * ImageProcessingData, searching that same image with it, and turning the matched model contours
 * into a filled region stored in InputRegion. The other members copy the command's settings and
 * move them to and from an XML element named after the command type. Execute, Clone, ReadXml and
 * WriteXml take the base command type and cast it with as, so a command of another type reaches
 * the typed method as null.
 */
namespace WELRORA.ImageProcessing.Services.CommandServices
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Xml;

	using HalconDotNet;

	using WELRORA.ImageProcessing.Generics;
	using WELRORA.ImageProcessing.Helpers;
	using WELRORA.ImageProcessing.Models;
	using WELRORA.ImageProcessing.Services.ICommandServices;
	using WELRORA.SharedClasses;
	using WELRORA.UtilsManaged;

	public class EdgeFinderBasedonContrastService : BaseAbstractClassForCommandServices, IEdgeFinderBasedonContrastService
	{
		public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
		{
			this.EdgefinderBasedOnContrastExecute(command as EdgeFinderBasedonContrast, processdata);
		}

		public void EdgefinderBasedOnContrastExecute(EdgeFinderBasedonContrast command, ImageProcessingData processdata)
		{
			// Any early return leaves processdata unchanged, so the next step sees the InputRegion
			// from before this command.
			if (command == null || processdata == null)
			{
				return;
			}

			// The command holds its angles in degrees, and the shape-model calls below receive
			// them after SiUnitsBase.RadiansFromDegrees.
			var angleStart = SiUnitsBase.RadiansFromDegrees(command.AngleStart);
			var angleExtend = SiUnitsBase.RadiansFromDegrees(command.AngleExtend);

			// The model is both built from and searched in ReducedProcessedImage, so nothing is
			// done when that image holds no region.
			if (HalconHelperMethods.IsRegionEmptyCheck(processdata.ReducedProcessedImage))
			{
				return;
			}

			// The model allows scales from 0.9 to 1.01 and matches only with the model's contrast
			// polarity. Contrast is cast to int, so 25.7 becomes a threshold of 25. Each using
			// disposes its HALCON result when control leaves its block, in reverse order of
			// creation.
			using (var modelId = HOperatorSetHelpers.CreateScaledShapeModel(processdata.ReducedProcessedImage, "auto", angleStart, angleExtend, "auto", 0.9, 1.01, "auto", "auto", ENMetric.use_polarity.ToString(), (int)command.Contrast, "auto"))
			{
				// Contours are read from pyramid level 1, the full-resolution level, so they can
				// be moved onto each match later.
				using (var model = HOperatorSetHelpers.GetShapeModelContours(modelId, 1))
				{
					using (var getModelValues = HOperatorSetHelpers.GetShapeModelParams(modelId))
					{
						if (getModelValues == null)
						{
							return;
						}

						// The search takes its angle range and pyramid level count from the
						// trained model's parameters, not from the command. Match count, overlap,
						// subpixel mode and greediness come from the command.
						using (var findShapeModelresult = HOperatorSetHelpers.FindShapeModel(modelId, processdata.ReducedProcessedImage, (double)getModelValues["angleStart"], (double)getModelValues["angleExtend"], "auto", command.NrMatches, command.MaxOverlap, command.SubPixel.ToString(), (string)getModelValues["numLevels"], command.Greediness))
						{
							findShapeModelresult.TryGetValue("rows", out HTuple rows);
							findShapeModelresult.TryGetValue("cols", out HTuple cols);
							findShapeModelresult.TryGetValue("angles", out HTuple angles);
							// The command ends here if the search finds nothing or if any of the
							// three result keys is missing.
							if (rows == null || rows.Length <= 0 || cols == null || cols.Length <= 0 || angles == null || angles.Length <= 0)
							{
								return;
							}

							// Builds one rigid transform per match, moving the origin at angle
							// zero to that match's row, column and angle.
							using (var rigidTrans = HOperatorSetHelpers.VectorAngleToRigid(0, 0, 0, rows, cols, angles))
							{
								// ScaleMin and ScaleMax are passed as the two axis scale factors,
								// with the match position as the fixed point. So ScaleMin 1.0 and
								// ScaleMax 1.0 leave the contours at model size.
								using (var affineTrans = HOperatorSetHelpers.HomMat2dScale(rigidTrans, command.ScaleMin, command.ScaleMax, rows, cols))
								{
									using (var affineModel = HOperatorSetHelpers.AffineTransContourXld(model, affineTrans))
									{
										// used to generate transformed pixels
										using (var transPixelsHom = HOperatorSetHelpers.AffineTransPixel(affineTrans, rows, cols))
										{
											// Each transformed contour is filled into a region,
											// and that region becomes the InputRegion for the
											// following command.
											if (affineModel != null)
											{
												using (var edgeOfBox = HOperatorSetHelpers.GenRegionContourXld(affineModel, "filled"))
												{
													using (var unionDividedRegion = HOperatorSetHelpers.Union1(edgeOfBox))
													{
														processdata.InputRegion = edgeOfBox;
														return;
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
			return this.CloneEdgeFinderBasedonContrast(command as EdgeFinderBasedonContrast);
		}

		/// <summary>
		/// Copies every setting field by field into a new command. A null or mismatched command
		/// throws when its properties are read.
		/// </summary>
		public EdgeFinderBasedonContrast CloneEdgeFinderBasedonContrast(EdgeFinderBasedonContrast command)
		{
			return new EdgeFinderBasedonContrast
			{
				AngleStart = command.AngleStart,
				AngleExtend = command.AngleExtend,
				ScaleMin = command.ScaleMin,
				ScaleMax = command.ScaleMax,
				NrMatches = command.NrMatches,
				MaxOverlap = command.MaxOverlap,
				SubPixel = command.SubPixel,
				Greediness = command.Greediness,
				Contrast = command.Contrast,
				Subtract = command.Subtract
			};
		}

		public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
		{
			this.ReadXmlEdgeFinderBasedonContrast(reader, command as EdgeFinderBasedonContrast);
		}

		/// <summary>
		/// Reads child elements until the end tag named EdgeFinderBasedonContrast, then consumes
		/// that tag so the caller continues after this command. Unknown elements are skipped, and
		/// settings that are absent keep their current values on command.
		/// </summary>
		public void ReadXmlEdgeFinderBasedonContrast(XmlReader reader, EdgeFinderBasedonContrast command)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						switch (reader.Name)
						{
							case "AngleStart":
								// Doubles are parsed with the invariant culture to match the R
								// round-trip format that WriteXml uses, so 0.5 reads back as 0.5
								// on any machine culture.
								command.AngleStart = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "AngleExtend":
								command.AngleExtend = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "ScaleMin":
								command.ScaleMin = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "ScaleMax":
								command.ScaleMax = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "NrMatches":
								command.NrMatches = int.Parse(reader.ReadString());
								break;
							case "MaxOverlap":
								command.MaxOverlap = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "SubPixel":
								// Enum.Parse accepts only the enum's names or numbers and throws
								// on anything else.
								command.SubPixel = (ENSubPixel)Enum.Parse(typeof(ENSubPixel), reader.ReadString());
								break;
							case "Greediness":
								command.Greediness = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							case "Contrast":
								command.Contrast = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;
							// Both Substract and Subtract set the Subtract setting, while WriteXml
							// writes only Subtract.
							case "Substract":
								command.Subtract = bool.Parse(reader.ReadString());
								break;
							case "Subtract":
								command.Subtract = bool.Parse(reader.ReadString());
								break;
							default:
								break;
						}

						break;
					case XmlNodeType.EndElement:
						if (reader.Name == "EdgeFinderBasedonContrast")
						{
							reader.ReadEndElement();
							return;
						}

						break;
					default:
						break;
				}
			}
		}

		public override void WriteXml(XmlWriter writer, BaseImageProcessingCommand command)
		{
			this.WriteXmlEdgeFinderBasedonContrast(writer, command as EdgeFinderBasedonContrast);
		}

		public void WriteXmlEdgeFinderBasedonContrast(XmlWriter writer, EdgeFinderBasedonContrast command)
		{
			// The start tag is the runtime type name, and the reader's end-tag check expects that
			// name to be EdgeFinderBasedonContrast.
			writer.WriteStartElement(command.GetType().Name);

			writer.WriteElementString("AngleStart", command.AngleStart.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("AngleExtend", command.AngleExtend.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("ScaleMin", command.ScaleMin.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("ScaleMax", command.ScaleMax.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("NrMatches", command.NrMatches.ToString());
			writer.WriteElementString("MaxOverlap", command.MaxOverlap.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("SubPixel", command.SubPixel.ToString());
			writer.WriteElementString("Greediness", command.Greediness.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("Contrast", command.Contrast.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("Subtract", command.Subtract.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}
	}
}
