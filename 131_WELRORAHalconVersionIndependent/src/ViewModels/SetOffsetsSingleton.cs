/*
 * Passes offsets measured in the view to a test offset object. It also runs an analysis with
 * offset mode on and then again with it off. PrepareTestOffsets must be called first; until both
 * objects are set, the other two methods do nothing.
 */
using System.Windows;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
    public sealed class SetOffsetsSingleton
    {
        public static SetOffsetsSingleton Instance { get; } = new SetOffsetsSingleton();
        private bool IsOffsetMode => _testoffsetmode?.SetOffsetsMode == true && _editor != null;
        
        private WELRORA.SigmaInterfaces.IImageProsessingTestOffsets _testoffsetmode;
        private ViewModelImageProcessingEditor _editor;

        public SetOffsetsSingleton()
        {
        }

        public void PrepareTestOffsets(WELRORA.SigmaInterfaces.IImageProsessingTestOffsets testoffsets, ViewModelImageProcessingEditor editor)
        {
            _testoffsetmode = testoffsets;
            _editor = editor;
        }

        public void AnalyseForOffset()
        {
            if (IsOffsetMode)
            {
                // The analysis runs twice: once while offset mode is still on, then again after it
                // is switched off, so the last run is made with offset mode off.
                _editor.PerformFullAnalysis();
                _testoffsetmode.SetOffsetsMode = false;
                _editor.PerformFullAnalysis();
            }
        }

        public void SetOffsets(double xmid,
            double ymid,
            double mouserowfromcenter,
            double mousecolfromcenter)
        {
            if (_testoffsetmode != null && _editor != null)
            {
                if (!double.IsNaN(mouserowfromcenter) && !double.IsNaN(mousecolfromcenter) && !double.IsNaN(xmid) && !double.IsNaN(ymid))
                {
                    // Example: xmid 320, ymid 240, mouse row 250 and column 300 give an X offset
                    // of -20 and a Y offset of 10; any NaN input skips the call.
                    double Xoffset = mousecolfromcenter - xmid;
                    double Yoffset = mouserowfromcenter - ymid;
                    _testoffsetmode.SetOffsetsFromPixelValue(Xoffset, Yoffset);
                }
            }
        }
    }
}
