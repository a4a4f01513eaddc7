/*
 * Runs a HALCON HDevelop "concentricity" procedure on before and after image lists taken from a
 * concentricity data object, and writes the X and Y positions and the script version it returns
 * back to that object. LoadHalconControlCommand must first capture the on-screen HALCON window;
 * until then, Analyse does nothing. Analyse runs the procedure twice. The first run draws into the
 * on-screen window. The second draws into an off-screen buffer window, whose contents are saved as
 * result.png next to the first "before" image. TryRunPerformed is cleared at the start of a run
 * and set again when it ends, whether the run succeeds or throws.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using WELRORA.Halcon.VersionIndependent;
using WELRORA.Wpf.MVVM;

namespace WELRORA.Halcon13.PatternRecognition.ViewModel
{
    public sealed class ViewModelHalconScriptOutput : ViewModelBase
    {
        /// <summary>
        /// Set only by the LoadHalconControlCommand action; Analyse is skipped while it is null.
        /// </summary>
        private HWindow _halconWindow = null;
        private string _halconscript;
        private WELRORA.SigmaInterfaces.IConcentricityData _concentricitydata;

        #region Commands
        public ICommand LoadHalconControlCommand { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// halconscript is passed to HDevProgram, so it is loaded as an HDevelop program file when
        /// analysis runs.
        /// </summary>
        public ViewModelHalconScriptOutput(string halconscript, WELRORA.SigmaInterfaces.IConcentricityData concentricitydata)
        {
            _halconscript = halconscript;
            _concentricitydata = concentricitydata;
            InitCommands();
        }
        #endregion

        #region Public
        /// <summary>
        /// Replaces the data object's AnalyzeCommand, so triggering analysis from that object runs
        /// Analyse on this instance.
        /// </summary>
        public override void InitCommands()
        {
            string baseclass = "ViewModelHalconScriptOutput";
            LoadHalconControlCommand = new DelegateCommand(LoadHalconControl(), baseclass+".LoadHalconControl");
            _concentricitydata.AnalyzeCommand = new RelayCommand(Analyse, baseclass+".Analyse");
        }
        #endregion

        #region Private

        #region Delegates
        /// <summary>
        /// The command parameter must be an HSmartWindowControlWPF; any other value leaves the
        /// window field unchanged.
        /// </summary>
        private Action<object> LoadHalconControl()
        {
            return new Action<object>(x =>
            {
                var windowHalconControl = x as HalconDotNet.HSmartWindowControlWPF;
                if (windowHalconControl != null)
                {
                    _halconWindow = windowHalconControl.HalconWindow;
                }
            });
        }
        #endregion

        /// <summary>
        /// Loads the program, calls its "concentricity" procedure with inputs bound by parameter
        /// name, and stores the output tuples on the data object. Exceptions from HALCON are not
        /// caught here; they reach the finally block in Analyse.
        /// </summary>
        private void RunAnalyse(HWindow window, HDevEngine engine, string[] ImageFiles_before, string[] ImageFiles_after, double[] P_axis,double PixelSizeX,double PixelSizeY)
        {
            // Routes the engine's display operators to the given window before Execute. Each call
            // replaces the previous routing, so the same engine can draw into the screen window
            // first and then into the buffer window.
            engine.SetHDevOperators(new HDevOpMultiWindowImpl(new[] { window }));

            using (HDevProgram program = new HDevProgram(_halconscript))
            using (HDevProcedure procedure = new HDevProcedure(program, "concentricity"))
            using (HDevProcedureCall procedureCall = new HDevProcedureCall(procedure))
            {
                procedureCall.SetInputCtrlParamTuple("ImageFiles_before", new HTuple(ImageFiles_before));
                procedureCall.SetInputCtrlParamTuple("ImageFiles_after", new HTuple(ImageFiles_after));
                procedureCall.SetInputCtrlParamTuple("P_axis", new HTuple(P_axis));
                // The Y pixel size goes to PixelHeight and the X pixel size goes to PixelWidth.
                procedureCall.SetInputCtrlParamTuple("PixelHeight", new HTuple(PixelSizeY));
                procedureCall.SetInputCtrlParamTuple("PixelWidth", new HTuple(PixelSizeX));
                procedureCall.Execute();
                HTuple xpos = procedureCall.GetOutputCtrlParamTuple("Xpos");
                HTuple ypos = procedureCall.GetOutputCtrlParamTuple("Ypos");
                HTuple version = procedureCall.GetOutputCtrlParamTuple("Version");
                Trace.WriteLine(string.Format("Concentricity Correction script version {0}", version.ToString()));
                Trace.WriteLine(string.Format("Concentricity Correction script output x = {0}", xpos.ToString()));
                Trace.WriteLine(string.Format("Concentricity Correction script output y = {0}", ypos.ToString()));
                // Results are overwritten on every call. Because Analyse calls this twice, the
                // values from the buffer-window run are the ones that remain.
                _concentricitydata.XPos=(double[])xpos;
                _concentricitydata.YPos=(double[])ypos;
                _concentricitydata.Version = (string)version;
            }
        }

        private void Analyse()
        {
            if(_halconWindow!=null && _concentricitydata!=null && !string.IsNullOrEmpty(_halconscript))
            {
                // Lets observers see that a run is in progress; the finally block always sets the
                // flag back to true.
                _concentricitydata.TryRunPerformed = false;
                try
                {
                    var engine = HalconVersionIndependent.GetHalconExecuteImageProcessing();
                    // A memory cache is enabled for the run and cleared in the finally block;
                    // null-conditional calls skip both if no engine is returned.
                    engine?.SetMemoryCache();

                    string[] ImageFiles_before;
                    string[] ImageFiles_after;
                    double[] P_axis;
                    ConcentricityDataConverter.Convert(_concentricitydata, out ImageFiles_before, out ImageFiles_after, out P_axis);
                    // All three arrays must be non-empty. Otherwise nothing is executed, Calculate
                    // is not called, and only the finally block runs.
                    if (ImageFiles_before!=null && ImageFiles_before.Length>0 && ImageFiles_after != null && ImageFiles_after.Length > 0 && P_axis != null && P_axis.Length > 0)
                    {
                        using (HDevEngine hde = new HDevEngine())
                        {
                            RunAnalyse(_halconWindow, hde, ImageFiles_before, ImageFiles_after, P_axis, _concentricitydata.PixelSizeX, _concentricitydata.PixelSizeY);
                            using (HWindow window = new HWindow())
                            {
                                // An off-screen buffer window of the data object's Width by
                                // Height, so the dumped image has those dimensions whatever the
                                // on-screen control size is.
                                window.OpenWindow(0, 0, _concentricitydata.Width, _concentricitydata.Height, 0, "buffer", "Buffer Window");
                                RunAnalyse(window, hde, ImageFiles_before, ImageFiles_after, P_axis, _concentricitydata.PixelSizeX, _concentricitydata.PixelSizeY);
                                HObject hObject;
                                // Captures what the second run drew into the buffer window as an
                                // image object.
                                HOperatorSet.DumpWindowImage(out hObject, window);
                                // The pixel size is read from the first "before" image and stored
                                // as an invariant-culture string under the metadata key.
                                var pixelsize = UtilsManaged.UtilsBitmaps.GetBitmapPixelSize(ImageFiles_before[0]);
                                Bitmap bitmap = WELRORA.Halcon13.PatternRecognition.Services.HalconExecuteImageProcessing.HObject2Bitmap(hObject);
                                var metadata = new Dictionary<string, string>();
                                metadata.Add("WELRORA-PixelSize", pixelsize.ToString(CultureInfo.InvariantCulture));
                                var filepath = Path.Combine(Path.GetDirectoryName(ImageFiles_before[0]), "result.png");
                                // Any existing result.png in that folder is deleted first, so each
                                // run replaces it.
                                if(File.Exists(filepath))
                                {
                                    File.Delete(filepath);
                                }
                                UtilsManaged.UtilsBitmaps.SaveBitmapWithMetadata(bitmap, filepath,metadata);
                            }
                        }
                        // Runs only after both procedure runs and the save, so it sees the XPos
                        // and YPos from the second run.
                        _concentricitydata.Calculate();
                    }
                }
                finally
                {
                    _concentricitydata.TryRunPerformed = true;
                    HalconVersionIndependent.GetHalconExecuteImageProcessing()?.ClearMemoryCache();
                }
            }
        }
        #endregion
    }
}
