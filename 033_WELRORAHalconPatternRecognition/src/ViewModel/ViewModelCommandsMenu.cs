/*
 * Builds the two-level command palette for the image processing editor: a main menu of two
 * categories and, under each, a list of command entries with icon path, tooltip and command
 * object. The constructor fills all three lists once. MainMenuChoice holds a category's tooltip
 * text, and SubMenuChoices returns the image-based list when that text equals the image-filters
 * resource string, otherwise the region-based list. Changing MainMenuChoice raises notifications
 * for both properties so a bound submenu refreshes. The command objects stored here serve as
 * prototypes: the editor clones an entry's command when the user adds it to a program.
 */
using System.Collections.Generic;
using WELRORA.UtilsManaged45;

namespace WELRORA.Halcon.PatternRecognition.ViewModel
{
    /// <summary>
    /// The base class supplies OnPropertyChanged, called below with property names as plain
    /// strings, so a renamed property must also be renamed in those strings.
    /// </summary>
    public class ViewModelCommandsMenu: SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Starts on the image-filters category, so SubMenuChoices returns ImageBasedCommands
        /// before any selection is made. SubMenuChoices compares by string value, so this must be
        /// exactly the same resource text as the first main menu entry's CommandTooltip.
        /// </summary>
        private string _mainMenuChoice = Resources.Menu_Image_filters;

        /// <summary>
        /// Category entries; the first entry's CommandTooltip is the same resource text that
        /// SubMenuChoices tests for.
        /// </summary>
        public List<ImageProcessingMainMenuItem> MainMenu { get; set; }

        /// <summary>
        /// Returned by SubMenuChoices while MainMenuChoice is the image-filters text.
        /// </summary>
        public List<ImageProcessingCommandMenuItem> ImageBasedCommands { get; set; }

        /// <summary>
        /// Returned by SubMenuChoices for every other MainMenuChoice value.
        /// </summary>
        public List<ImageProcessingCommandMenuItem> RegionBasedCommands { get; set;  }

        public string MainMenuChoice
        {
            get
            {
                return _mainMenuChoice;
            }
            set
            {
                // Only an actual change notifies. SubMenuChoices is computed, so it needs its own
                // notification here, or bound lists would keep showing the previous category.
                if (_mainMenuChoice != value)
                {
                    _mainMenuChoice = value;
                    OnPropertyChanged("MainMenuChoice");
                    OnPropertyChanged("SubMenuChoices");
                }
            }
        }

        public List<ImageProcessingCommandMenuItem> SubMenuChoices
        {
            get
            {
                // Any value other than the image-filters text, including null or an unknown
                // string, falls through to the region-based list; for example, setting
                // MainMenuChoice to the segmentation tooltip yields RegionBasedCommands.
                if (MainMenuChoice == Resources.Menu_Image_filters)
                {
                    return ImageBasedCommands;
                }
                return RegionBasedCommands;
            }
        }

        /// <summary>
        /// The lists are created once here; their public setters can replace them later, but no
        /// change notification is raised when that happens.
        /// </summary>
        public ViewModelCommandsMenu()
        {
            MainMenu = new List<ImageProcessingMainMenuItem>()
            {
                new ImageProcessingMainMenuItem()
                {
                    ImageResourceName = "../Resources/filter.png",
                    CommandTooltip = Resources.Menu_Image_filters
                },
                new ImageProcessingMainMenuItem() 
                {
                    ImageResourceName = "../Resources/segmentation.png",
                    CommandTooltip = Resources.Menu_Image_segmentation
                }
            };
            // Five image-level prototypes. The invert entry builds
            // InvertRegionOrImageImageProcessingCommand with Image set to true, while the region
            // list reuses the same class and icon with Image set to false, so the two entries
            // differ only in that flag and their tooltip.
            ImageBasedCommands = new List<ImageProcessingCommandMenuItem>()
            {
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/channel.png",
                    CommandTooltip = Resources.Sub_Filters_Color_Channel,
                    Command = new AccessChannelImageProcessingCommand()
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/smooth.png",
                    CommandTooltip = Resources.Sub_Filters_Smoothen_Image,
                    Command = new SmoothenImageProcessingCommand()
                },
                 new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/anisotropic.png",
                    CommandTooltip = Resources.Sub_Filters_Anisotropic,
                    Command = new AnisotropicDiffusionImageProcessingCommand()
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/invert.png",
                    CommandTooltip = Resources.Sub_Filters_Invert,
                    Command = new InvertRegionOrImageImageProcessingCommand(true){Image = true}
                },
                 new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/selectcolor.png",
                    CommandTooltip = Resources.Sub_Filters_Select_Analysis_Colors,
                    Command = new SetColorImageProcessingCommand()
                }
            };
            // Fourteen region-level prototypes. The ROI and threshold entries are the ones the
            // editor feeds from mouse events: a press records an ROI start point or samples a
            // threshold brightness, and a release fills in the ROI corners.
            RegionBasedCommands = new List<ImageProcessingCommandMenuItem>()
            {
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/roi.png",
                    CommandTooltip = Resources.Sub_Region_Of_Interest,
                    Command = new RegionOfInteresImageProcessingCommand()
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/pipet.png",
                    CommandTooltip = Resources.Sub_Threshold,
                    Command = new ThresholdImageProcessingCommand()
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/shapemodel.png",
                    CommandTooltip = Resources.Sub_Shapemodel,
                    Command = new ShapeModel()
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/resize.png",
                    CommandTooltip = Resources.Sub_ResizeRegion,
                    Command = new ResizeRegionImageProcessingCommand()
                },
                 new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/erosion.png",
                    CommandTooltip = Resources.Sub_Erosion,
                    Command = new ErosionImageProcessingCommand()
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/dilation.png",
                    CommandTooltip = Resources.Sub_Dilation,
                    Command = new DilationImageProcessingCommand()
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/fillup.png",
                    CommandTooltip = Resources.Sub_FillUp,
                    Command = new FillUpShapeImageProcessingCommand()
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/selectsize.png",
                    CommandTooltip = Resources.Sub_SelectRegionBasedOnSize,
                    Command = new RegionSelectionSizeOrArea()
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/closest.png",
                    CommandTooltip = Resources.Sub_SelectClosestRegion,
                    Command = new ClosestRegionsToRowColumn()
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/circularityorrectangularity.png",
                    CommandTooltip = Resources.Sub_SelectCircularOrRectangular,
                    Command = new CircularityorRectangularityImageProcessingCommand()
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/transformshape.png",
                    CommandTooltip = Resources.Sub_TransformToShape,
                    Command = new TransformRegionImageProcessingCommand()
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/invert.png",
                    CommandTooltip = Resources.Sub_Invert_Region,
                    Command = new InvertRegionOrImageImageProcessingCommand(true){Image = false}
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/remember.png",
                    CommandTooltip = Resources.Sub_Remember,
                    Command = new RememberCurrentRegionImageProcessingCommand()
                },
                new ImageProcessingCommandMenuItem()
                {
                    ImageResourceName = "../Resources/edges.png",
                    CommandTooltip = Resources.Sub_Edge_Finder,
                    Command = new EdgeFinderBasedonContrast()
                }
            };
        }
    }
}
