/*
 * Shows, adds, deletes, prints and opens the pictures stored on disk for one measurement. Picture
 * files are found in the machine's picture directory by a sample/measurement file-name pattern and
 * ordered by the index number encoded in each name. Each file is wrapped in an
 * ImageDataWithSelection whose Selected flag is bound to a toggle button. In HideControls mode the
 * toggles act as a single choice that SelectedImage reports. Otherwise several pictures can be
 * marked for deletion. Adding the first picture or removing the last one is reported to the owning
 * IUserControlWithPictureIcon.
 */
using ImageMeasurementTool.ViewModels;
using ImageMeasurementTool.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.MeasurementResultStats;
using WELRORA.ReportGeneratorUtilsStimulsoft;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A bindable picture entry: the setters raise PropertyChanged only when the value actually
    /// changes, which avoids redundant binding updates.
    /// </summary>
    public class ImageDataWithSelection : SimpleINotifyPropertyChangedImplementation
    {
        private string _imagePath;
        private bool _selected;

        public string ImagePath
        {
            get => _imagePath;
            set
            {
                if (_imagePath != value)
                {
                    _imagePath = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged();
                }
            }
        }
    }

    /// <summary>
    /// Interaction logic for UserControlMeasurementImages.xaml
    /// </summary>
    public partial class UserControlMeasurementImages : UserControl, INotifyPropertyChanged, ICanSelectMeasurementImage
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private MEAS_Measurements _meas;
        private MeasurementResultStatistics _measstat;
        private string[] _measpictures;
        private IUserControlWithPictureIcon _control;

        /// <summary>
        /// Both are taken from the Context singleton in the parameterless constructor and are
        /// shared by every button handler.
        /// </summary>
        private readonly MachineParameters _machineParameters;
        private readonly ITesterRepository _repository;
        
        private bool _hideControls;
        public bool HideControls
        {
            get => _hideControls; set
            {
                if(_hideControls != value)
                {
                    _hideControls = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// This collection is bound to icPictures. Its order is the sorted order from
        /// FillMeasPictures, with added pictures appended at the end.
        /// </summary>
        private ObservableCollection<ImageDataWithSelection> _imageItems = new ObservableCollection<ImageDataWithSelection>();

        public UserControlMeasurementImages()
        {
            InitializeComponent();
            var context = Context.GetInstance();
            // The context's parameters are cast to the concrete MachineParameters, because
            // PictureDir, GetPictureExtension and CurrentUser are used from it.
            _machineParameters = (MachineParameters)context.MachineParameters;
            _repository = context.TesterRepository;
        }

        public UserControlMeasurementImages(MEAS_Measurements meas, MeasurementResultStatistics measstat, IUserControlWithPictureIcon control, bool hideControls = false) : this()
        {
            _meas = meas;
            _measstat = measstat;
            _control = control;

            // Without a measurement the control stays blank: no DataContext, caption or picture
            // list is set.
            if (_meas == null)
                return;
            DataContext = this;

            // HideControls is set after DataContext, so bindings on it see the change
            // notification.
            HideControls = hideControls;

            textMeasurement.Text = string.Format(WELRORA.CondorSigma.Resources.F2_Pictures_for_measurement_nr_of_sample_nr, 
                meas.MEAS_MeasurementNr, meas.MEAS_SampleNr);

            FillMeasPictures();
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// A path is returned only in HideControls mode, where ToggleButton_Click keeps at most one
        /// item selected. In any other mode the result is null.
        /// </summary>
        public string SelectedImage()
        {
            if(HideControls)
            {
                var selItem = _imageItems.FirstOrDefault(s => s.Selected);
                if (selItem != null) return selItem.ImagePath;
                
            }
            return null;
        }

        private void FillMeasPictures()
        {
            _measpictures = Directory.GetFiles(_machineParameters.PictureDir,
                BaseMeasurement.MeasurementPicturesPattern(_meas.MEAS_SampleNr, _meas.MEAS_MeasurementNr));
            _imageItems.Clear();
            // Pictures are ordered numerically by the index parsed from each file name, not
            // alphabetically by path.
            var tempList = _measpictures.OrderBy(p => BaseMeasurement.PictureIndexNumberFromFileName(p))?.ToList();

            if (_measpictures.Length > 0)
            {
                foreach (var item in tempList)
                {
                    _imageItems.Add(new ImageDataWithSelection() { ImagePath = item });
                }
                // The first picture is preselected so that SelectedImage has a result without any
                // user action.
                _imageItems.FirstOrDefault().Selected = true;
            }

            icPictures.ItemsSource = _imageItems;
        }

        private void ButtonAddImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var pictureExtension = _machineParameters.GetPictureExtension();
                var filename = UtilsImageConversion.GetImageDialog(_machineParameters.PictureDir, pictureExtension);
                // New pictures are refused silently once 255 are listed.
                if (!string.IsNullOrEmpty(filename) && _imageItems.Count < 255)
                {
                    var pictureNr = 1;
                    if (_imageItems.Count > 0)
                    {
                        var lastElement = _imageItems.LastOrDefault();
                        if (lastElement != null)
                        {
                            // The new number continues from the last listed picture. For example,
                            // if the last file has index 3, the copy gets index 4. An empty list
                            // starts at 1.
                            pictureNr = BaseMeasurement.PictureIndexNumberFromFileName(lastElement.ImagePath);
                            pictureNr++;
                        }
                    }
                    var newFilename = Path.Combine(_machineParameters.PictureDir,
                        BaseMeasurement.SuggestFileNameMeasurementPicture(_meas.MEAS_SampleNr, _meas.MEAS_MeasurementNr, pictureNr, string.Empty) +
                        pictureExtension);
                    // If a file with the suggested name already exists, nothing is copied or
                    // listed, and no message is shown.
                    if (!File.Exists(newFilename))
                    {
                        File.Copy(filename, newFilename);
                        _imageItems.Add(new ImageDataWithSelection() { ImagePath = newFilename });
                        // The owner is told only when the list goes from empty to one picture.
                        if (_imageItems.Count == 1)
                            _control.AllPicturesRemovedOrFirstPictureAdded();
                    }
                }

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

        }

        private void ButtonDelImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Every selected item is removed, so outside HideControls mode several pictures
                // can be deleted in one click.
                var selItems = _imageItems.ToList()?.FindAll(s => s.Selected);
                if (selItems == null)
                    return;
                foreach (var item in selItems)
                {
                    // Items leave the list before their files are deleted. If File.Delete throws,
                    // the remaining files stay on disk although they are no longer listed.
                    _imageItems.Remove(item);
                }
                foreach (var item in selItems)
                {
                    File.Delete(item.ImagePath);
                }
                // The owner is notified whenever the list is empty afterwards, even if it was
                // already empty before the click.
                if (_imageItems.Count == 0)
                    _control.AllPicturesRemovedOrFirstPictureAdded();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonPrintImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The directory is read again rather than using _imageItems, so the report
                // contains whatever matching files are on disk now.
                _measpictures = Directory.GetFiles(_machineParameters.PictureDir,
                    BaseMeasurement.MeasurementPicturesPattern(_meas.MEAS_SampleNr, _meas.MEAS_MeasurementNr));

                if (_measpictures.Length > 0)
                {
                    var currentUser = _machineParameters.CurrentUser;
                    // The report uses the logged-in user's UI culture, or the invariant culture
                    // when no user is set.
                    var culture = currentUser != null ? currentUser.UICulture : System.Globalization.CultureInfo.InvariantCulture;
                    var report = new PrintMeasurementsReport(Window.GetWindow(this), _repository,
                        _machineParameters, 
                        _machineParameters, 
                        culture, 
                        _meas, _measpictures, _measstat);
                    report?.LoadPrinterPreview();
                }
                else
                {
                    Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), WELRORA.CondorSigma.Resources.No_images_to_print,
                        MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (sender is ToggleButton btn)
                {
                    // Checking a toggle in HideControls mode clears every other item, matched by
                    // path, which enforces a single selection.
                    if (btn.IsChecked == true && HideControls)
                    {
                        if (btn.DataContext is ImageDataWithSelection selectedData)
                        {
                            foreach (var item in _imageItems)
                            {
                                if (item.ImagePath != selectedData.ImagePath)
                                    item.Selected = false;
                            }
                        }
                    }

                    if (btn.IsChecked == false && HideControls)
                    {
                        // Unchecking the only selected item reselects it, so in HideControls mode
                        // one picture always stays selected.
                        if (btn.DataContext is ImageDataWithSelection selectedData && _imageItems.Count(s => s.Selected) < 1)
                            selectedData.Selected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ToggleButton_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (sender is ToggleButton btn)
                {
                    if (btn.DataContext is ImageDataWithSelection selectedData)
                    {
                        // A double click opens the picture in the measurement tool as a maximized
                        // modal window owned by this control's window. The call blocks until that
                        // window closes.
                        Window windowImageMeasure = new ViewWindowImageMeasurementTool(new ViewModelImageMeasurementTool(selectedData.ImagePath));
                        windowImageMeasure.Owner = Window.GetWindow(this);
                        windowImageMeasure.WindowState = WindowState.Maximized;
                        _ = windowImageMeasure.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

    }
}
