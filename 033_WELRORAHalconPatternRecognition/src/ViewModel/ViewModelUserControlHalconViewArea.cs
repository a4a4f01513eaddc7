// The view model of the Halcon 12 view area (missing from 033; 041 holds the Halcon 13 one). Mouse
// positions are view pixels; the size factors that the draw service sets turn them into image pixels.
using HalconDotNet;
using WELRORA.Halcon.VersionIndependent;
using WELRORA.Halcon.VersionIndependent.ViewModels;

namespace WELRORA.Halcon.PatternRecognition.ViewModel
{
    public sealed class ViewModelUserControlHalconViewArea : ViewModelUserControlHalconViewAreaBase, IViewAreaDrawViewModel
    {
        private ICanAnalyseImageProcessing _analysis;
        private double _mouseRow = double.NaN;
        private double _mouseCol = double.NaN;
        private double _rowSizeFactor = 1;
        private double _colSizeFactor = 1;
        private object _selection;
        private bool _addMode;

        public ICanAnalyseImageProcessing Analysis
        {
            get => _analysis;
            set { if (_analysis != value) { _analysis = value; OnPropertyChanged(nameof(Analysis)); } }
        }

        public double MouseRow
        {
            get => _mouseRow;
            set { if (_mouseRow != value) { _mouseRow = value; OnPropertyChanged(nameof(MouseRow)); } }
        }

        public double MouseCol
        {
            get => _mouseCol;
            set { if (_mouseCol != value) { _mouseCol = value; OnPropertyChanged(nameof(MouseCol)); } }
        }

        public object Selection
        {
            get => _selection;
            set { _selection = value; OnPropertyChanged(nameof(Selection)); }
        }

        public bool AddMode
        {
            get => _addMode;
            set { if (_addMode != value) { _addMode = value; OnPropertyChanged(nameof(AddMode)); } }
        }

        /// <summary>Image pixels per view pixel, by row and by column.</summary>
        public void SetSizeFactor(double rowSizeFactor, double colSizeFactor)
        {
            _rowSizeFactor = rowSizeFactor;
            _colSizeFactor = colSizeFactor;
        }

        /// <summary>The mouse position in image pixels.</summary>
        public void GetMouseRowCol(out double mouserow, out double mousecol)
        {
            mouserow = MouseRow * _rowSizeFactor;
            mousecol = MouseCol * _colSizeFactor;
        }

        /// <summary>Frees the selected region when the processing data is cleared.</summary>
        public void Unloaded()
        {
            (MouseRegion as HObject)?.Dispose();
            MouseRegion = null;
        }

        public override void SetAnalysis(IIndependentCanAnalyze analysis)
        {
            Analysis = analysis as ICanAnalyseImageProcessing;
        }

        public override IIndependentCanAnalyze GetAnalysis()
        {
            return Analysis;
        }
    }
}
