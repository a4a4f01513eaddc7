/*
 * Shared entry point that opens the advanced shape model dialog and captures teach images. Before
 * use, callers pass it the view area service and viewmodel, the editor viewmodel and an owner
 * window through the Set methods; the two commands built in the constructor read these fields when
 * they execute. The shape model command fits the find angles into the teach range and runs one
 * search. It then opens a modal dialog while a reactive subscription reruns the search whenever a
 * find-related property of the model changes. Each search copies the editor's current command list
 * into one reused program and executes it against the view area.
 */
using WELRORA.BridgeInterfaces;
using System;
using System.Xml.Serialization;
using WELRORA.Wpf.MVVM;
using WELRORA.UtilsManaged;
using System.Reactive.Linq;
using System.Linq;
using WELRORA.Halcon.VersionIndependent.ViewModel;
using WELRORA.Halcon.VersionIndependent.Views;
using System.Windows.Input;
using System.Windows;
using WELRORA.SharedClasses;


namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
    public sealed class ImageProcessingEditorSingleton
    {
        #region Data

        /// <summary>
        /// Created once when the class is first used; the constructor is public, but the dialog
        /// code reads the owner window from Instance, not from the object running the command.
        /// </summary>
        public static ImageProcessingEditorSingleton Instance { get; } = new ImageProcessingEditorSingleton();
        private IViewAreaDrawService _viewareaservice;
        private IViewAreaDrawViewModel _viewareadrawviewmodel;
        private ViewModelImageProcessingEditor _editor = null;
        private Window _owner;

        /// <summary>
        /// Reused for every search; FindShapeModel overwrites its command list each time, so it
        /// always holds the list from the most recent search.
        /// </summary>
        private ImageProcessingProgram _program = new ImageProcessingProgram();

        public ICommand SetFindShapeModelParametersCommand { get; private set; }
        public ICommand GetProcessedImageCommand { get; private set; }
        
        #endregion

        public ImageProcessingEditorSingleton()
        {
            InitCommands();
        }
        /// <summary>
        /// dient om de singleton te voorzien van viewmodel en viewarea service
        /// </summary>
        /// <param name="viewareadrawviewmodel"></param>
        /// <param name="viewareaservice"></param>
        public void SetIViewAreaDrawViewModel(IViewAreaDrawViewModel viewareadrawviewmodel, IViewAreaDrawService viewareaservice)
        {
            _viewareadrawviewmodel = viewareadrawviewmodel;
            // FindShapeModel and GetProcessedImage call this service without a null check, so it
            // must be set before either command executes.
            _viewareaservice = viewareaservice;
        }

        public void SetImageProcessingEditor(ViewModelImageProcessingEditor editor)
        {
            // While this stays null, FindShapeModel does nothing, so the dialog still opens but no
            // search result is produced.
            _editor = editor;
        }

        public void SetOwner(Window owner)
        {
            _owner = owner;
        }

        public Window GetOwner()
        {
            return _owner;
        }

        /// <summary>
        /// Hier gaan we de required commands initialiseren
        /// </summary>
        private void InitCommands()
        {
            // SetFindShapeModelParameters() and GetProcessedImage() run here only to build and
            // return the lambdas; the work happens later, when a command executes with its
            // parameter.
            SetFindShapeModelParametersCommand = new DelegateCommand(SetFindShapeModelParameters(), "ImageProcessingEditorSingleton.SetFindShapeModelParameters", true);
            GetProcessedImageCommand = new DelegateCommand(GetProcessedImage(), "ImageProcessingEditorSingleton.GetProcessedImage", true);
        }

        /// <summary>
        /// Set during every search so that PropertyChanged events raised while a search runs do not
        /// start another search from the subscription.
        /// </summary>
        private bool _busy = false;
        private Action<object> SetFindShapeModelParameters()
        {
            return (x) =>
            {
                // The parameter must be a ShapeModel that has already been taught; anything else,
                // including null, leads to the warning message box.
                ShapeModel currentmodel = x as ShapeModel;
                if (currentmodel != null && currentmodel.TeachedShapeModel != null)
                {
                    // Fitting applies only to a teach range below 360. Example: teach start 10,
                    // extend 90; find start 50, extend 120. The extend becomes 90, then 50 + 90 =
                    // 140 exceeds 100, so the find start is set to 10.
                    if (currentmodel.TeachAngleExtend < 360)
                    {
                        if (currentmodel.FindAngleExtend > currentmodel.TeachAngleExtend)
                        {
                            currentmodel.FindAngleExtend = currentmodel.TeachAngleExtend;
                        }
                        if (currentmodel.FindAngleStart < currentmodel.TeachAngleStart ||
                            currentmodel.FindAngleStart + currentmodel.FindAngleExtend > currentmodel.TeachAngleStart + currentmodel.TeachAngleExtend)
                        {
                            currentmodel.FindAngleStart = currentmodel.TeachAngleStart;
                        }
                    }

                    // The dialog's viewmodel receives the model object itself; the subscription
                    // below listens on that same object.
                    ViewModelShapeModel vm = new ViewModelShapeModel(currentmodel, true);
                    ViewWindowAdvancedShapeModelSettings current = new ViewWindowAdvancedShapeModelSettings();
                    current.DataContext = vm;
                    vm.SetOwner(current);

                    // Created before the first search so the catch below can dispose it if that
                    // search throws; otherwise it lasts until the dialog closes.
                    IDisposable subscription = System.Reactive.Linq.Observable.FromEventPattern(currentmodel, "PropertyChanged")
                        .Subscribe(evt =>
                    {
                        if (!_busy)
                        {
                            System.ComponentModel.PropertyChangedEventArgs s = evt.EventArgs as System.ComponentModel.PropertyChangedEventArgs;
                            // Only property names listed in ShapeModel.FindProperties start a new
                            // search; other changes are ignored.
                            if (s != null && ShapeModel.FindProperties.Contains(s.PropertyName))
                            {
                                try
                                {
                                    _busy = true;
                                    Mouse.OverrideCursor = Cursors.Wait;
                                    // Runs synchronously with a wait cursor; a failing search is
                                    // reported as a progress message, so the exception does not
                                    // leave the event handler.
                                    this.FindShapeModel(currentmodel);
                                }
                                catch (Exception exc)
                                {
                                    // prevent exception when shapemodel empty
                                    Utils.HandleExpectedException(exc);
                                    Utils.ReportProgress("Shapemodel not found, please adjust your find parameters");
                                }
                                finally
                                {
                                    _busy = false;
                                    Mouse.OverrideCursor = null;
                                    // The memory cache is cleared and set again after every
                                    // search, whether it succeeded or failed.
                                    HalconVersionIndependent.GetHalconExecuteImageProcessing().ClearMemoryCache();
                                    HalconVersionIndependent.GetHalconExecuteImageProcessing().SetMemoryCache();
                                }
                            }
                        }
                    });

                    // The first search runs before the dialog opens, so it shows a current result;
                    // unlike the handler, exceptions here are passed on to the caller.
                    try
                    {
                        _busy = true;
                        Mouse.OverrideCursor = Cursors.Wait;
                        this.FindShapeModel(currentmodel);
                    }
                    catch
                    {
                        // When the first search fails the dialog is never shown; the subscription
                        // is released before the exception goes up.
                        subscription.Dispose();
                        throw;
                    }
                    finally
                    {
                        // Resetting _busy here is what lets later property changes start searches
                        // again.
                        _busy = false;
                        Mouse.OverrideCursor = null;
                        HalconVersionIndependent.GetHalconExecuteImageProcessing().ClearMemoryCache();
                        HalconVersionIndependent.GetHalconExecuteImageProcessing().SetMemoryCache();
                    }

                    try
                    {
                        current.Owner = ImageProcessingEditorSingleton.Instance.GetOwner();
                        // ShowDialog blocks until the window closes; searches triggered by edits
                        // in the dialog run during this call.
                        current.ShowDialog();
                        // After closing, the DataContext and the viewmodel's owner are cleared,
                        // which removes the links between window and viewmodel.
                        current.DataContext = null;
                        vm.ClearOwner();
                    }
                    finally
                    {
                        // Disposed even if showing the dialog throws, so the model's events stop
                        // starting searches once this command returns.
                        subscription?.Dispose();
                    }
                }
                else
                {
                    // In this branch the model is not changed; the user only sees a warning.
                    WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(this.GetOwner(),
                        Resources.Shapemodel_Has_Not_Been_Teached,
                        Resources.Shapemodel_Warning,
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation,
                        MessageBoxResult.OK,
                        false);
                }

            };
        }

        private Action<object> GetProcessedImage()
        {
            return (x) =>
            {
                ShapeModel currentmodel = x as ShapeModel;
                if(currentmodel != null)
                {
                    // Stores the image currently loaded in the view area as the model's teach
                    // image; a parameter that is not a ShapeModel does nothing.
                    currentmodel.TeachImage = _viewareaservice.GetByteArrayFromLoadedImage(true);
                }
            };
        }

        private void FindShapeModel(ShapeModel shapemodel)
        {
            if (_editor != null)
            {
                // Copying the editor's list each time makes the search run the pipeline exactly as
                // it stands in the editor now.
                _program.ImageProcessingCommandList = _editor.ImageProcessingCommandList;
                // The processing data is cleared from the view area first, and then the object
                // returned by Execute is disposed as the using block ends.
                using (HalconVersionIndependent.GetHalconExecuteImageProcessing().Execute(_program, shapemodel, _viewareaservice, true))
                {
                    _viewareaservice.ClearProcessingData();
                }
            }
        }


    }
}
