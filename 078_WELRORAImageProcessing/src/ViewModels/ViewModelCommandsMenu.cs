/*
 * Builds the fixed command menus for the image processing view: a top-level menu of four
 * categories and one list of command items per category, where each item pairs an icon path and a
 * tooltip with a new command instance. MainMenuChoice holds the selected category as a display
 * string. SubMenuChoices maps that string back to one of the four command lists. A binding on
 * SubMenuChoices is refreshed through the extra change notification that the MainMenuChoice setter
 * raises. All lists are filled once in the constructor, and no code shown here adds to them later.
 */
using System.Collections.Generic;
using WELRORA.ImageProcessing.Generics;
using WELRORA.ImageProcessing.Models;
using WELRORA.UtilsManaged45;

namespace WELRORA.ImageProcessing.ViewModels
{
    public class ViewModelCommandsMenu : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Category entries carry only an icon and a tooltip, with no command. Their tooltips are
        /// the same Resources strings that SubMenuChoices compares MainMenuChoice against.
        /// </summary>
        public List<ImageProcessingMainMenuItem> MainMenu { get; set; }
        /// <summary>
        /// The four command lists are plain settable properties. Assigning a new list raises no
        /// change notification, so a view bound to SubMenuChoices keeps showing the old list until
        /// MainMenuChoice changes.
        /// </summary>
        public List<ImageProcessingCommandMenuItem> ImageBasedCommands { get; set; }
        public List<ImageProcessingCommandMenuItem> RegionBasedCommands { get; set; }
        public List<ImageProcessingCommandMenuItem> SelectionBasedCommands { get; set; }
        public List<ImageProcessingCommandMenuItem> MeasurementBasedCommands { get; set; }

        public ViewModelCommandsMenu()
        {
            // The order here matches the order of the checks in SubMenuChoices: filters,
            // segmentation, selection, then measurements.
            MainMenu = new List<ImageProcessingMainMenuItem>()
            {
                new ImageProcessingMainMenuItem() {ImageResourceName = "../Resources/filter.png", CommandTooltip = Resources.Menu_Image_filters },
                new ImageProcessingMainMenuItem() {ImageResourceName = "../Resources/segmentation.png", CommandTooltip = Resources.Menu_Image_segmentation },
                new ImageProcessingMainMenuItem() {ImageResourceName = "../Resources/selection.png", CommandTooltip = Resources.Menu_Image_selection },
                new ImageProcessingMainMenuItem() {ImageResourceName = "../Resources/measure.png", CommandTooltip = Resources.Menu_Image_measurements },
            };

            // Each entry gets its own command instance, so no command object is shared between
            // menu items. The invert command appears here with Image set to true and again in
            // RegionBasedCommands with Image set to false. The two entries share an icon but are
            // separate instances. The OCR and bar code items use literal tooltip text rather than
            // Resources entries.
            ImageBasedCommands = new List<ImageProcessingCommandMenuItem>()
            {
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/channel.png", CommandTooltip = Resources.Sub_Filters_Color_Channel, Command = new AccessChannelImageProcessingCommand()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/smooth.png", CommandTooltip = Resources.Sub_Filters_Smoothen_Image, Command = new SmoothenImageProcessingCommand()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/anisotropic.png", CommandTooltip = Resources.Sub_Filters_Anisotropic, Command = new AnisotropicDiffusionImageProcessingCommand()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/invert.png", CommandTooltip = Resources.Sub_Filters_Invert, Command = new InvertRegionOrImageImageProcessingCommand(){Image = true}},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/selectcolor.png", CommandTooltip = Resources.Sub_Filters_Select_Analysis_Colors, Command = new SetColorImageProcessingCommand()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/ocr.png", CommandTooltip = "OCR", Command = new DeepOcrCommand()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/barcode.png", CommandTooltip = "Data code or bar code", Command = new BarCodeOrDataCodeCommand()}
            };

            // Segmentation category, returned by SubMenuChoices when MainMenuChoice equals
            // Resources.Menu_Image_segmentation. Its invert entry sets Image to false, unlike its
            // twin in ImageBasedCommands.
            RegionBasedCommands = new List<ImageProcessingCommandMenuItem>()
            {
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/roi.png", CommandTooltip = Resources.Sub_Region_Of_Interest, Command = new RegionOfInteresImageProcessingCommand()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/pipet.png", CommandTooltip = Resources.Sub_Threshold, Command = new ThresholdImageProcessingCommand()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/shapemodel.png", CommandTooltip = Resources.Sub_Shapemodel, Command = new ShapeModel()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/resize.png", CommandTooltip = Resources.Sub_ResizeRegion, Command = new ResizeRegionImageProcessingCommand()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/erosion.png", CommandTooltip = Resources.Sub_Erosion, Command = new ErosionImageProcessingCommand()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/dilation.png", CommandTooltip = Resources.Sub_Dilation, Command = new DilationImageProcessingCommand()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/fillup.png", CommandTooltip = Resources.Sub_FillUp, Command = new FillUpShapeImageProcessingCommand()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/transformshape.png", CommandTooltip = Resources.Sub_TransformToShape, Command = new TransformRegionImageProcessingCommand()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/invert.png", CommandTooltip = Resources.Sub_Invert_Region, Command = new InvertRegionOrImageImageProcessingCommand(){Image = false}},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/remember.png", CommandTooltip = Resources.Sub_Remember, Command = new RememberNewCurrentRegionImageProcessingCommand()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/edges.png", CommandTooltip = Resources.Sub_Edge_Finder, Command = new EdgeFinderBasedonContrast()},
            };

            // Selection category, returned when MainMenuChoice equals
            // Resources.Menu_Image_selection.
            SelectionBasedCommands = new List<ImageProcessingCommandMenuItem>()
            {
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/selectsize.png", CommandTooltip = Resources.Sub_SelectRegionBasedOnSize, Command = new RegionSelectionSizeOrArea()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/closest.png", CommandTooltip = Resources.Sub_SelectClosestRegion, Command = new ClosestRegionsToRowColumn()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/circularityorrectangularity.png", CommandTooltip = Resources.Sub_SelectCircularOrRectangular, Command = new CircularityorRectangularityImageProcessingCommand()},
            };

            // Measurement category, which SubMenuChoices also returns for any choice it does not
            // recognise.
            MeasurementBasedCommands = new List<ImageProcessingCommandMenuItem>()
            {
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/measuresize.png", CommandTooltip = Resources.Sub_MeasureSizeAreaOrAngle, Command = new MeasureSizeAreaOrAngle()},
                new ImageProcessingCommandMenuItem(){ImageResourceName = "../Resources/measurebetween.png", CommandTooltip = Resources.Sub_MeasureBetweenRegions, Command = new MeasureDistancesOrAnglesBetweenRegions() },
            };
        }

        /// <summary>
        /// Starts on the filters category, so SubMenuChoices returns ImageBasedCommands before any
        /// selection is made. This initializer runs before the constructor body.
        /// </summary>
        private string _mainMenuChoice = Resources.Menu_Image_filters;
        public string MainMenuChoice
        {
            get { return _mainMenuChoice; }
            set
            {
                // Equal strings skip both notifications, so choosing the current category again
                // does not make the bound sub menu reload.
                if (_mainMenuChoice != value)
                {
                    _mainMenuChoice = value;
                    OnPropertyChanged(nameof(MainMenuChoice));
                    // SubMenuChoices has no setter or backing field. This is the only place where
                    // its change is announced.
                    OnPropertyChanged(nameof(SubMenuChoices));
                }
            }
        }

        public List<ImageProcessingCommandMenuItem> SubMenuChoices
        {
            get
            {
                // Uses string equality against the resource text. For example, setting
                // MainMenuChoice to Resources.Menu_Image_selection fails the first two checks and
                // returns SelectionBasedCommands.
                if (MainMenuChoice == Resources.Menu_Image_filters)
                {
                    return ImageBasedCommands;
                }
                if (MainMenuChoice == Resources.Menu_Image_segmentation)
                {
                    return RegionBasedCommands;
                }
                if (MainMenuChoice == Resources.Menu_Image_selection)
                {
                    return SelectionBasedCommands;
                }
                // Fallback for the measurements category and for any string that matches none of
                // the three checks, including null or unknown text.
                return MeasurementBasedCommands;
            }
        }
    }
}
