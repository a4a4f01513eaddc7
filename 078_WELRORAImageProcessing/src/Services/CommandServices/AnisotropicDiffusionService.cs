/*
 * Smooths both processed images with anisotropic diffusion, using the mode, contrast, theta and
 * iteration count held in the command. Execute downcasts the generic command and runs the same
 * filter on the reduced image and then on the unreduced one, so both keep the same processing.
 * Clone copies the four parameters, and the XML pair writes and reads them back, with doubles in
 * invariant culture.
 */
using System;
using System.Globalization;
using System.Xml;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;

namespace WELRORA.ImageProcessing.Services.CommandServices
{
    public class AnisotropicDiffusionService : BaseAbstractClassForCommandServices, IAnisotropicDiffusionService
    {
        #region Execute
        public override void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata)
        {
            AnsitropicDiffusionExecute(command as AnisotropicDiffusionImageProcessingCommand, processdata);
        }
        #endregion Execute

        #region AnisotropicDiffusion Execute & Clone
        public void AnsitropicDiffusionExecute(AnisotropicDiffusionImageProcessingCommand command, ImageProcessingData processdata)
        {
            // A command of another type arrives here as null from the as-cast in Execute, so
            // nothing is filtered.
            if (command == null || processdata == null) return;
            // The enum name of Mode is passed as the helper's mode string. The filtered image is
            // disposed as the using block ends, just after it has been assigned.
            using (var img = HOperatorSetHelpers.AnisotropicDiffusion(processdata.ReducedProcessedImage, command.Mode.ToString(), command.Contrast, command.Theta, command.Iterations)) processdata.ReducedProcessedImage = img;
            using (var img = HOperatorSetHelpers.AnisotropicDiffusion(processdata.UnreducedProcessedImage, command.Mode.ToString(), command.Contrast, command.Theta, command.Iterations)) processdata.UnreducedProcessedImage = img;
        }

        public override BaseImageProcessingCommand Clone(BaseImageProcessingCommand command)
        {
            return CloneAnisotropicDiffusion(command as AnisotropicDiffusionImageProcessingCommand);
        }
        public AnisotropicDiffusionImageProcessingCommand CloneAnisotropicDiffusion(AnisotropicDiffusionImageProcessingCommand command)
        {
            return new AnisotropicDiffusionImageProcessingCommand
            {
                Mode = command.Mode,
                Contrast = command.Contrast,
                Theta = command.Theta,
                Iterations = command.Iterations
            };
        }
        #endregion AnisotropicDiffusion Execute & Clone

        #region AnisotropicDiffusion ReadXml & WriteXml
        public override void ReadXml(XmlReader reader, BaseImageProcessingCommand command)
        {
            ReadXmlAnisotropicDiffusion(reader, command as AnisotropicDiffusionImageProcessingCommand);
        }
        /// <summary>
        /// Reads child elements until the end tag AnisotropicDiffusionImageProcessingCommand,
        /// consumes it and returns; unknown elements are skipped, and absent elements leave their
        /// property at its current value.
        /// </summary>
        public void ReadXmlAnisotropicDiffusion(XmlReader reader, AnisotropicDiffusionImageProcessingCommand command)
        {
            while (reader.Read())
            {

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "Mode":
                                // Enum.Parse throws ArgumentException for a name that is not an
                                // ENAnisotropicMode member.
                                command.Mode = (ENAnisotropicMode)Enum.Parse(typeof(ENAnisotropicMode), reader.ReadString());
                                break;
                            case "Contrast":
                                // Contrast and Theta are parsed with the invariant culture to
                                // match the writer, so a value written as 2.5 reads back as 2.5
                                // whatever the machine culture.
                                command.Contrast = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "Theta":
                                command.Theta = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "Iterations":
                                command.Iterations = int.Parse(reader.ReadString());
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
        public override void WriteXml(XmlWriter writer, BaseImageProcessingCommand command)
        {
            WriteXmlAnisotropicDiffusion(writer, command as AnisotropicDiffusionImageProcessingCommand);
        }

        /// <summary>
        /// Writes under the runtime type name, which the reader's end-tag check matches while that
        /// name is AnisotropicDiffusionImageProcessingCommand; Mode is stored by enum name so that
        /// Enum.Parse can restore it.
        /// </summary>
        public void WriteXmlAnisotropicDiffusion(XmlWriter writer, AnisotropicDiffusionImageProcessingCommand command)
        {
            writer.WriteStartElement(command.GetType().Name);
            writer.WriteElementString("Mode", command.Mode.ToString());
            writer.WriteElementString("Contrast", command.Contrast.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Theta", command.Theta.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Iterations", command.Iterations.ToString(CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }
        #endregion AnisotropicDiffusion ReadXml & WriteXml
    }
}
