/*
 * Lets an operator record and verify an XY table map over a grid of stage positions, and derive X
 * and Y axis scaling factors from measured moves. The grid is set by the lower-left corner,
 * pitches and row and column counts, and most of these live in application Settings. Changing LL,
 * PitchX, PitchY or a count recomputes the lower-right and upper-left corners. A recording or
 * verification click runs TableMapRecordingRunAsync, which sets the map enable state, runs
 * ExecuteRecordingRunAsync inside CoreCondorSigma.PerformActionAsync and then restores that state.
 * The result is written to a .tblmapex or .xml file plus a CSV, and recording runs remember its
 * path. Cancellable actions share CancellationTokenSourceAnyAction, which the Cancel button and
 * the Unloaded event cancel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;
using WELRORA.BridgeInterfaces;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlXYTableMap.xaml
    /// </summary>
    public partial class UserControlXYTableMap : UserControlNotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the OffsetX and OffsetY values that btnPositionOffsetUpdate_Click copies into
        /// an offset row.
        /// </summary>
        private readonly IFiducialOffetProvider fiducialOffetProvider;
        private readonly IFiducialRecognitionApi fiducialRecognitionApi;
        private readonly ICameraServiceUi camera;
        /// <summary>
        /// Folder where new map files are created; it is also the start folder of the file dialogs
        /// when no existing file is known.
        /// </summary>
        private readonly string xyTableMapDataDir;
        /// <summary>
        /// Stage position this control works for. It keys the recorded entry in a .tblmapex
        /// dictionary, selects which map EnableXYTableMap switches in multiple-map mode, and is
        /// passed to the tool-to-camera offset lookup.
        /// </summary>
        private readonly StagePosition stagePosition;

        /// <summary>
        /// Set in the constructor by casting the tester-support object; it is null when that object
        /// is not a CoreCondorSigma.
        /// </summary>
        private CoreCondorSigma _coreCondorSigma;
        public CoreCondorSigma CoreCondorSigma
        {
            get { return _coreCondorSigma; }
            set
            {
                if (_coreCondorSigma != value)
                {
                    _coreCondorSigma = value;
                    OnPropertyChanged(nameof(CoreCondorSigma));
                }
            }
        }

        /// <summary>
        /// Holds the source of the cancellable action started most recently. Each action sets it at
        /// start and clears it in its finally block only if it still holds that action's source, so
        /// a later action's source is never cleared by an earlier one finishing.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSourceAnyAction;
        public CancellationTokenSource CancellationTokenSourceAnyAction
        {
            get { return _cancellationTokenSourceAnyAction; }
            set
            {
                if (_cancellationTokenSourceAnyAction != value)
                {
                    _cancellationTokenSourceAnyAction = value;
                    OnPropertyChanged(nameof(CancellationTokenSourceAnyAction));
                }
            }
        }

        private IAxisLinear _axisLinearX;
        public IAxisLinear AxisLinearX
        {
            get { return _axisLinearX; }
            set
            {
                if (_axisLinearX != value)
                {
                    _axisLinearX = value;
                    OnPropertyChanged(nameof(AxisLinearX));
                }
            }
        }

        private IAxisLinear _axisLinearY;
        public IAxisLinear AxisLinearY
        {
            get { return _axisLinearY; }
            set
            {
                if (_axisLinearY != value)
                {
                    _axisLinearY = value;
                    OnPropertyChanged(nameof(AxisLinearY));
                }
            }
        }

        /// <summary>
        /// Ratio computed by btnSetXScalingFromLR_Click and written to the controller by
        /// btnStoreCalculatedScaling_Click; 1.0 until a measurement is made.
        /// </summary>
        private double _calculatedXScaling = 1.0;
        public double CalculatedXScaling
        {
            get { return _calculatedXScaling; }
            set
            {
                if (_calculatedXScaling != value)
                {
                    _calculatedXScaling = value;
                    OnPropertyChanged(nameof(CalculatedXScaling));
                }
            }
        }

        private double _calculatedYScaling = 1.0;
        public double CalculatedYScaling
        {
            get { return _calculatedYScaling; }
            set
            {
                if (_calculatedYScaling != value)
                {
                    _calculatedYScaling = value;
                    OnPropertyChanged(nameof(CalculatedYScaling));
                }
            }
        }

        /// <summary>
        /// Replaced with a new empty instance at the start of every run, filled by
        /// RunXyTableMapRecorderAsync, then written to the map and CSV files.
        /// </summary>
        private XYTableMapValues _xyTableMapValuesInstance;
        public XYTableMapValues XYTableMapValuesInstance
        {
            get { return _xyTableMapValuesInstance; }
            set
            {
                if (_xyTableMapValuesInstance != value)
                {
                    _xyTableMapValuesInstance = value;
                    OnPropertyChanged(nameof(XYTableMapValuesInstance));
                }
            }
        }

        /// <summary>
        /// Set only in the constructor; also used as the DataContext for the XAML bindings.
        /// </summary>
        public ITesterSupportForFindingFiducial TesterSupportForFindingFiducial { get; private set; }

        /// <summary>
        /// Path of the map file last recorded or picked by the operator, saved to Settings on every
        /// change. Verification, View result and duplication all read this path.
        /// </summary>
        public string StageAccuracyPathLastXYTableMapRecordedXml
        {
            get { return Settings.Default.StageAccuracyPathLastXYTableMapRecordedXml; }
            set
            {
                if (Settings.Default.StageAccuracyPathLastXYTableMapRecordedXml != value)
                {
                    Settings.Default.StageAccuracyPathLastXYTableMapRecordedXml = value;
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(StageAccuracyPathLastXYTableMapRecordedXml));
                }
            }
        }

        /// <summary>
        /// Forced to true by the constructor, because UpdateCornerPoints refuses to derive corners
        /// without it; it also sets the P or N letter in new file names.
        /// </summary>
        public bool StageAccuracyTestUsePitch
        {
            get { return Settings.Default.StageAccuracyTestUsePitch; }
            set
            {
                if (Settings.Default.StageAccuracyTestUsePitch != value)
                {
                    Settings.Default.StageAccuracyTestUsePitch = value;
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(StageAccuracyTestUsePitch));
                }
            }
        }

        /// <summary>
        /// When false, ExecuteRecordingRunAsync reports a warning that a fixed camera offset will
        /// be used.
        /// </summary>
        public bool StageAccuracyTestAssumeAtCameraPosition
        {
            get { return Settings.Default.StageAccuracyTestAssumeAtCameraPosition; }
            set
            {
                if (Settings.Default.StageAccuracyTestAssumeAtCameraPosition != value)
                {
                    Settings.Default.StageAccuracyTestAssumeAtCameraPosition = value;
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(StageAccuracyTestAssumeAtCameraPosition));
                }
            }
        }

        /// <summary>
        /// The setting is written before UpdateCornerPoints runs, because that method reads the row
        /// count back through this getter; the recomputed corners are then saved.
        /// </summary>
        public int NrOfRows
        {
            get { return Settings.Default.StageAccuracyTestNrOfRows; }
            set
            {
                if (Settings.Default.StageAccuracyTestNrOfRows != value)
                {
                    Settings.Default.StageAccuracyTestNrOfRows = value;
                    // Recomputes UL from the new row count; LR does not depend on rows, so it
                    // stays the same.
                    UpdateCornerPoints();
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(NrOfRows));
                }
            }
        }

        /// <summary>
        /// Same order as NrOfRows: store, recompute corners from the new column count, then save.
        /// </summary>
        public int NrOfColumns
        {
            get { return Settings.Default.StageAccuracyTestNrOfColumns; }
            set
            {
                if (Settings.Default.StageAccuracyTestNrOfColumns != value)
                {
                    Settings.Default.StageAccuracyTestNrOfColumns = value;
                    UpdateCornerPoints();
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(NrOfColumns));
                }
            }
        }

        /// <summary>
        /// Stored under the StageAccuracyTestPitch setting and used only for the X span between LL
        /// and LR.
        /// </summary>
        public double PitchX
        {
            get { return Settings.Default.StageAccuracyTestPitch; }
            set
            {
                if (Settings.Default.StageAccuracyTestPitch != value)
                {
                    Settings.Default.StageAccuracyTestPitch = value;
                    UpdateCornerPoints();
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(PitchX));
                }
            }
        }

        /// <summary>
        /// Unlike PitchX, this pitch is kept only in this control and restarts at 25E-3 for each
        /// new instance.
        /// </summary>
        private double _pitchY = 25E-3;
        public double PitchY
        {
            get { return _pitchY; }
            set
            {
                if (_pitchY != value)
                {
                    _pitchY = value;
                    UpdateCornerPoints();
                    OnPropertyChanged(nameof(PitchY));
                }
            }
        }

        /// <summary>
        /// Fly height passed to the recorder; btnUpdateSafeZHeight_Click fills it from the
        /// controller's safe Z height.
        /// </summary>
        public double StageAccuracyTestFlyHeight
        {
            get { return Settings.Default.StageAccuracyTestFlyHeight; }
            set
            {
                if (Settings.Default.StageAccuracyTestFlyHeight != value)
                {
                    Settings.Default.StageAccuracyTestFlyHeight = value;
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(StageAccuracyTestFlyHeight));
                }
            }
        }

        /// <summary>
        /// The getter replaces a null setting with a new Position and saves it, so callers get an
        /// object. The setter does not call UpdateCornerPoints, so UpdateCornerPoints can assign
        /// this property without recursing.
        /// </summary>
        public Position PositionLR
        {
            get
            {
                if (Settings.Default.StageAccuracyTestPositionLR == null)
                {
                    Settings.Default.StageAccuracyTestPositionLR = new Position();
                    Settings.Default.Save();
                }
                return Settings.Default.StageAccuracyTestPositionLR;
            }
            set
            {
                if (Settings.Default.StageAccuracyTestPositionLR != value)
                {
                    Settings.Default.StageAccuracyTestPositionLR = value;
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(PositionLR));
                }
            }
        }

        /// <summary>
        /// Anchor corner of the grid. The setter saves it first and then derives LR and UL from it.
        /// </summary>
        public Position PositionLL
        {
            get
            {
                if (Settings.Default.StageAccuracyTestPositionLL == null)
                {
                    Settings.Default.StageAccuracyTestPositionLL = new Position();
                    Settings.Default.Save();
                }
                return Settings.Default.StageAccuracyTestPositionLL;
            }
            set
            {
                if (Settings.Default.StageAccuracyTestPositionLL != value)
                {
                    Settings.Default.StageAccuracyTestPositionLL = value;
                    Settings.Default.Save();
                    UpdateCornerPoints();
                    OnPropertyChanged(nameof(PositionLL));
                }
            }
        }

        /// <summary>
        /// Like PositionLR, the setter saves without recomputing, so UpdateCornerPoints can write
        /// it directly.
        /// </summary>
        public Position PositionUL
        {
            get
            {
                if (Settings.Default.StageAccuracyTestPositionUL == null)
                {
                    Settings.Default.StageAccuracyTestPositionUL = new Position();
                    Settings.Default.Save();
                }
                return Settings.Default.StageAccuracyTestPositionUL;
            }
            set
            {
                if (Settings.Default.StageAccuracyTestPositionUL != value)
                {
                    Settings.Default.StageAccuracyTestPositionUL = value;
                    Settings.Default.Save();
                    OnPropertyChanged(nameof(PositionUL));
                }
            }
        }

        /// <summary>
        /// Passed to the recorder as its single-step flag.
        /// </summary>
        private bool _singleStep;
        public bool SingleStep
        {
            get { return _singleStep; }
            set
            {
                if (_singleStep != value)
                {
                    _singleStep = value;
                    OnPropertyChanged(nameof(SingleStep));
                }
            }
        }

        /// <summary>
        /// Passed to the recorder, and sets the T or C letter in new file names; when true, a
        /// fixed-camera-offset warning is reported before recording.
        /// </summary>
        private bool _firstToolThenCamera;
        public bool FirstToolThenCamera
        {
            get { return _firstToolThenCamera; }
            set
            {
                if (_firstToolThenCamera != value)
                {
                    _firstToolThenCamera = value;
                    OnPropertyChanged(nameof(FirstToolThenCamera));
                }
            }
        }

        /// <summary>
        /// Builds only the XAML. All service fields stay null, so the handlers need the full
        /// constructor.
        /// </summary>
        public UserControlXYTableMap()
        {
            InitializeComponent();
        }

        public UserControlXYTableMap(
            IFiducialOffetProvider fiducialOffetProvider,
            ITesterSupportForFindingFiducial testerSupportForFindingFiducial,
            IFiducialRecognitionApi fiducialRecognitionApi,
            ICameraServiceUi cameraApi,
            string stageCalibratonDataDir,
            StagePosition stagePosition)
            : this()
        {
            // Any exception during setup goes to Utils.HandleException, and the steps after the
            // failing one are not run.
            try
            {
                this.fiducialOffetProvider = fiducialOffetProvider;
                TesterSupportForFindingFiducial = testerSupportForFindingFiducial;
                CoreCondorSigma = TesterSupportForFindingFiducial as CoreCondorSigma;
                this.fiducialRecognitionApi = fiducialRecognitionApi;
                camera = cameraApi;
                xyTableMapDataDir = stageCalibratonDataDir;
                this.stagePosition = stagePosition;
                // Writes through to Settings and saves when the stored value was false.
                StageAccuracyTestUsePitch = true;

                // When the machine's currently loaded map file exists on disk, it becomes the last
                // recorded path, so Verify and View start from the map now in use.
                var previouslyLoaded = CoreCondorSigma.PathXYTableMapDataCurrentlyLoaded;
                if (File.Exists(previouslyLoaded))
                {
                    StageAccuracyPathLastXYTableMapRecordedXml = previouslyLoaded;
                }

                // Bindings resolve against the tester-support object, not against this control.
                DataContext = testerSupportForFindingFiducial;

                if (CoreCondorSigma != null)
                {
                    // Axis 0 is taken as X and axis 1 as Y.
                    AxisLinearX = CoreCondorSigma.AxesLinear[0];
                    AxisLinearY = CoreCondorSigma.AxesLinear[1];
                }
                // Cancels any running action when the control leaves the visual tree; a failing
                // Cancel is only reported.
                Unloaded += (s, e) =>
                {
                    try
                    {
                        CancellationTokenSourceAnyAction?.Cancel();
                    }
                    catch (Exception e2)
                    {
                        Utils.HandleException(e2, false);
                    }
                };
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }


        /// <summary>
        /// Derives LR and UL from LL so that the three corners span (NrOfColumns - 1) pitches in X
        /// and (NrOfRows - 1) pitches in Y. Validation failures are thrown and caught below, so
        /// they are reported and no corner changes.
        /// </summary>
        private void UpdateCornerPoints()
		{
			try
			{
				if (!StageAccuracyTestUsePitch)
				{
					throw new CoreCondorSigmaException("You should enable using a pitch",
						ApplicationErrors.PELVILIATableMapEnableUsePitch);
				}

				if (PitchX <= 0 || PitchY <= 0)
				{
					throw new CoreCondorSigmaException("You should specify a pitch > 0",
						ApplicationErrors.Unspecified);
				}

				// At least two columns are required because the X span uses NrOfColumns - 1. One
				// row is allowed; then UL equals LL.
				if (NrOfColumns <= 1 || NrOfRows < 1)
				{
					throw new CoreCondorSigmaException(
						"You should specify a sensible nr of rows or columns",
						ApplicationErrors.PELVILIATableMapNrOfColumnsAndRowsMustBePostive);
				}

				if (PositionLL == null)
				{
					return;
				}

				if (PositionLR == null)
				{
					return;
				}

				if (PositionUL == null)
				{
					return;
				}

				// The X span is negative. Example: LL.x = 0.2, PitchX = 0.025 and 5 columns give
				// LR.x = 0.2 - 0.025 * 4 = 0.1, with y and z taken from LL.
				PositionLR = Position.AddOffset(PositionLL,
					new BasePELVILIAVector(-PitchX * (NrOfColumns - 1), 0, 0));
				// Example: PitchY = 0.025 and 3 rows give UL.y = LL.y - 0.05.
				PositionUL = Position.AddOffset(PositionLL,
					new BasePELVILIAVector(0, -PitchY * (NrOfRows - 1), 0));
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Runs one grid pass. verificationRun = true keeps the map enabled so the measurement
		/// shows what remains after correction; false disables it so the raw stage error is
		/// recorded. A bad row or column count throws to the caller before any state changes.
		/// </summary>
		private async Task TableMapRecordingRunAsync(bool verificationRun, CancellationToken cancellationToken)
		{
			if (NrOfColumns <= 1 || NrOfRows < 1)
			{
				throw new CoreCondorSigmaException(
					"You should specify a sensible nr of rows or columns",
					ApplicationErrors.PELVILIATableMapNrOfColumnsAndRowsMustBePostive);
			}

			// A fresh instance, so values from an earlier run never mix into this one.
			XYTableMapValuesInstance = new XYTableMapValues();

			Window owner = Window.GetWindow(this);

			// Saved before switching so the finally block can put the controller back the way the
			// operator left it.
			bool previousValue = CoreCondorSigma.XYTableMapEnabled;

			Utils45.LogStartBackgroundTask(this,
				"Run 'xy table map recording'",
				nameof(TableMapRecordingRunAsync));

			try
			{
				EnableXYTableMap(verificationRun); // false while recording; otherwise the mapping will be also applied during recording

				// PerformActionAsync wraps the grid pass. Its failures, including cancellation,
				// are handled here and do not reach the click handler.
				await CoreCondorSigma.PerformActionAsync(
					async () =>
					{
						await ExecuteRecordingRunAsync(owner, cancellationToken, verificationRun).ConfigureAwait(false);
					}, cancellationToken).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
			finally
			{
				// The previous enable state is restored whether the run succeeds, throws or is
				// cancelled.
				EnableXYTableMap(previousValue);
			}


		}

		
        /// <summary>
        /// Builds the grid, finds the tool-to-camera offset, runs the recorder over the grid, and
        /// then stores the result. In multiple-map mode the result goes into a .tblmapex dictionary
        /// keyed by stage position; otherwise it goes into a single .xml file. A CSV copy is always
        /// written next to the map file.
        /// </summary>
        private async Task ExecuteRecordingRunAsync(Window owner, CancellationToken cancellationToken, bool verificationRun)
		{
			// A NrOfColumns x NrOfRows array of grid points spanned by the three corners, with Z
			// interpolated between them.
			Position[,] positions =
				Position.GetAllGridPointsSimpleZInterpolation3CornerPoints(PositionLL, PositionLR, PositionUL,
					NrOfColumns, NrOfRows);

            BasePELVILIAVector offsetToolCamera;
            // Assemblies without a sensor throw the expected exception below; in that case a zero
            // offset is used, which treats the camera as mounted directly on the z-axis.
            try
            {
                BaseXYZPVector offset = CoreCondorSigma.GetSensorSpecificOffsetFromToolToCamera(stagePosition);

                offsetToolCamera = new BasePELVILIAVector
                {
                    x = offset.x,
                    y = offset.y,
                    z = offset.z
                };
            }
            catch (NoSensorInAssemblyToRetrieveCameraToolOffsetFromException ex)
            {
                Utils.HandleExpectedException(ex, true, false);
                Trace.WriteLine("Assume recording with tool camera directoy mounted on z-axis");
                offsetToolCamera = new BasePELVILIAVector();
			}

            // The warning lists each flag that caused it, for example "FirstToolThenCamera: True".
            if (!StageAccuracyTestAssumeAtCameraPosition || FirstToolThenCamera)
            {
                var warningReasons = new List<string>();

                if (!StageAccuracyTestAssumeAtCameraPosition)
                {
                    warningReasons.Add($@"{nameof(StageAccuracyTestAssumeAtCameraPosition)}: {StageAccuracyTestAssumeAtCameraPosition}");
                }

                if (FirstToolThenCamera)
                {
                    warningReasons.Add($@"{nameof(FirstToolThenCamera)}: {FirstToolThenCamera}");
                }

				Utils.ReportError(
					new CoreCondorSigmaException(
						$"Beware that a fixed camera offset will be used (Reason: {string.Join(", ", warningReasons)})",
						ApplicationErrors.FixedcameraOffset));
			}


			// Camera exposure and fiducial settings are read at call time; a null camera or
			// recognition API passes null for those values.
			await XYTableMapValuesInstance.RunXyTableMapRecorderAsync(owner, CoreCondorSigma, camera,
				camera?.GetExposureParameters(),
				fiducialRecognitionApi?.GetFiducialRecognitionParameters(), fiducialRecognitionApi?.FiducialByteArray,
				positions, NrOfColumns, NrOfRows, StageAccuracyTestFlyHeight, SingleStep,
				StageAccuracyTestAssumeAtCameraPosition, FirstToolThenCamera, offsetToolCamera,
				cancellationToken).ConfigureAwait(false);

			// One timestamp is used for the whole file name.
			var now = DateTime.Now;

			string fileName;
			if (CoreCondorSigma.UseMultipleXYTableMapValues)
			{
				bool createNewFile = true;

                // This is loaded from the selected existing file when the operator agrees to update
                // it. Otherwise a new file with a new dictionary is created below, and the CSV
                // is written next to it.
                var xyTableMapWithStagePositionEntries = default(SerializableDictionary<StagePosition, XYTableMapValues>);
				// Defaults to the map file currently loaded in the machine; this path is kept only
				// when the operator chooses to update an existing file.
				fileName = CoreCondorSigma.PathXYTableMapDataCurrentlyLoaded;

				// Verification runs skip both prompts, keep createNewFile = true, and always write
				// a new V_ file.
				if (!verificationRun)
				{
					var startDirectory = xyTableMapDataDir;
                    var fileNameWithoutDir = "";
					// The file picker opens at the loaded file only when that file exists and is a
					// .tblmapex; otherwise it opens at xyTableMapDataDir.
					if (File.Exists(fileName) &&
						Path.GetExtension(fileName) == ".tblmapex")
					{
                        startDirectory = Path.GetDirectoryName(fileName);
                        fileNameWithoutDir = Path.GetFileName(fileName);
					}

					string msg = string.Format("Update / append to an existing file? Press NO to create a new file.\n");
					msg += "\nNote: \nThe file is only used for recording.\n\nTo store this data in the machine, 'import' the file into the configuration.";

					// Answering No, or closing the picker without a choice, leaves createNewFile
					// true.
					if (Utils.MessageBoxImpl.MessageBoxShow(owner,
						msg,
						MessageBoxButton.YesNo, MessageBoxImage.Information,
						MessageBoxResult.Yes) == MessageBoxResult.Yes)
					{
						try
						{
							OpenFileDialog openFileDialog1 = new OpenFileDialog
							{
								Filter = @"file with XY table map data (*.tblmapex)|*.tblmapex",
								FilterIndex = 1,
								InitialDirectory = startDirectory,
								FileName = fileNameWithoutDir,
								Title = "Select file to store the mapping"
							};

							if (openFileDialog1.ShowDialog() == true)
							{
								createNewFile = false;
								fileName = openFileDialog1.FileName;
							}
						}
						catch (Exception ex)
						{
							Utils.HandleException(ex, false);
						}
					}

					// A second confirmation is needed before the chosen file is loaded and
					// overwritten. Answering No here, or picking a missing or non-.tblmapex file,
					// falls back to a new file.
					if (!createNewFile && File.Exists(fileName) &&
						Path.GetExtension(fileName) == ".tblmapex" &&
						Utils.MessageBoxImpl.MessageBoxShow(owner,
							$"Update the this file {Path.GetFileName(fileName)} ? Press NO to create a new file",
							MessageBoxButton.YesNo, MessageBoxImage.Information,
							MessageBoxResult.Yes) == MessageBoxResult.Yes)
					{
						createNewFile = false;
						xyTableMapWithStagePositionEntries = XYTableMapWithStagePositionEntriesHelper.FromFile(fileName);
					}
					else
					{
						createNewFile = true;
					}
				}

				if (createNewFile)
				{
					// The name encodes run type (V or R), order (T or C), pitch use (P or N), the
					// serial number or "null", and the time. Example: a recording with camera
					// first and pitch on gives R_C_P_xyTableMap_<serial>_<time>.tblmapex.
					fileName = Path.Combine(xyTableMapDataDir,
						$@"{(verificationRun ? "V" : "R")}_{(FirstToolThenCamera ? "T" : "C")}_{(StageAccuracyTestUsePitch ? "P" : "N")}_xyTableMap_{CoreCondorSigma.SerialNumber ?? "null"}_{Utils.FormatDateTimeForFileName(now)}.tblmapex");
					xyTableMapWithStagePositionEntries = new SerializableDictionary<StagePosition, XYTableMapValues>();
				}

				// Holds either the dictionary loaded from the chosen file or the new one created
				// above. The write is skipped when it is null.
				if (xyTableMapWithStagePositionEntries != null)
				{
					// Only this stage position's entry is replaced; entries for other positions in
					// a loaded file are kept.
					xyTableMapWithStagePositionEntries[stagePosition] = XYTableMapValuesInstance;
					// A map recorded at the multiple-use position can be copied to the tool
					// position before saving.
					if (stagePosition == StagePosition.AtMultipleUse)
					{
						OptionToDuplicateMruCameraMappingToTool(ref xyTableMapWithStagePositionEntries);
					}

					XYTableMapWithStagePositionEntriesHelper.WriteXMLFile(fileName, xyTableMapWithStagePositionEntries);

					// Only recording runs update the remembered path, so a verification file never
					// becomes the map that the next verification loads.
					if (!verificationRun)
					{
						StageAccuracyPathLastXYTableMapRecordedXml = fileName;
					}
				}
			}
			else
			{
				// Same name scheme as above with an .xml extension; each single-map run writes a
				// new file.
				fileName = Path.Combine(xyTableMapDataDir,
					$@"{(verificationRun ? "V" : "R")}_{(FirstToolThenCamera ? "T" : "C")}_{(StageAccuracyTestUsePitch ? "P" : "N")}_xyTableMap_{(CoreCondorSigma.SerialNumber == null ? "null" : CoreCondorSigma.SerialNumber)}_{Utils.FormatDateTimeForFileName(now)}.xml");
				XYTableMapValuesInstance.WriteFile(fileName);

				if (!verificationRun)
				{
					StageAccuracyPathLastXYTableMapRecordedXml = fileName;
				}
			}

			// Same base name as the map file, so btnViewResult_Click can find the CSV by changing
			// the extension of the remembered path.
			string fileNameCsv = Path.ChangeExtension(fileName, ".csv");
			XYTableMapValuesInstance.WriteFileAsCsv(fileNameCsv);
		}

		/// <summary>
		/// Asks the operator and, on Yes, copies the AtMultipleUse entry into AtTool. Returns true
		/// when copied and false on No. A null AtMultipleUse entry throws, so callers do not save
		/// after that failure.
		/// </summary>
		private bool OptionToDuplicateMruCameraMappingToTool(ref SerializableDictionary<StagePosition, XYTableMapValues> xyTableMapWithStagePositionEntries)
		{
			if (Utils.MessageBoxImpl.MessageBoxShow("Use the RMU-camera mapping also for the tool-position?", 
				MessageBoxButton.YesNo, MessageBoxImage.Information,
				MessageBoxResult.Yes) == MessageBoxResult.Yes)
			{
				if (xyTableMapWithStagePositionEntries[StagePosition.AtMultipleUse] != null)
				{
					xyTableMapWithStagePositionEntries[StagePosition.AtTool] = xyTableMapWithStagePositionEntries[StagePosition.AtMultipleUse];
				}
				else
				{
					throw new CoreCondorSigmaException($"Tried to copy an empty RMU camera mapping", ApplicationErrors.XYTableMapException);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Multiple-map mode switches only the map for this control's stagePosition; otherwise the
		/// single global map is switched.
		/// </summary>
		private void EnableXYTableMap(bool enable)
		{
			if (CoreCondorSigma.UseMultipleXYTableMapValues)
			{
				CoreCondorSigma.SendCommandMotionEnableXYTableMapEx(enable, stagePosition);
			}
			else
			{
				CoreCondorSigma.SendCommandMotionEnableXYTableMap(enable);
			}
		}

		/// <summary>
		/// async void, so every failure is caught here and reported instead of escaping the event.
		/// </summary>
		private async void btnRunXYTableMapRecording_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnRunXYTableMapRecording_Click));

			var cancellationTokenSource = new CancellationTokenSource();
			try
			{
				// Each action replaces the shared token source. The finally block disposes the
				// action's own source and clears the property only while it still holds it, so
				// Cancel reaches the action started last.
				CancellationTokenSourceAnyAction = cancellationTokenSource;
				await TableMapRecordingRunAsync(false, cancellationTokenSource.Token).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
			finally
			{
				if (CancellationTokenSourceAnyAction == cancellationTokenSource)
					CancellationTokenSourceAnyAction = null;
				cancellationTokenSource.Dispose();
			}
		}

		/// <summary>
		/// Loads the remembered map into the controller first and then runs a pass with the map
		/// enabled, so the recorded values show the residual error of that map.
		/// </summary>
		private async void btnRunVerification_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnRunVerification_Click));

			var cancellationTokenSource = new CancellationTokenSource();
			try
			{
				CancellationTokenSourceAnyAction = cancellationTokenSource;
				// A .tblmapex file is parsed and all its stage-position entries are sent; any
				// other path is handed to SendXYTableMapValues as a file path.
				if (CoreCondorSigma.UseMultipleXYTableMapValues &&
					Path.GetExtension(StageAccuracyPathLastXYTableMapRecordedXml) ==
					".tblmapex")
				{
					var entries = XYTableMapWithStagePositionEntriesHelper.FromFile(StageAccuracyPathLastXYTableMapRecordedXml);
					CoreCondorSigma.SendMultipleXYTableMapValues(entries);
				}
				else
				{
					CoreCondorSigma.SendXYTableMapValues(StageAccuracyPathLastXYTableMapRecordedXml);
				}

				await TableMapRecordingRunAsync(true, cancellationTokenSource.Token).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
			finally
			{
				if (CancellationTokenSourceAnyAction == cancellationTokenSource)
					CancellationTokenSourceAnyAction = null;
				cancellationTokenSource.Dispose();
			}
		}

		/// <summary>
		/// Flips the current enable state for this control's map.
		/// </summary>
		private void btnToggleEnableWaferMap_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnToggleEnableWaferMap_Click));

			try
			{
				EnableXYTableMap(!CoreCondorSigma.XYTableMapEnabled);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Lets the operator pick the map file that Verify, View result and duplication will use,
		/// starting at the remembered file when it exists.
		/// </summary>
		private void btnToggleLoadVerificationFile_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnToggleLoadVerificationFile_Click));

			try
			{
				var initialDirectory = File.Exists(StageAccuracyPathLastXYTableMapRecordedXml) ? Path.GetDirectoryName(StageAccuracyPathLastXYTableMapRecordedXml) : xyTableMapDataDir;
				var fileName = File.Exists(StageAccuracyPathLastXYTableMapRecordedXml) ? Path.GetFileName(StageAccuracyPathLastXYTableMapRecordedXml) : "";

				string filter;
				if (CoreCondorSigma.UseMultipleXYTableMapValues)
				{
					filter = @"file with XY table map data (*.tblmapex)|*.tblmapex";
				}
				else
				{
					filter = @"file with XY table map data (*.xml)|*.xml";
				}

				filter += @"|All files (*.*)|*.*";

				// The filter has two entries, so FilterIndex 2 preselects "All files".
				OpenFileDialog openFileDialog1 = new OpenFileDialog
				{
					Filter = filter,
					FilterIndex = 2,
					InitialDirectory = initialDirectory,
					FileName = fileName
				};

				// A cancelled dialog keeps the previous path.
				if (openFileDialog1.ShowDialog() == true)
				{
					StageAccuracyPathLastXYTableMapRecordedXml = openFileDialog1.FileName;
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Opens the CSV written next to the remembered map file with the program registered for
		/// .csv.
		/// </summary>
		private void btnViewResult_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnViewResult_Click));

			try
			{
				Utils.LaunchByExtension(Path.ChangeExtension(StageAccuracyPathLastXYTableMapRecordedXml, ".csv"));
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Copies the multiple-use camera map to the tool position inside the remembered file. The
		/// file must exist and be a .tblmapex, and it is rewritten only if the operator agrees to
		/// the copy.
		/// </summary>
		private void btnDuplicateMruMap_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnDuplicateMruMap_Click));

			try
			{
				if (!(File.Exists(StageAccuracyPathLastXYTableMapRecordedXml)))
				{
					throw new CoreCondorSigmaException($"Duplicating Mru camera map, tableMapDatafile: '{StageAccuracyPathLastXYTableMapRecordedXml}' not found.", ApplicationErrors.XYTableMapException);
				}

				if (Path.GetExtension(StageAccuracyPathLastXYTableMapRecordedXml) !=
					".tblmapex")
				{
					throw new CoreCondorSigmaException($"Duplicating Mru camera map, only works for '{".tblmapex"}' type files.", ApplicationErrors.XYTableMapException);
				}

				SerializableDictionary<StagePosition, XYTableMapValues> xyTableMapWithStagePositionEntries = XYTableMapWithStagePositionEntriesHelper.FromFile(StageAccuracyPathLastXYTableMapRecordedXml);

				if(OptionToDuplicateMruCameraMappingToTool(ref xyTableMapWithStagePositionEntries))
				{
					XYTableMapWithStagePositionEntriesHelper.WriteXMLFile(StageAccuracyPathLastXYTableMapRecordedXml, xyTableMapWithStagePositionEntries);
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Sets the linear stage scaling factor of X and Y back to 1 and stores the configuration,
		/// on a worker thread so the UI stays responsive.
		/// </summary>
		private async void btnResetScaling_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnResetScaling_Click));

			try
			{
				int NewAxisScalingFactor = 1;
				await Task.Run(() =>
				{
					// Reset the old values
					Utils45.LogStartBackgroundTask(this,
						$@"Reset scaling factor axis X,Y and store configuration.",
						nameof(btnResetScaling_Click));
					CoreCondorSigma.SetLinearStageScalingFactorAxis(LinearAxis.X, NewAxisScalingFactor);
					CoreCondorSigma.SetLinearStageScalingFactorAxis(LinearAxis.Y, NewAxisScalingFactor);

					// Save for next time
					CoreCondorSigma.StoreConfiguration();
				}).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Sets the calibration factor of X and Y back to 1 and stores the configuration. This is
		/// the factor that btnStoreCalculatedScaling_Click writes.
		/// </summary>
		private async void btnResetCalibration_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnResetCalibration_Click));

			try
			{
				int NewAxisCalibrationFactorX = 1;
				await Task.Run(() =>
				{
					// Set and reset new values
					Utils45.LogStartBackgroundTask(this,
						$@"Reset calibrationFactor axis X,Y",
						nameof(btnResetCalibration_Click));
					CoreCondorSigma.SetCalibrationFactorAxis(LinearAxis.X, NewAxisCalibrationFactorX);
					CoreCondorSigma.SetCalibrationFactorAxis(LinearAxis.Y, NewAxisCalibrationFactorX);

					// Save for next time
					CoreCondorSigma.StoreConfiguration();
				}).ConfigureAwait(false);

			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}



		/// <summary>
		/// Writes both calculated factors as axis calibration factors and stores the configuration.
		/// </summary>
		private async void btnStoreCalculatedScaling_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnStoreCalculatedScaling_Click));

			try
			{
				// A value of 0.7 or less on either axis rejects both, so neither axis is changed.
				if ((CalculatedXScaling <= 0.7) || (CalculatedYScaling <= 0.7))
                {
					throw new CoreCondorSigmaException(string.Format($"Scaling factor is too small (< {0.7}). Value is not set.", StageAccuracyPathLastXYTableMapRecordedXml), ApplicationErrors.XYTableMapException) { ShowInMessageBox = true };
				}

				await Task.Run(() =>
				{
					// Set and reset new values
					Utils45.LogStartBackgroundTask(this,
						$@"Set calibrationFactor axis X,Y",
						nameof(btnStoreCalculatedScaling_Click));
					CoreCondorSigma.SetCalibrationFactorAxis(LinearAxis.X, CalculatedXScaling);
					CoreCondorSigma.SetCalibrationFactorAxis(LinearAxis.Y, CalculatedYScaling);

					// Save for next time
					CoreCondorSigma.StoreConfiguration();
				}).ConfigureAwait(false);

			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Measures the X scaling with the stage at the lower-right point of the grid, after it was
		/// moved there from LL. The raw current position overwrites the stored PositionLR read
		/// first, so the ratio uses where the stage actually is.
		/// </summary>
		private async void btnSetXScalingFromLR_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnSetXScalingFromLR_Click));

			try
            {
                Position CurrentLR = PositionLR;
                await Task.Run(() =>
				{
                // Get real position
                Utils45.LogStartBackgroundTask(this,
						$@"Get current position",
						nameof(btnSetXScalingFromLR_Click));

					CurrentLR = CoreCondorSigma.GetPositionRaw(false, true); // Without waferMapOffset, but correcting terrace
				}).ConfigureAwait(false);

				// Math.Abs makes the sign irrelevant; LR lies at a negative X offset from LL.
				double movedDistance = Math.Abs(CurrentLR.x - PositionLL.x); // current lower right position minus current lower left position
				double pitchDistance = (NrOfColumns - 1) * PitchX;

				if (NrOfColumns <= 1)
				{
					throw new CoreCondorSigmaException("NrOfColumns must be > 1. Cannot calculate scaling.", ApplicationErrors.XYTableMapException) { ShowInMessageBox = true };
				}

				if (movedDistance == 0)
				{
					throw new CoreCondorSigmaException("Moved X-Distance between LL and LR is zero. Cannot calculate scaling.", ApplicationErrors.XYTableMapException) { ShowInMessageBox = true };
				}

                if (pitchDistance == 0)
                {
					throw new CoreCondorSigmaException("Pitch distance between LL and LR is zero. Cannot calculate scaling.", ApplicationErrors.XYTableMapException) { ShowInMessageBox = true };
				}


                // Example: 5 columns and PitchX 0.025 give pitchDistance 0.1; a measured move of
                // 0.098 gives a scaling of about 1.0204. The checks above guard this division.
                CalculatedXScaling = pitchDistance / movedDistance;

			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
        }

		/// <summary>
		/// Y counterpart of btnSetXScalingFromLR_Click, measured with the stage at the upper-left
		/// point.
		/// </summary>
		private async void btnSetYScalingFromUL_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnSetYScalingFromUL_Click));

			try
			{
                Position CurrentUL = PositionUL;
                await Task.Run(() =>
				{
					// Get real position
					Utils45.LogStartBackgroundTask(this,
						$@"Get current position",
						nameof(btnSetYScalingFromUL_Click));
					CurrentUL = CoreCondorSigma.GetPositionRaw(false, true); // Without waverMapOffset, but correcting terrace
				}).ConfigureAwait(false);

				double movedDistance = Math.Abs(CurrentUL.y - PositionLL.y); //current upper left posiion minus current lower left position
				// Example: 3 rows and PitchY 0.025 give pitchDistance 0.05.
				double pitchDistance = (NrOfRows - 1) * PitchY;

				if (NrOfRows <= 1)
				{
					throw new CoreCondorSigmaException("NrOfRows must be > 1. Cannot calculate scaling.", ApplicationErrors.XYTableMapException) { ShowInMessageBox = true };
				}

				if (movedDistance == 0)
				{
					throw new CoreCondorSigmaException("Moved Y-Distance between LL and UL is zero. Cannot calculate scaling.", ApplicationErrors.XYTableMapException) { ShowInMessageBox = true };
				}

				if (pitchDistance == 0)
				{
					throw new CoreCondorSigmaException("Pitch distance between LL and UL is zero. Cannot calculate scaling.", ApplicationErrors.XYTableMapException) { ShowInMessageBox = true };
				}


				// Example: pitchDistance 0.05 and a measured move of 0.051 give a scaling of about
				// 0.980.
				CalculatedYScaling = pitchDistance / movedDistance;

			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Takes the current raw stage position as LL. The setter runs on the worker thread and
		/// also saves it and recomputes LR and UL.
		/// </summary>
		private async void btnUpdateLowerLeft_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnUpdateLowerLeft_Click));

			try
			{
				await Task.Run(() =>
				{
					// Get real position
					Utils45.LogStartBackgroundTask(this,
						$@"Get current position",
						nameof(btnUpdateLowerLeft_Click));
					PositionLL = CoreCondorSigma.GetPositionRaw(false, true); // Without waefrMapOffset, but correcting terrace
				}).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// The three Goto buttons move to the stored corner points through GotoPosition.
		/// </summary>
		private void btnGoto_LLClick(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnGoto_LLClick));
			GotoPosition(PositionLL);
		}

		private void btnGoto_ULClick(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnGoto_ULClick));
			GotoPosition(PositionUL);
		}

		private void btnGoto_LRClick(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnGoto_LRClick));
			GotoPosition(PositionLR);
		}

		/// <summary>
		/// Registers its token as the shared source, so Cancel and Unloaded can reach it. The token
		/// is given to Task.Run, which stops the task only if cancelled before it starts; the move
		/// call itself receives no token.
		/// </summary>
		private async void GotoPosition(Position position)
		{
			var cancellationTokenSource = new CancellationTokenSource();
			try
			{

				CancellationTokenSourceAnyAction = cancellationTokenSource;
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(this,
						nameof(CoreCondorSigma.GotoPositionMaxSpeed),
						nameof(GotoPosition));
					CoreCondorSigma.WrapAroundJoyStick(() => CoreCondorSigma.GotoPositionMaxSpeed(position));
				}, cancellationTokenSource.Token).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
			finally
			{
				if (CancellationTokenSourceAnyAction == cancellationTokenSource)
					CancellationTokenSourceAnyAction = null;
				cancellationTokenSource.Dispose();
			}
		}

		/// <summary>
		/// Asks the controller to refresh its safe Z height and copies it into the fly height
		/// setting used by later recording runs.
		/// </summary>
		private async void btnUpdateSafeZHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnUpdateSafeZHeight_Click));

			try
            {
                await Task.Run(() =>
				{
                    Utils45.LogStartBackgroundTask(this,
						$@"Get position z-axis",
						nameof(btnUpdateSafeZHeight_Click));
					CoreCondorSigma.UpdateSafeZHeight();
                    StageAccuracyTestFlyHeight = CoreCondorSigma.SafeZHeight;
				}).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Asks the controller to save its tool-to-camera offsets; failures are only reported.
		/// </summary>
		private void btnSaveToolCameraOffsetMap_Click(object sender, RoutedEventArgs e)
		{

			Utils45.OperatorLogSend(this, nameof(btnSaveToolCameraOffsetMap_Click));

			try
			{
				CoreCondorSigma.SaveToolToCameraOffsets();
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// The clicked button's DataContext is one row of position and offset. The row gets the
		/// last known tool or camera position and the current fiducial offsets.
		/// </summary>
		private void btnPositionOffsetUpdate_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnPositionOffsetUpdate_Click));

			try
			{
				var button = sender as Button;
				BasicPositionOffsetVector bpv = button.DataContext as BasicPositionOffsetVector;

				var dstPos = bpv.Position;
				var currentPos = CoreCondorSigma.LastKnownToolOrMuCameraPosition;
				// This position is unknown until the tool has been positioned and the stage then
				// moved under the camera, as the message tells the operator.
				if (currentPos == null)
				{
					throw new CoreCondorSigmaException("Before updating position and offset, position the tool first and then move the stage under the camera. (The system now does not know the corresponding tool position)", ApplicationErrors.XYTableMapExceptionLastToolPositionUnknown) { ShowInMessageBox = true };
				}

				dstPos.x = currentPos.x;
				dstPos.y = currentPos.y;
				dstPos.z = currentPos.z;

				BaseXYVector dstOffset = bpv.Offset;
				dstOffset.x = fiducialOffetProvider.OffsetX;
				dstOffset.y = fiducialOffetProvider.OffsetY;
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// Moves to the position stored in the clicked row, using the fly height. The move runs
		/// under PerformAction with this action's token, and SetStagePositionRestoreOnError is
		/// given StagePosition.AtTool.
		/// </summary>
		private async void btnPositionOffsetGo_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnPositionOffsetGo_Click));

			var cancellationTokenSource = new CancellationTokenSource();
			try
			{
				CancellationTokenSourceAnyAction = cancellationTokenSource;

				var button = sender as Button;
				BasicPositionOffsetVector bpv = button.DataContext as BasicPositionOffsetVector;

				Utils.ReportProgress($@"Moving to {bpv.Description} position of MapOfCameraOffsets");

				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(this,
						nameof(CoreCondorSigma.GotoPositionXYSimultanouslyWithFlyHeight),
						nameof(btnPositionOffsetGo_Click));

					// Special positions are evaluated before the move so that it uses current
					// values.
					CoreCondorSigma.EvaluateSpecialPositions();

					CoreCondorSigma.SetStagePositionRestoreOnError(StagePosition.AtTool, () =>
					{
						// A copy of the row's position is passed, so the move does not share the
						// row's object.
						CoreCondorSigma.PerformAction(() => CoreCondorSigma.GotoPositionXYSimultanouslyWithFlyHeight(new Position(bpv.Position), true), cancellationTokenSource.Token);
					});
				}, cancellationTokenSource.Token).ConfigureAwait(false);

				Utils.ReportProgress($@"At {bpv.Description} position");
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
			finally
			{
				if (CancellationTokenSourceAnyAction == cancellationTokenSource)
					CancellationTokenSourceAnyAction = null;
				cancellationTokenSource.Dispose();
			}
		}

		/// <summary>
		/// Cancels only the action started most recently, because earlier sources have been
		/// replaced in the shared property.
		/// </summary>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, nameof(btnCancel_Click));
			CancellationTokenSourceAnyAction?.Cancel();
		}
	}
}
