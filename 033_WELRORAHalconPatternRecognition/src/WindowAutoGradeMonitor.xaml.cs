/*
 * Shows a wire-detection result in a Halcon view area and lets the user confirm or reject a
 * percentage value. The constructor keeps the slider in step with the detector's Percentage, puts
 * the detector's control into analysis mode and hands the view and view model to a shared draw
 * service. It then defers the analysis run to the Loaded event. OK writes the slider value back to
 * the detector, Cancel resets it to zero, and both close the window.
 */
using System;
using System.Windows;
using System.ComponentModel;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.BridgeInterfaces;
using WELRORA.Halcon.PatternRecognition.ViewModel;
using WELRORA.Halcon.PatternRecognition.Services;
using WELRORA.Halcon.PatternRecognition.Views;
using WELRORA.Halcon.VersionIndependent;


namespace WELRORA.Halcon.PatternRecognition
{
    /// <summary>
    /// Monitor搜尋區域的視覺化視窗
    /// </summary>
    public partial class WindowAutoGradeMonitor : Window
    {
        /// <summary>
        /// Serialized image processing program, loaded into a new ImageProcessingProgram on each
        /// analysis run.
        /// </summary>
        private byte[] _imageprocesingProgram;
        private string _imagefilePath;
        private string _grading;
        /// <summary>
        /// Shared by the constructor and PerformAnalysis; it must receive the view and view model
        /// before it can prepare, draw or take processing data.
        /// </summary>
        private HalconViewAreaDrawService _service = new HalconViewAreaDrawService();
        private IWireDetect _wireDetect;
        private ViewUserControlHalconViewArea _view;

        /// <summary>
        ///  Monitor搜尋區域的視覺化視窗建構函式
        /// </summary>
        /// <param name="wiredetect"></param>
        public WindowAutoGradeMonitor(IWireDetect wiredetect, byte[] imageprocessingProgram, string imageFilePath, string grading)
        {
            InitializeComponent();

            _imageprocesingProgram = imageprocessingProgram;
            _imagefilePath = imageFilePath;
            _grading = grading;
            _wireDetect = wiredetect;
            ((INotifyPropertyChanged)_wireDetect).PropertyChanged += (s, e) =>
            {
                // Only Percentage changes reach the slider, and the update is passed through
                // WpfControlExtensions.Invoke; other property names are ignored.
                if (e.PropertyName == "Percentage")
                {
                    WpfControlExtensions.Invoke(new Action(() => { sliderPercentage.Value = _wireDetect.Percentage; }));
                }
            };
            // The as cast gives null when the detection control is another type, so the block
            // below is skipped, nothing is shown and no analysis is scheduled.
            _view = wiredetect.GetDetectionControl() as ViewUserControlHalconViewArea;

            if (_view is ViewUserControlHalconViewArea)
            {
                _service.SetView(_view);
                ViewModelUserControlHalconViewArea viewModel = _view.DataContext as ViewModelUserControlHalconViewArea;
                if (viewModel is ViewModelUserControlHalconViewArea)
                {
                    viewModel.Document = true;
                    viewModel.ShowState = ENShowStates.AnalysisMode;
                    viewModel.ImageFilePath = imageFilePath;
                    ICanAnalyseImageProcessing an = _wireDetect as ICanAnalyseImageProcessing;
                    if (an is ICanAnalyseImageProcessing)
                        viewModel.Analysis = an;
                    _service.SetViewModel(viewModel);
                    this.halconMonitorControl.Content = _view;
                    // Called only after both SetView and SetViewModel, so the service has the view
                    // and the image path to work from.
                    _service.PrepareImage();
                    // Analysis waits until the window is loaded, after the view has been placed in
                    // halconMonitorControl.
                    Loaded += (s, e) =>
                    {
                        PerformAnalysis();
                    };
                }
            }

        }
        private void PerformAnalysis()
        {
            if (_service is HalconViewAreaDrawService && _wireDetect is IWireDetect)
            {
                // Resetting to zero first may, through the constructor's handler, also move the
                // slider to 0 before the new result arrives.
                _wireDetect.Percentage = 0;
                ImageProcessingProgram imageProcessingProgram = new ImageProcessingProgram();
                imageProcessingProgram.LoadImageProcessingProgramFromByteArray(_imageprocesingProgram);
                if (imageProcessingProgram is ImageProcessingProgram)
                {
                    // A non-null result is stored on the service and redrawn in analysis mode; a
                    // null result leaves the display as prepared.
                    IImageProcessingData imageProcessingData = Services.HalconExecuteImageProcessing.Execute(imageProcessingProgram, null, _service, true);
                    if (imageProcessingData is IImageProcessingData)
                    {
                        _service.SetProcessingData(imageProcessingData);
                        _service.Redraw(ENShowStates.AnalysisMode);
                    }
                }

            }

        }
        #region 按鈕
        /// <summary>
        /// OK按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            string _functionName = Utils45.GetNameOfCallingFunction("buttonOK_Click");
            Utils45.LogFunctionCall(this, "buttonOK_Click");
            try
            {
                // Convert.ToByte rounds the slider's double to the nearest even integer on ties
                // (42.5 gives 42, 43.5 gives 44) and throws outside 0 to 255. Any exception is
                // passed to HandleException, and the window stays open.
                _wireDetect.Percentage = Convert.ToByte(sliderPercentage.Value);
                this.Close();
            }
            catch (Exception _e)
            {
                Utils.HandleException(_e);
            }
        }

        /// <summary>
        /// 取消按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            string _functionName = Utils45.GetNameOfCallingFunction("buttonCancel_Click");
            Utils45.LogFunctionCall(this, "buttonCancel_Click");
            try
            {
                // Cancel does not restore an earlier value; it always leaves Percentage at zero.
                _wireDetect.Percentage = 0;
                this.Close();
            }
            catch (Exception _e)
            {
                Utils.HandleException(_e);
            }
        }
        #endregion
    }
}
