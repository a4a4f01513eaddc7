/*
 * Serves as the one shared view model for the image processing editor, holding the lists, paths
 * and settings its views bind to. Callers hand it the drawing items, the program list and the
 * services through its Set methods. The three commands use that state to teach a shape model, to
 * copy the current image into the model as teach bytes, or to open the advanced find settings
 * dialog. While that dialog is open, a change to a find-related shape model property reruns the
 * whole program against the current drawing items. A busy flag stops one run from starting
 * another. SetServices and SetProgramList must have been called before a find can run.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using WELRORA.BarCodeDataCodeService;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Views;
using WELRORA.OCR.ServiceUI;
using WELRORA.ToolInspection.ServiceUI;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace WELRORA.ImageProcessing.ViewModels
{
    public sealed class ImageProcessingEditorSingleton : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// File names only; HalconImagePath and HalconResultImagePath join them to HalconPath when
        /// one is set.
        /// </summary>
        private const string consthalconimagename = @"halcon.png";
        private const string consthalconresultimagename = @"halconresult.png";


        #region Singleton definition

        /// <summary>
        /// Created once, eagerly, when the type is first used.
        /// </summary>
        public static ImageProcessingEditorSingleton Instance { get; } = new ImageProcessingEditorSingleton();
        #endregion

        #region Constructor
        public ImageProcessingEditorSingleton()
        {
            // Each command wraps the action returned by a factory method below; the action
            // receives the command parameter and casts it to ShapeModel.
            this.SetFindShapeModelParametersCommand = new DelegateCommand(this.SetFindShapeModelParameters(), "ImageProcessingEditorSingleton.SetFindShapeModelParameters", true);
            this.GetProcessedImageCommand = new DelegateCommand(this.GetProcessedImage(), "ImageProcessingEditorSingleton.GetProcessedImage", true);
            this.TeachShapeModelCommand = new DelegateCommand(this.TeachShapeModel(), "ImageProcessingEditorSingleton.TeachShapeModel", true);
            // The code type names are fetched once here, and BarDataCodeTypes and DataCodeTypes
            // return them unchanged.
            _barCodeTypes = AvailableCodeTypes.GetBarCodeTypes();
            _dataCodeTypes = AvailableCodeTypes.GetDataCodeTypes();
        }
        #endregion

        #region Backing members

        /// <summary>
        /// True while a find run is in progress. The dialog's property-changed handler returns
        /// early while it is set, so changes raised during a run do not start another run.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Owned by this instance: SetDrawingItems disposes the previous value before replacing it.
        /// </summary>
        private ViewModelDrawingItems _drawingItems;
        private AvailableServices _availableServies;

        /// <summary>
        /// Stored exactly as SetProgramList receives it, without copying. Reads go through ToList,
        /// so callers and find runs each work on a snapshot.
        /// </summary>
        private IList<BaseImageProcessingCommand> _programList;

        private List<string> _barCodeTypes;
        private List<string> _dataCodeTypes;
        private string _monitorTitleString;
        private bool _showResultPicture;

        private string _halconPath;
        #endregion  

        #region Properties

        public string AngleUnitInBrackets => UnitAnglePreset.UnitInBrackets;
        public Array AnisotropicFilters => Enum.GetValues(typeof(ENAnisotropicMode));

        /// <summary>
        /// Both color space names start as the rgb space's Name.
        /// </summary>
        private string _pictureColorSpaceName = AvailableColorSpaces.RGBspace.Name;
        public List<ColorSpace> ColorSpaces => AvailableColorSpaces.ColorSpaces;

        
        public string PictureColorSpaceName
        {
            get => _pictureColorSpaceName;
            set
            {
                // A new picture color space also becomes the selected one, raising both
                // notifications. SelectedColorSpaceName can still change later on its own without
                // touching this value.
                if (_pictureColorSpaceName != value)
                {
                    _pictureColorSpaceName = value;
                    OnPropertyChanged("PictureColorSpaceName");
                    SelectedColorSpaceName = value;
                }
            }
        }

        private string _selectedColorSpaceName = AvailableColorSpaces.RGBspace.Name;
        public string SelectedColorSpaceName
        {
            get => _selectedColorSpaceName;
            set
            {
                if (_selectedColorSpaceName != value)
                {
                    _selectedColorSpaceName = value;
                    OnPropertyChanged("SelectedColorSpaceName");
                }
            }
        }

        public List<string> BarDataCodeTypes { get => _barCodeTypes; }

        public List<string> DataCodeTypes { get => _dataCodeTypes; }

        /// <summary>
        /// TypeNr runs from 0 to 3 and equals each entry's index in the list.
        /// </summary>
        public List<DistanceType> DistanceTypes { get; } = new List<DistanceType>(4)
        {
            new DistanceType()
            {
                TypeNr = 0,
                Description = Resources.DistanceType_Shortest,
                ToolTip = Resources.DistanceType_Shortest_Tooltip,
            },
            new DistanceType()
            {
                TypeNr = 1,
                Description = Resources.DistanceType_Center,
                ToolTip = Resources.DistanceType_Center_Tooltip,
            },
            new DistanceType()
            {
                TypeNr = 2,
                Description = Resources.DistanceType_Manhattan_Shortest,
                ToolTip = Resources.DistanceType_Manhattan_Tooltip,
            },
            new DistanceType()
            {
                TypeNr = 3,
                Description = Resources.DistanceType_Manhatten_Center,
                ToolTip = Resources.DistanceType_Manhatten_Center_Tooltip,
            },
        };

        public string MonitorTitleString
        {
            get => _monitorTitleString;
            set
            {
                if(_monitorTitleString != value)
                {
                    _monitorTitleString = value;
                    OnPropertyChanged("MonitorTitleString");
                }
            }
        }

        public bool ShowResultPicture
        {
            get => _showResultPicture;
            set
            {
                if (_showResultPicture != value)
                {
                    _showResultPicture = value;
                    OnPropertyChanged("ShowResultPicture");
                }
            }
        }

        public string HalconPath
        {
            get => _halconPath;
            set
            {
                if( _halconPath != value)
                {
                    _halconPath = value;
                    OnPropertyChanged("HalconPath");
                }
            }
        }

        /// <summary>
        /// Example: HalconPath "out" gives "out\halcon.png" on Windows. With a null or empty
        /// HalconPath, the bare file name is returned, which resolves against the working
        /// directory.
        /// </summary>
        public string HalconImagePath { 
            get
            {
                if( !String.IsNullOrEmpty(this.HalconPath))
                {
                    return System.IO.Path.Combine(this.HalconPath, consthalconimagename);
                }
                return consthalconimagename; 
            }
        }

        /// <summary>
        /// Built the same way as HalconImagePath, but with the result file name.
        /// </summary>
        public string HalconResultImagePath
        {
            get
            {
                if ( !String.IsNullOrEmpty(this.HalconPath) )
                {
                    return System.IO.Path.Combine(this.HalconPath, consthalconresultimagename);
                }
                return consthalconresultimagename;
            }
        }

        public IOCRServiceUI OCRServiceUI { get; set; }

        public IBarCodeDataCodeServiceUI BarCodeOrDataCodeServiceUI { get; set; }

        public IToolInspectionServiceUI ToolInspectionServiceUI { get; set; }

        public ICommand AddCommand { get; private set; }

        public ICommand GetProcessedImageCommand { get; private set; }

        public ICommand SetFindShapeModelParametersCommand { get; private set; }

        public ICommand TeachShapeModelCommand { get; private set; }
        #endregion

        /// <summary>
        /// Takes ownership of the new items and disposes the old ones first. Passing null just
        /// disposes the current items, after which find runs and image copies do nothing.
        /// </summary>
        public void SetDrawingItems(ViewModelDrawingItems drawingItems)
        {
            _drawingItems?.Dispose();
            _drawingItems = drawingItems;
        }

        /// <summary>
        /// Returns a new list on each call, so callers can change it without touching the stored
        /// one. Throws if SetProgramList has not supplied a list yet.
        /// </summary>
        public List<BaseImageProcessingCommand> GetProgramList()
        {
            return this._programList.ToList();
        }

        public void SetProgramList(IList<BaseImageProcessingCommand> programList)
        {
            this._programList = programList;
        }

        /// <summary>
        /// The path string itself does not change; raising the notification makes bindings read the
        /// path again after the result file has been rewritten.
        /// </summary>
        public void UpdateResultPicture()
        {
            OnPropertyChanged("HalconResultImagePath");
        }

        public void SetServices(AvailableServices availableServices)
        {
            this._availableServies = availableServices;
        }

        #region HelperMethods

        /// <summary>
        /// Builds the action for the advanced find dialog. Only a ShapeModel with a taught model
        /// gets through; anything else shows a warning box. Before the dialog opens, the find angle
        /// window is clamped into the teach window and one find is run. The dialog is then shown
        /// modally, with live re-finding until it closes.
        /// </summary>
        private Action<object> SetFindShapeModelParameters()
        {
            return x =>
            {
                var shapemodel = x as ShapeModel;
                if (shapemodel != null && shapemodel.TeachedShapeModel != null)
                {
                    //limit max. Angle
                    if (shapemodel.TeachAngleExtend < 360)
                    {
                        //limit find angle extend
                        if (shapemodel.FindAngleExtend > shapemodel.TeachAngleExtend)
                        {
                            // Clamping applies only when the teach extent is below a full turn.
                            // Example: teach start 0, extent 90, find start 70, extent 120. The
                            // find extent drops to 90; then 70 + 90 exceeds 90, so below the find
                            // start is reset to 0, leaving a find window of 0 to 90.
                            shapemodel.FindAngleExtend = shapemodel.TeachAngleExtend;
                        }

                        //limit find angle start
                        if (shapemodel.FindAngleStart < shapemodel.TeachAngleStart
                                || shapemodel.FindAngleStart + shapemodel.FindAngleExtend > (shapemodel.TeachAngleStart + shapemodel.TeachAngleExtend))
                        {
                            // Resetting to the teach start keeps the window inside the teach
                            // range, because the find extent is already no larger than the teach
                            // extent.
                            shapemodel.FindAngleStart = shapemodel.TeachAngleStart;
                        }
                    }

                    // When the dialog closes, the subscription below is disposed first and then
                    // this view model.
                    using (var viewmodel = new ViewModelShapeModel(shapemodel, true))
                    {
                        
                        var dlg = new ViewWindowAdvancedShapeModelSettings() { DataContext = viewmodel };
                        // The view model has the dialog as its owner while the dialog is shown;
                        // ClearOwner below undoes this after the modal call returns.
                        viewmodel.SetOwner(dlg);

                        // Listens to the shape model itself, not the view model. Only property
                        // names listed in ShapeModel.FindProperties trigger a new find.
                        using (var _shapemodelpropertychanged = Observable.FromEventPattern(shapemodel, "PropertyChanged")
                            .Subscribe(evt =>
                            {
                                // Guard against re-entry: changes the shape model raises during a
                                // find run are ignored.
                                if (_busy)
                                {
                                    return;
                                }
                                if (evt.EventArgs is PropertyChangedEventArgs pchd && ShapeModel.FindProperties.Contains(pchd.PropertyName))
                                {
                                    // A failing find here is reported as a progress message
                                    // instead of escaping the event handler. The finally block
                                    // also runs after the early return, resetting the flag, the
                                    // cursor and the memory cache.
                                    try
                                    {
                                        _busy = true;
                                        Mouse.OverrideCursor = Cursors.Wait;
                                        this.FindShapeModel(shapemodel);
                                        return;
                                    }
                                    catch (Exception ex)
                                    {
                                        Utils.HandleExpectedException(ex, false);
                                        Utils.ReportProgress("Shapemodel not found, please adjust your find parameters");
                                    }
                                    finally
                                    {
                                        _busy = false;
                                        Mouse.OverrideCursor = null;
                                        HOperatorSetHelpers.ClearMemoryCache();
                                        HOperatorSetHelpers.SetMemoryCache();
                                    }
                                }
                            }
                            ))
                        {

                            try
                            {
                                // The first find runs before the dialog opens. Unlike in the
                                // handler above, an exception here is not caught: it leaves the
                                // action once the finally block has run.
                                _busy = true;
                                Mouse.OverrideCursor = Cursors.Wait;
                                this.FindShapeModel(shapemodel);
                            }
                            finally
                            {
                                _busy = false;
                                Mouse.OverrideCursor = null;
                                HOperatorSetHelpers.ClearMemoryCache();
                                HOperatorSetHelpers.SetMemoryCache();

                            }

                            // Blocks until the dialog closes; live re-finds happen during this
                            // call through the subscription.
                            UtilsParentWindowTracking.WrapAroundShowDialogWindow(dlg);

                            viewmodel.ClearOwner();
                        }
                    }
                }
                else
                {
                    // Shown both when the parameter is not a ShapeModel and when the model has no
                    // taught model.
                    Utils.MessageBoxImpl.MessageBoxShow(
                        UtilsParentWindowTracking.GetCurrentParent(),
                        Resources.Shapemodel_Has_Not_Been_Teached,
                        Resources.Shapemodel_Warning,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        MessageBoxResult.OK,
                        false);
                }
            };

        }

        /// <summary>
        /// Runs the full stored program, using a copy of the program list, against the current
        /// drawing items, and passes the shape model as the last argument. Does nothing without
        /// drawing items or a shape model, or when the services object has no program service.
        /// </summary>
        private void FindShapeModel(ShapeModel shapemodel)
        {
            if (_drawingItems != null && shapemodel != null)
            {
                var program = new ImageProcessingProgram()
                {
                    ImageProcessingCommandList = this._programList.ToList()
                };
                this._availableServies.ImageprocessingProgramService?.ImageProcessingProgramExecute(program, this._availableServies.ImageProcessCommandServiceDictionary, _drawingItems, null, shapemodel);
            }
        }

        /// <summary>
        /// Opens the teach dialog modally. The view model (built with false, where the find dialog
        /// passes true) and the view are both disposed when it closes.
        /// </summary>
        private Action<object> TeachShapeModel()
        {
            return x =>
            {
                var shapemodel = x as ShapeModel;
                if (shapemodel != null)
                {
                    using (var vm = new ViewModelShapeModel(shapemodel, false))
                    using (var shapemodelview = new ViewShapeModel())
                    {
                        shapemodelview.DataContext = vm;
                        UtilsParentWindowTracking.WrapAroundShowDialogWindow(shapemodelview);
                    }
                }
            };
        }

        /// <summary>
        /// Stores the current image as a byte array in TeachImage. Leaves the model unchanged if
        /// there are no drawing items, no image, or the parameter is not a ShapeModel.
        /// </summary>
        private Action<object> GetProcessedImage()
        {
            return new Action<object>(x =>
            {
                var shapemodel = x as ShapeModel;
                if(shapemodel != null)
                {
                    if (this._drawingItems?.Image != null)
                    {
                        shapemodel.TeachImage = HOperatorSetHelpers.HObjectToByteArray(_drawingItems?.Image);
                    }
                }
            });
        }
        #endregion
    }
}
