/*
 * Builds the two-level image processing command menu: four main entries, each linked to one list
 * of command entries. MainMenuChoice holds the tooltip text of the chosen main entry.
 * SubMenuChoices picks the matching list by comparing that text with the Resources strings. Every
 * command entry is created in the constructor with its own new command object, so each entry holds
 * one command instance for as long as this viewmodel lives. The lists have public setters, so the
 * constructor's contents can be replaced afterwards.
 */
using WELRORA.BridgeInterfaces;
using System.Collections.Generic;
using System.Windows;
using WELRORA.Wpf.MVVM;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
    public class ViewModelCommandsMenu : SimpleINotifyPropertyChangedImplementation
    {

        /// <summary>
        /// The tooltip texts here also serve as the keys SubMenuChoices compares against, so they
        /// must come from the same Resources strings.
        /// </summary>
        public List<ImageProcessingMainMenuItem> MainMenu { get; set; }
        public List<ImageProcessingCommandMenuItem> ImageBasedCommands { get; set; }
        public List<ImageProcessingCommandMenuItem> RegionBasedCommands { get; set; }
        public List<ImageProcessingCommandMenuItem> SelectionBasedCommands { get; set; }
        public List<ImageProcessingCommandMenuItem> MeasurementBasedCommands { get; set; }

        /// <summary>
        /// Starts on the image filters entry, so SubMenuChoices first returns ImageBasedCommands.
        /// </summary>
        private string _mainMenuChoice = Resources.Menu_Image_filters;
        /// <summary>
        /// SubMenuChoices is raised along with MainMenuChoice because its value is derived from it.
        /// </summary>
        public string MainMenuChoice { get { return _mainMenuChoice; } set { if(_mainMenuChoice!= value ) { _mainMenuChoice = value; OnPropertyChanged(nameof(MainMenuChoice)); OnPropertyChanged(nameof(SubMenuChoices)); } } }
        public List<ImageProcessingCommandMenuItem> SubMenuChoices { get
            {
                // The texts are compared by value. A choice that matches none of the first three
                // falls through to MeasurementBasedCommands; this covers both the measurements
                // text and any unknown text.
                if (MainMenuChoice == Resources.Menu_Image_filters)
                {
                    return ImageBasedCommands;
                }
                if(MainMenuChoice == Resources.Menu_Image_segmentation)
                {
                    return RegionBasedCommands;
                }
                if(MainMenuChoice == Resources.Menu_Image_selection)
                {
                    return SelectionBasedCommands;
                }
                return MeasurementBasedCommands; 
            }
        }
        
        /// <summary>
        /// All five lists are filled here, so none of them is null after construction.
        /// </summary>
        public ViewModelCommandsMenu()
        {
            // The four main entries, in this order, each pairing a relative icon path with the
            // resource text that also selects its command list.
            this.MainMenu = new List<ImageProcessingMainMenuItem>()
            {
                new ImageProcessingMainMenuItem() { ImageResourceName = "../Resources/filter.png", CommandTooltip = Resources.Menu_Image_filters },
                new ImageProcessingMainMenuItem() { ImageResourceName = "../Resources/segmentation.png", CommandTooltip = Resources.Menu_Image_segmentation },
                new ImageProcessingMainMenuItem() { ImageResourceName = "../Resources/selection.png", CommandTooltip = Resources.Menu_Image_selection },
                new ImageProcessingMainMenuItem() { ImageResourceName = "../Resources/measure.png", CommandTooltip = Resources.Menu_Image_measurements }
            };

            // Five filter entries. The channel entry holds the AccessChannelImageProcessingCommand
            // type that ViewModelAccessChannel edits. The invert entry passes invertImage true and
            // also sets Image to true in its initializer.
            this.ImageBasedCommands = new List<ImageProcessingCommandMenuItem>()
            {
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/channel.png", CommandTooltip = Resources.Sub_Filters_Color_Channel, Command = new AccessChannelImageProcessingCommand()},
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/smooth.png", CommandTooltip = Resources.Sub_Filters_Smoothen_Image, Command = new SmoothenImageProcessingCommand()},
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/anisotropic.png", CommandTooltip = Resources.Sub_Filters_Anisotropic, Command = new AnisotropicDiffusionImageProcessingCommand() },
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/invert.png", CommandTooltip = Resources.Sub_Filters_Invert, Command = new InvertRegionOrImageImageProcessingCommand(invertImage:true) { Image = true } },
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/selectcolor.png", CommandTooltip = Resources.Sub_Filters_Select_Analysis_Colors, Command = new SetColorImageProcessingCommand()},
            };
            // Eleven region entries; the ShapeModel itself is used as the command object here. The
            // invert entry passes invertImage true, but its initializer sets Image to false.
            // Because an object initializer runs after the constructor, Image ends up false for
            // this entry.
            this.RegionBasedCommands = new List<ImageProcessingCommandMenuItem>()
            {
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/roi.png", CommandTooltip = Resources.Sub_Region_Of_Interest, Command = new RegionOfInteresImageProcessingCommand()},
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/pipet.png", CommandTooltip = Resources.Sub_Threshold, Command = new ThresholdImageProcessingCommand() },
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/shapemodel.png", CommandTooltip = Resources.Sub_Shapemodel, Command = new ShapeModel()},
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/resize.png", CommandTooltip = Resources.Sub_ResizeRegion, Command = new ResizeRegionImageProcessingCommand() },
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/erosion.png", CommandTooltip = Resources.Sub_Erosion, Command = new ErosionImageProcessingCommand()},
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/dilation.png", CommandTooltip = Resources.Sub_Dilation, Command = new DilationImageProcessingCommand()},
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/fillup.png", CommandTooltip = Resources.Sub_FillUp, Command = new FillUpShapeImageProcessingCommand() },
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/transformshape.png", CommandTooltip = Resources.Sub_TransformToShape, Command = new TransformRegionImageProcessingCommand() },
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/invert.png", CommandTooltip = Resources.Sub_Invert_Region, Command = new InvertRegionOrImageImageProcessingCommand(invertImage:true) { Image = false } },
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/remember.png", CommandTooltip = Resources.Sub_Remember, Command = new RememberNewCurrentRegionImageProcessingCommand()},
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/edges.png", CommandTooltip = Resources.Sub_Edge_Finder, Command = new EdgeFinderBasedonContrast()},
                
            };
            // Three selection commands; this list is returned only when MainMenuChoice equals the
            // selection resource text.
            this.SelectionBasedCommands = new List<ImageProcessingCommandMenuItem>()
            {
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/selectsize.png", CommandTooltip = Resources.Sub_SelectRegionBasedOnSize, Command = new RegionSelectionSizeOrArea()},
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/closest.png", CommandTooltip = Resources.Sub_SelectClosestRegion, Command = new ClosestRegionsToRowColumn()},
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/circularityorrectangularity.png", CommandTooltip = Resources.Sub_SelectCircularOrRectangular, Command = new CircularityorRectangularityImageProcessingCommand()},
            };
            // Two measurement commands; this list is also what SubMenuChoices returns for any
            // choice that matches none of the other three texts.
            this.MeasurementBasedCommands = new List<ImageProcessingCommandMenuItem>()
            {
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/measuresize.png", CommandTooltip = Resources.Sub_MeasureSizeAreaOrAngle, Command = new MeasureSizeAreaOrAngle() },
                new ImageProcessingCommandMenuItem() { ImageResourceName="../Resources/measurebetween.png", CommandTooltip = Resources.Sub_MeasureBetweenRegions, Command = new MeasureDistancesOrAnglesBetweenRegions()}
            };
        }
    }
}
