/*
 * Tests the image processing program service built from the ImageProcessingContainer. A program
 * with many command kinds survives a save to bytes and a load back. Running a program applies its
 * commands in order and can stop at a selected one. Loading maps an older element name and skips
 * unknown ones, and the Halcon licence check fails when no matching Halcon is installed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WELRORA.ImageProcessing.Bootstrap;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.ImageProcessing.ViewModels;
using Xunit;

namespace WELRORA.ImageProcessing.Tests
{
    public class ImageProcessingTests
    {
        /// <summary>
        /// Each call builds a fresh container, so every test gets its own program service and its
        /// own string-keyed command services, which the program service calls take along.
        /// </summary>
        private static (IImageProcessingProgramService service, Dictionary<string, IImageProcessingCommandService> commands) Services()
        {
            var container = new ImageProcessingContainer().Bootstrap();
            container.Build();
            return (container.Resolve<IImageProcessingProgramService>(), CommandServiceResolverHelper.ResolveCommandServices(container));
        }

        [Fact]
        public void ProgramSavedAsScriptLoadsBackUnchanged()
        {
            var (service, commands) = Services();
            var threshold = new ThresholdImageProcessingCommand { UseColorChannel = true, ColorSpace = "hsi" };
            // With UseColorChannel set the command has three thresholds. Index 0 is edited in
            // place, index 1 replaced and index 2 left on automatic, which gives the 40, 90, 0
            // checked after loading.
            threshold.Thresholds[0].Threshold2 = 40;
            threshold.Thresholds[1] = new Threshold { Threshold1 = 50, Threshold2 = 90 };
            threshold.Thresholds[2] = new Threshold { AutoThreshold = true };
            var program = new ImageProcessingProgram
            {
                ImageProcessingCommandList = new List<BaseImageProcessingCommand>
                {
                    new AccessChannelImageProcessingCommand { ColorSpace = "hsv", ChannelNr = 2, BWMode = true },
                    new SetColorImageProcessingCommand { LineColor = ENColors.green },
                    new DilationImageProcessingCommand { StructElement = ENStructuringElements.Circle, Diameter = 7.25 },
                    new ClosestRegionsToRowColumn { Row = 120, Col = 80, RowNegDist = 5, Nearest = true },
                    new RememberNewCurrentRegionImageProcessingCommand { Label = "pad" },
                    new ShapeModel { Name = "mark", TeachAngleExtend = 90, FindMinScore = 0.7, TeachedShapeModel = new byte[] { 1, 2, 3 } },
                    threshold,
                }
            };

            // The serialized program is the script byte array that SerializeFromByteArray reads
            // back with the same command services.
            byte[] script = service.SerializeToByteArray(program, commands);
            var loaded = service.SerializeFromByteArray(script, commands);

            // Same command types in the same order shows each element was restored as its own
            // class.
            Assert.Equal(program.ImageProcessingCommandList.Select(c => c.GetType()), loaded.ImageProcessingCommandList.Select(c => c.GetType()));
            // Serializing the loaded program again must give the very same bytes, so no field is
            // lost or changed on the way.
            Assert.Equal(script, service.SerializeToByteArray(loaded, commands));
            var shape = (ShapeModel)loaded.ImageProcessingCommandList[5];
            Assert.Equal(new byte[] { 1, 2, 3 }, shape.TeachedShapeModel);
            Assert.Equal(0.7, shape.FindMinScore);
            Assert.Equal(7.25, ((DilationImageProcessingCommand)loaded.ImageProcessingCommandList[2]).Diameter);
            var thresholds = ((ThresholdImageProcessingCommand)loaded.ImageProcessingCommandList[6]).Thresholds;
            Assert.Equal(new[] { 40, 90, 0 }, thresholds.Select(t => t.Threshold2));
        }

        [Fact]
        public void RunningAProgramAppliesItsCommandsInOrderUpToTheSelectedOne()
        {
            var (service, commands) = Services();
            var first = new SetColorImageProcessingCommand { LineColor = ENColors.green };
            var program = new ImageProcessingProgram
            {
                ImageProcessingCommandList = new List<BaseImageProcessingCommand> { first, new SetColorImageProcessingCommand { LineColor = ENColors.orange } }
            };
            var drawing = new ViewModelDrawingItems();

            // A full run applies both SetColor commands; the drawing ends with one item whose
            // colour comes from the second.
            service.ImageProcessingProgramExecute(program, commands, drawing);
            Assert.Equal(ENColors.orange, drawing.DrawingItems.Single().Color);

            // With the first command selected the run stops after it. The drawing again holds a
            // single item, now green, so a run starts from fresh drawing items rather than adding
            // to the last run's.
            service.ImageProcessingProgramExecute(program, commands, drawing, null, SelectedCommand: first);
            Assert.Equal(ENColors.green, drawing.DrawingItems.Single().Color);
        }

        // The service UI (which runs this check before every editor and analysis) holds a WPF window
        // and does not load under Mono, so the check is tested as the service UI calls it.
        [Fact]
        public void HalconLicenceCheckFailsWithoutAnInstalledAndLicensedHalcon()
        {
            // These variables are process-wide, so their old values are kept here and put back in
            // finally.
            string root = Environment.GetEnvironmentVariable("HALCONROOT"), arch = Environment.GetEnvironmentVariable("HALCONARCH");
            // The architecture is set to match the process's bitness, so only HALCONROOT varies
            // between the three checks.
            string processArch = Environment.Is64BitProcess ? "x64-linux" : "x86-linux";
            try
            {
                Environment.SetEnvironmentVariable("HALCONROOT", null);
                Environment.SetEnvironmentVariable("HALCONARCH", processArch);
                Assert.False(HOperatorSetHelpers.VerifyIfHalconAvailableAndHalconLicenseValid());

                // Another Halcon version is not accepted.
                Environment.SetEnvironmentVariable("HALCONROOT", "/opt/halcon-12.0");
                Assert.False(HOperatorSetHelpers.VerifyIfHalconAvailableAndHalconLicenseValid());

                // The right version still needs the engine to report it (no engine, no licence here).
                Environment.SetEnvironmentVariable("HALCONROOT", "/opt/halcon-20.11");
                Assert.False(HOperatorSetHelpers.VerifyIfHalconAvailableAndHalconLicenseValid());
            }
            finally
            {
                Environment.SetEnvironmentVariable("HALCONROOT", root);
                Environment.SetEnvironmentVariable("HALCONARCH", arch);
            }
        }

        [Fact]
        public void LoadingMapsTheOldRememberElementAndSkipsUnknownCommands()
        {
            var (service, commands) = Services();
            var program = new ImageProcessingProgram
            {
                ImageProcessingCommandList = new List<BaseImageProcessingCommand> { new RememberNewCurrentRegionImageProcessingCommand { Label = "old" } }
            };
            // The saved script is UTF-8 XML, which lets the test edit it as text.
            string xml = Encoding.UTF8.GetString(service.SerializeToByteArray(program, commands));
            // The command's element is renamed to the older name, and an unknown element is put
            // first in the command list.
            string legacy = xml.Replace("RememberNewCurrentRegionImageProcessingCommand", "RememberCurrentRegionImageProcessingCommand")
                               .Replace("<ImageProcessingCommandList>", "<ImageProcessingCommandList><UnknownCommand><X>1</X></UnknownCommand>");

            var loaded = service.SerializeFromByteArray(Encoding.UTF8.GetBytes(legacy), commands);

            // Single shows the unknown element was skipped, and the type shows the old name was
            // read as the new command with its label.
            var remember = Assert.IsType<RememberNewCurrentRegionImageProcessingCommand>(loaded.ImageProcessingCommandList.Single());
            Assert.Equal("old", remember.Label);
        }
    }
}
