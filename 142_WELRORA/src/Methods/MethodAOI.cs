/*
 * Configures and runs an image-based grading step. It can optionally drive the tester's camera to
 * take a picture, then passes the picture and the stored image-processing program to
 * ImageProcessingService and turns the returned toolkit data into MeasurementAOI objects. The
 * Percentage, Width, Height, Area, Angle and Distance flags choose which test results are kept,
 * and their setters keep TestResultDefinitions in step through CheckTestResultType. Execution runs
 * ExecAsync, then ExecPreparationAsync, then PrepareCameraAsync, which writes PicturePathFileName,
 * then ExecGrading, which reads that path and the bitmap's pixel size. _cancelToken is shared by
 * these steps and is overwritten by ExecGrading, while ReadXml and WriteXml persist every setting
 * as an XML element, with byte arrays in base64.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using WELRORA.BridgeInterfaces;
using WELRORA.Methods.ViewModels;
using WELRORA.Methods.Views;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.MethodsAOI;
using WELRORA.Measurements;
using Convert = System.Convert;
using WELRORA.CameraService.BackwardsCompatibility;

namespace WELRORA.Methods
{
    /// <summary>
    /// Grading method AOI. A picture is taken by the camera and analysed
    /// The picture taken first must be defined as raw material.
    /// <p></p>
    /// Check the Terms 'Raw material', 'Grading step' and 'Pipeline' on the support website. Refer for information about this
    /// grading method to the 'AOI' section.
    /// </summary>
    public sealed class MethodAOI : BaseMethod, IMethodAOI, IEquatable<MethodAOI>
    {
        /// <summary>
        /// Set from the picture's bitmap at the start of every ExecGrading call. It scales Width,
        /// Height and Distance linearly and Area by its square, so a pixel size of 0.02 and a width
        /// of 150 pixels give a Width result of 3.0.
        /// </summary>
        private double pixelsize;

        /// <summary>
        /// Fixed at false for every configuration of this method.
        /// </summary>
        public override bool MovesDuringExecution
        {
            get { return false; }
        }

        public override string pictogramLocation
        {
            get { return "Resources/aoi.png"; }
        }

        public override string pictogramForLightBackgroundLocation
        {
            get { return "Resources/aoi_combo.png"; }
        }

        /// <summary>
        /// Reports the interface type rather than the concrete class.
        /// </summary>
        public override Type MethodType { get { return typeof (IMethodAOI); } }

        /// <summary>
        /// Create a new measurement method.
        /// </summary>
        public MethodAOI()
        {
            // When we are creating this pattern, we do not want a force graph to be created. 
            // This will create an error when you first create this method and then perform a validation (force-graph must hold start and end to verify the test)
            CreateForceGraph = false;
            // At this point every result flag is still false, so Verify runs with the six allowed
            // types and any Percentage definition is then removed.
            VerifyTestResultDefinitions();
        }

        public override string HelpText
        {
            get { return Resources.Helptext_method; }
        }

        /// <summary>
        /// Returns the method specific resources directory, while
        /// caching the value in resourceDirCache, this direcory string
        /// is composed of the namespace and period
        ///  and a slash.
        /// <p></p>
        /// This direcory is based as a pack:// string like the following
        /// <b>pack://application:,,,/namespace;component/</b>
        /// <p></p>
        /// </summary>
        public override string resourceDir
        {
          get
          {
            // Computed on first access and cached in _resourceDir; later calls return the cached
            // string without calling the utility again.
            return _resourceDir ?? (_resourceDir = UtilsManaged.Utils.TypeToResourceDirectoryInPackNotation(GetType()));
          }
        }

        /// <summary>
        /// Backing cache for resourceDir; null until the first read.
        /// </summary>
        private string _resourceDir;

        /// <summary>
        /// Passed unchanged to ExecuteAOIAnalyse. It is written as base64 only when not null, so a
        /// null program produces no AOIProgram element.
        /// </summary>
        public byte[] AOIProgram { get; set; }

        /// <summary>
        /// Compared byte by byte with the camera's current exposure parameters in
        /// PrepareCameraAsync. A null value skips all exposure handling and the wait.
        /// </summary>
        public byte[] ExposureSettings { get; set; }

        public StagePosition CameraStagePosition
        {
          get
          {
            return _cameraStagePosition;
          }
          set
          {
            if (_cameraStagePosition != value)
            {
              _cameraStagePosition = value;
              OnPropertyChanged("CameraStagePosition");
            }
          }
        }

        /// <summary>
        /// The stage position defaults to Inspection; it selects the camera and is the move target
        /// in PrepareCameraAsync.
        /// </summary>
        private StagePosition _cameraStagePosition = StagePosition.Inspection;

        /// <summary>
        /// HalconProgram, stored as the AOIProgram.
        /// </summary>
        public byte[] ImageProcessingProgram { 
            get
            {
                // Shares storage with AOIProgram, so a read or write through either name affects
                // the same array, and Equals comparing ImageProcessingProgram covers AOIProgram.
                return AOIProgram;
            }
            set { AOIProgram = value; } }

        public bool DeterminePercentage
        {
            get
            {
                return _determinePercentage;
            }

            set
            {
                if (_determinePercentage != value)
                {
                    _determinePercentage = value;
                    OnPropertyChanged("DeterminePercentage");
                    // Hands the new flag value together with its result type to
                    // CheckTestResultType; the Width, Height, Area, Angle and Distance setters
                    // follow the same pattern with their own types.
                    CheckTestResultType(_determinePercentage, TestResultType.Percentage);
                }
            }
        }

        private bool _determinePercentage;

        public bool UsePercentageForCustomResult
        {
            get
            {
                return _usePercentageForCustomResult;
            }

            set
            {
                if (_usePercentageForCustomResult != value)
                {
                    _usePercentageForCustomResult = value;
                    OnPropertyChanged("UsePercentageForCustomResult");
                    // If we consider this case ourselves, we need to check the results!
                    if (Percentage)
                    {
                        // CheckTestResultType is only called while Percentage is true, that is
                        // after this flag was switched off with DeterminePercentage set. Switching
                        // it on makes Percentage false, so no call is made here, and the
                        // Percentage definition is only dropped by a later
                        // VerifyTestResultDefinitions.
                        CheckTestResultType(DeterminePercentage, TestResultType.Percentage);
                    }
                }
            }
        }

        private bool _usePercentageForCustomResult;

        public bool Percentage
        {
            get
            {
                // Percentage is true only when DeterminePercentage is true and
                // UsePercentageForCustomResult is false. With both set, the percentage is still
                // analysed and counted in ExecGrading, but this property reads false.
                return DeterminePercentage && !UsePercentageForCustomResult;
            }
        }

        public bool Width
        {
            get
            {
                return _width;
            }

            set
            {
                if (_width != value)
                {
                    _width = value;
                    OnPropertyChanged("Width");
                    CheckTestResultType(_width, TestResultType.Width);
                }
            }
        }

        private bool _width;

        public bool Height
        {
            get
            {
                return _height;
            }

            set
            {
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged("Height");
                    CheckTestResultType(_height, TestResultType.Height);
                }
            }
        }

        private bool _height;

        public bool Area
        {
            get
            {
                return _area;
            }

            set
            {
                if (_area != value)
                {
                    _area = value;
                    OnPropertyChanged("Area");
                    CheckTestResultType(_area, TestResultType.Area);
                }
            }
        }

        private bool _area;

        public bool Angle
        {
            get
            {
                return _angle;
            }

            set
            {
                if (_angle != value)
                {
                    _angle = value;
                    OnPropertyChanged("Angle");
                    CheckTestResultType(_angle, TestResultType.Angle);
                }
            }
        }

        private bool _angle;

        public bool Distance
        {
            get
            {
                return _distance;
            }

            set
            {
                if (_distance != value)
                {
                    _distance = value;
                    OnPropertyChanged("Distance");
                    CheckTestResultType(_distance, TestResultType.Distance);
                }
            }
        }

        private bool _distance;

        /// <summary>
        /// Show the image processing monitor during grading.
        /// </summary>
        public bool ShowMonitor
        {
          get
          {
            return _showMonitor;
          }
          set
          {
            if (_showMonitor != value)
            {
              _showMonitor = value;
              OnPropertyChanged("ShowMonitor");
            }
          }
        }

        /// <summary>
        /// The monitor is shown by default; ExecGrading passes this value to
        /// ImageProcessingMonitor.
        /// </summary>
        private bool _showMonitor = true;

        public bool AssumeStagePosition
        {
          get
          {
            return _assumeStagePosition;
          }
          set
          {
            if (_assumeStagePosition != value)
            {
              _assumeStagePosition = value;
              OnPropertyChanged("AssumeStagePosition");
            }
          }
        }

        /// <summary>
        /// With the default of true, PrepareCameraAsync never moves the stage and takes the picture
        /// wherever the stage currently is.
        /// </summary>
        private bool _assumeStagePosition = true;

        /// <summary>
        /// Take the picture with the camera before analysing it.
        /// </summary>
        public bool UseCamera
        {
          get
          {
            return _useCamera;
          }
          set
          {
            if (_useCamera != value)
            {
              _useCamera = value;
              OnPropertyChanged("UseCamera");
            }
          }
        }

        /// <summary>
        /// When false, PrepareCameraAsync returns at once, and PicturePathFileName must already
        /// name an existing file or ExecPreparationAsync throws.
        /// </summary>
        private bool _useCamera = true;

        /// <summary>
        /// Path of the picture to be analysed.
        /// </summary>
        public string PicturePathFileName
        {
            get
            {
                return _picturePathFileName;
            }

            set
            {
                if (_picturePathFileName != value)
                {
                    _picturePathFileName = value;
                    OnPropertyChanged("PicturePathFileName");
                }
            }
        }

        private string _picturePathFileName;

        /// <summary>
        /// Focus the camera before taking the picture.
        /// </summary>
        public bool AutoFocus
        {
            get
            {
                return _autoFocus;
            }

            set
            {
                if (_autoFocus != value)
                {
                    _autoFocus = value;
                    OnPropertyChanged("AutoFocus");
                }
            }
        }

        private bool _autoFocus;

        /// <summary>
        /// Value that signals the picture may contain multiple objects, each giving its own measurement.
        /// </summary>
        public bool MultipleObjects
        {
            get
            {
                return _multipleObjects;
            }

            set
            {
                if (_multipleObjects != value)
                {
                    _multipleObjects = value;
                    OnPropertyChanged("MultipleObjects");
                }
            }
        }

        /// <summary>
        /// When false, ExecGrading keeps only the first object the toolkit reports and shows a
        /// warning if there were more.
        /// </summary>
        private bool _multipleObjects = false;

        /// <summary>
        /// this is the only exception AOI method can have, where is it allowed to take a picture without grading straight after taking the picture.
        /// </summary>
        public bool ExecuteGradingAfterTakingPicture
        {
            get
            {
                return _executeGradingAfterTakingPicture;
            }

            set
            {
                if (_executeGradingAfterTakingPicture != value)
                {
                    _executeGradingAfterTakingPicture = value;
                    OnPropertyChanged("ExecuteGradingAfterTakingPicture");
                }
            }
        }

        /// <summary>
        /// When false, ExecAsync still prepares the camera and takes the picture but returns null
        /// instead of a measurement list.
        /// </summary>
        private bool _executeGradingAfterTakingPicture = true;

        /// <summary>
        /// extra wait in ms after applying camera exposure settings, before making a new picture if necessary
        /// </summary>
        public int WaitForExposure
        {
          get
          {
            return _waitForExporse;
          }
          set
          {
            if (_waitForExporse != value)
            {
              _waitForExporse = value;
              OnPropertyChanged("WaitForExposure");
            }
          }
        }

        /// <summary>
        /// The value is in milliseconds and passed to Task.Delay. Zero adds no wait, -1 waits until
        /// _cancelToken is cancelled, and other negative values make Task.Delay throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private int _waitForExporse;

        /// <summary>
        /// Starts as CancellationToken.None and is replaced by SetCancelationToken or by every
        /// ExecGrading call. It is checked during the exposure wait, the autofocus,
        /// ExecPreparationAsync and ExecAsync.
        /// </summary>
        private CancellationToken _cancelToken = CancellationToken.None;

        /// <summary>
        /// Creates a sample method with the given name.
        /// </summary>
        public static MethodAOI GetSampleMethod(string name)
        {
            // The object initializer sets Name after the constructor has already verified the
            // result definitions.
            return new MethodAOI { Name = name };
        }

        /// <summary>
        /// allow for external cancelling during execution
        /// </summary>
        public void SetCancelationToken(CancellationToken cancelToken)
        {
            // ExecGrading later overwrites this field with its own argument, so a token set here
            // covers the camera preparation but is replaced for grading and for any later run.
            _cancelToken = cancelToken;
        }

        public StagePosition GetCameraStagePosition()
        {
            return CameraStagePosition;
        }

        /// <summary>
        /// These are the six result types passed to Verify; Percentage is then filtered again by
        /// VerifyTestResultDefinitions.
        /// </summary>
        private static readonly TestResultType[] allowedresulttypes = { TestResultType.Percentage, TestResultType.Distance, TestResultType.Height, TestResultType.Width, TestResultType.Area, TestResultType.Angle };

        public bool? BlueDirection { get { return (true); } }

        public override bool HasPositiveTestDirection()
        {
            return (true);
        }

        public double PixelDist { set; get; }

        public double TeachedAngle { set; get; }

        public bool IgnoreRotation
        {
            get { return true; }
        }

        public IDictionary<string, byte[]> ShapeModelDictionary { get; set; }

        public override void VerifyTestResultDefinitions()
        {
            // Verify runs first with the allowed types, then the Percentage definitions are
            // removed unless Percentage is true. The condition matches !Percentage: with
            // DeterminePercentage true and UsePercentageForCustomResult true, they are removed.
            Verify(allowedresulttypes);
            if (!DeterminePercentage || (DeterminePercentage && UsePercentageForCustomResult))
            {
                TestResultDefinitions.RemoveAll(t => t.TestResultType == TestResultType.Percentage); 
            }
        }

        public override IMethod GetSampleMethod()
        {
            return GetSampleMethod("Sample AOI Method");
        }

        public override List<IMethod> GetSampleMethods()
        {
            // The list always contains exactly one sample, named "AOI Method".
            var methodsToReturn = new List<IMethod>();
            var m1 = GetSampleMethod("AOI Method");
            methodsToReturn.Add(m1);
            return methodsToReturn;
        }

        public override void InitializeForceRangeDependenciesToDefault(double forceRange)
        {
            // empty
        }

        public override UIElement GetUserControlMethod(IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods)
        {
          // The view model receives this instance itself, so edits in the view change this method
          // directly.
          var viewModel = new ViewModelMethodAOI(this, testerSupportForEditingMethods, userRightsEvaluator);
          return new ViewMethodAOI { DataContext = viewModel };
        }

        /// <summary>
        /// Must return null if the method is not capable of grading itself
        /// </summary>
        public override UIElement GetUserControlAutograding(ISPCResultcodeGroup resultcodeGroup, ISPCDataProviderInterface dataProviderInterface)
        {
            // This method has no autograding view.
            return null;
        }

        public override bool IsSensorSuitable(ISensor sensor)
        {
            // Every sensor is accepted, because the method takes no sensor readings.
            return true;
        }

        /// <summary>
        /// returns the camera exposure settings to be able to check whether we have a deviation afterwards
        /// </summary>
        internal async Task<byte[]> PrepareCameraAsync(ITester tester)
        {
            // Without the camera, no picture is taken and the configured PicturePathFileName is
            // kept unchanged.
            if (!UseCamera)
            {
                return null;
            }
            if (ImageProcessingService == null)
            {
                throw new NoComputerVisionToolInstalledException();
            }
            // The path is replaced by the service's image path before the camera lookup, so it
            // changes even when no camera is found or the picture step is skipped.
            PicturePathFileName = ImageProcessingService.GetHalconImagePath();
            // The tester must implement ICameraControl; otherwise the cast throws
            // InvalidCastException.
            var cam = ((ICameraControl)tester).CameraFromStagePosition(CameraStagePosition);
            if (cam == null)
            {
                // When no camera matches the stage position, no picture is taken.
                // ExecPreparationAsync then succeeds only if a file already exists at the service
                // image path.
                return null;
            }
            // A move is needed only when AssumeStagePosition is false and the tester's current
            // stage position differs from CameraStagePosition.
            var moveRequired = !AssumeStagePosition && !(tester.CurrentStagePosition == CameraStagePosition);
            if (ExposureSettings != null)
            {
                #region // check current camera settings versus teached settings
                byte[] currentsettings = cam.GetExposureParameters();
                // Exposure is applied when the camera reports null or empty parameters, or when
                // any byte differs from the taught settings.
                if ((currentsettings == null) || (currentsettings.Length == 0) || (!currentsettings.SequenceEqual(ExposureSettings)))
                {
                    Trace.WriteLine("Applying AOI method camera exposure settings to camera with serial number: " + cam?.GetSerialNumber());
                    cam.ApplyCameraExposure(ExposureSettings, "");
                    #region // wait for exposure (if we do not move and otherwise need to take a picture with changed exposure settings
                    // The wait is only done when no move follows; when the stage moves, the
                    // picture is taken after the move without this extra delay. A cancelled token
                    // makes Task.Delay throw TaskCanceledException.
                    if (!moveRequired)
                    {
                        await Task.Delay(WaitForExposure, _cancelToken).ConfigureAwait(false);
                        Trace.WriteLine($"Applied AOI method camera exposure settings to camera with serial number: {cam?.GetSerialNumber()} and waited for {WaitForExposure} [ms]");
                    }
                    #endregion
                }
                #endregion
            }
            if (moveRequired)
            {
                // The move happens after the exposure is applied and before autofocus, so focusing
                // is done at the camera position.
                tester.ToStagePosition(CameraStagePosition);
            }

            if (AutoFocus)
            {
                await tester.FindFocusUnconditionallyAsync(cam, _cancelToken).ConfigureAwait(false);
                // A cancellation during focus returns null instead of throwing. The old picture
                // has not yet been deleted, so ExecPreparationAsync either throws
                // MethodAOIException when no file exists, or reaches its token check and throws
                // OperationCanceledException.
                if (_cancelToken.IsCancellationRequested)
                {
                    return null;
                }
            }

            // The previous picture is deleted before saving, so if no new picture is written, the
            // existence check in ExecPreparationAsync fails instead of grading the old file.
            if (File.Exists(PicturePathFileName))
            {
                File.Delete(PicturePathFileName);
            }
            await cam.SaveCameraPictureAsync(this, PicturePathFileName, cam.GetDefaultImageFormat()).ConfigureAwait(false);
            // The parameters are read after the picture is taken; ExecPreparationAsync discards
            // the return value.
            return cam.GetExposureParameters();
        }

        /// <summary>
        /// Takes the picture and, if configured, grades it.
        /// </summary>
        public Task<List<IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit)
        {
            // This overload passes CancellationToken.None, so only a token given through
            // SetCancelationToken can cancel the preparation, and ExecGrading then replaces that
            // token with None.
            return ExecAsync(CancellationToken.None, tester, measurementUnit);
        }

        /// <summary>
        /// Copies the result image of the image processing to the picture path
        /// </summary>
        public void CopyResultImage(string picturepath, int samplenr, int sequencenr)
        {
            // A null or empty result path means nothing is copied and no exception is raised.
            var resultpath = ImageProcessingService.GetHalconResultImagePath();
            if (!string.IsNullOrEmpty(resultpath))
            {
                string destinationpath;
                if (MultipleObjects)
                {
                    // With several objects, the file name is derived from the picture path and the
                    // sample number only; otherwise the sequence number is also part of the name,
                    // combined under picturepath.
                    destinationpath = BaseMeasurement.SuggestPictureFileNameForSamplePicture(picturepath, samplenr);
                }
                else
                {
                    destinationpath = Path.Combine(picturepath, BaseMeasurement.SuggestFileNameHalconMeasurementPicture(samplenr, sequencenr));
                }
                if (!string.IsNullOrEmpty(destinationpath))
                {
                    // Any existing file at the destination is overwritten.
                    File.Copy(resultpath, destinationpath, true);
                }
            }
        }

        private async Task ExecPreparationAsync(CancellationToken cancellationToken, ITester tester)
        {
            if (ImageProcessingService == null)
            {
                // This is an aditional check, it also happens in PrepareCameraAsync
                throw new MethodAOIException(@"Error, possibly caused because no computer vision module (like Halcon) has been configured", MethodAOIErrors.NoComputerVisionToolsInstalled);
            }

            // The returned exposure parameters are not used here; only the side effect on
            // PicturePathFileName matters.
            await PrepareCameraAsync(tester).ConfigureAwait(false);
            // With UseCamera false, this is the check that the configured picture exists. With the
            // camera, it fails when no picture was saved.
            if (PicturePathFileName == null || !File.Exists(PicturePathFileName))
            {
                throw new MethodAOIException((PicturePathFileName == null ? "No picture selected." : "Picture does not exist.") + 
                                             " AOI method cannot execute. Select a picture or enable the camera",
                                            MethodAOIErrors.MethodMisConfigured);
            }
            // Both tokens are checked: the one stored through SetCancelationToken and the one
            // passed by the caller.
            _cancelToken.ThrowIfCancellationRequested();
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Execute grading only
        /// </summary>
        public List<IMeasurement> ExecGrading(CancellationToken cancellationToken)
        {
            // Grades the current PicturePathFileName without taking a picture. The null tester
            // ends up in each MeasurementAOI created.
            return ExecGrading(cancellationToken, null);
        }

        /// <summary>
        /// Reads the pixel size from the picture first, then runs the analysis, groups the toolkit
        /// results by type, counts the objects and builds one MeasurementAOI per object index from
        /// the values of every group at that index.
        /// </summary>
        private List<IMeasurement> ExecGrading(CancellationToken cancellationToken, ITester tester)
        {
            // get size of pixels
            pixelsize = UtilsBitmaps.GetBitmapPixelSize(PicturePathFileName);

            if (ImageProcessingService == null)
            {
                throw new NoComputerVisionToolInstalledException();
            }
            // The monitor is switched off before the cancellation check, so a call cancelled at
            // that check leaves it off.
            ImageProcessingService.ImageProcessingMonitor(false);

            var measurements = new List<IMeasurement>();
            // Have to locally copy some information, since in this case we assume no
            // Ownership of the Cancellation Token
            _cancelToken = cancellationToken;
            // Throws OperationCanceledException before any analysis runs, so no measurements are
            // returned.
            _cancelToken.ThrowIfCancellationRequested();

            ImageProcessingService.ImageProcessingMonitor(ShowMonitor); // Note also that this method can be called multiple times from other methods
            // multiple measurements currently go into the results of one method;
            // should there be a setting to the contrary?
            ImageProcessingService.SetImageProcessingMonitorTitle(Resources.AO_Method_MonitorTitle + " for method '" + Name + "'");
            // DeterminePercentage, not Percentage, is passed, so percentage values are produced
            // even when they feed a custom result.
            IList<IImageMeasurementToolkitData> toolkitmeasurements = ImageProcessingService.ExecuteAOIAnalyse(PicturePathFileName, AOIProgram, DeterminePercentage);
            // A null or empty toolkit result gives an empty list, not null.
            if (toolkitmeasurements != null && (toolkitmeasurements.Count > 0))
            {
                // first construct an enumeration of toolkit values to get all available types and add them to the definitions
                var Distancetoolkitmeasurement = ProcessToolkitResults(toolkitmeasurements);
                // prepare some checks for use later
                var nrmeasurements = GetNrMeasurementsFromToolkitresults(Distancetoolkitmeasurement);
                // The count is -1 when no group was collected, or when DeterminePercentage is set
                // but no Percentage group exists; in both cases no measurement is built.
                if (nrmeasurements > 0)
                {
                    // All measurements of one grading run share this single timestamp.
                    var time = DateTimeOffset.Now;
                    if (!MultipleObjects)
                    {
                        // In single-object mode, extra objects trigger a warning that shows the
                        // count, and only index 0 is built. For example, three found objects give
                        // one warning and one measurement.
                        if (nrmeasurements > 1)
                        {
                            Utils.MessageBoxImpl.MessageBoxShow(string.Format(Resources.AOI_Method_Warning, nrmeasurements), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                            nrmeasurements = 1;
                        }
                    }
                    for (int index = 0; index < nrmeasurements; index++)
                    {
                        // Axes are passed as null, and the tester is null when grading was started
                        // through the public ExecGrading.
                        var measurement = new Measurements.MeasurementAOI(tester, this, null, time);
                        foreach (var rij in Distancetoolkitmeasurement)
                        {
                            // Not every group needs nrmeasurements entries. Without
                            // DeterminePercentage that is enforced by
                            // GetNrMeasurementsFromToolkitresults, but with DeterminePercentage
                            // only the Percentage group was counted, so a shorter group of another
                            // type is skipped for the missing entries.
                            var location = rij.ElementAtOrDefault(index);
                            if (location == null)
                            {
                                continue;
                            }
                            // Row and Col are overwritten by each group in turn, so the last group
                            // with an entry at this index sets them. Groups run in the order
                            // Percentage, Distance, Width, Height, Area, Angle.
                            measurement.Row = location.Row;
                            measurement.Col = location.Column;
                            // Types are matched as case-sensitive strings; any other type falls
                            // through without effect.
                            switch (location.Type)
                            {
                                case @"Percentage":
                                    // The value is stored unscaled, and it is also added when
                                    // UsePercentageForCustomResult is true.
                                    if (DeterminePercentage)
                                    {
                                        measurement.TestResults.Add(new TestResultSingleDouble
                                        {
                                            TestResultType = TestResultType.Percentage,
                                            Value = location.Value
                                        });
                                    }
                                    continue;
                                case @"Distance":
                                    // The Distance group is only collected when Distance is set,
                                    // and its value is scaled linearly by pixelsize.
                                    if (Distance)
                                    {
                                        measurement.TestResults.Add(new TestResultSingleDouble
                                        {
                                            TestResultType = TestResultType.Distance,
                                            Value = location.Value * pixelsize
                                        });
                                    }
                                    continue;
                                case @"Width":
                                    if (Width)
                                    {
                                        measurement.TestResults.Add(
                                            new TestResultSingleDouble { TestResultType = TestResultType.Width, Value = location.Value * pixelsize }
                                        );
                                    }
                                    // The raw pixel width is stored whether or not Width is set;
                                    // only the test result is scaled. For example, 150 pixels at
                                    // 0.02 give a result of 3.0 while measurement.Width stays 150.
                                    measurement.Width = location.Value;
                                    continue;
                                case @"Height":
                                    if (Height)
                                    {
                                        measurement.TestResults.Add(
                                            new TestResultSingleDouble { TestResultType = TestResultType.Height, Value = location.Value * pixelsize }
                                        );
                                    }
                                    // Like Width, the unscaled height in pixels is kept on the
                                    // measurement in every case.
                                    measurement.Height = location.Value;
                                    continue;
                                case @"Area":
                                    if (Area)
                                    {
                                        // Area is in square pixels, so it is scaled twice; for
                                        // example, 2000 at 0.02 gives 2000 × 0.0004 = 0.8.
                                        measurement.TestResults.Add(
                                            new TestResultSingleDouble { TestResultType = TestResultType.Area, Value = location.Value * pixelsize * pixelsize }
                                        );
                                    }
                                    measurement.Area = location.Value;
                                    continue;
                                case @"Angle":
                                    {
                                        // The toolkit angle is in radians; a value of about 1.5708
                                        // gives about 90 degrees. The degree value is used both
                                        // for the result and for measurement.Angle.
                                        var degrees = SiUnitsBase.DegreesFromRadians(location.Value);
                                        if (Angle)
                                        {
                                            measurement.TestResults.Add(
                                                new TestResultSingleDouble { TestResultType = TestResultType.Angle, Value = degrees }
                                            );
                                        }
                                        measurement.Angle = degrees;
                                        continue;
                                    }
                            }
                        }
                        // A measurement is added even when no test result flag matched, carrying
                        // only its raw fields.
                        measurements.Add(measurement);
                    }
                }
            }
            return measurements;
        }

        /// <summary>
        /// Stores a deferred Where query over toolkitmeasurements, which is evaluated again
        /// whenever the group is enumerated. A group with no matching entries is not added, so
        /// every stored group has at least one item.
        /// </summary>
        private void AddToolkitData(List<IEnumerable<IImageMeasurementToolkitData>> datacollector, IList<IImageMeasurementToolkitData> toolkitmeasurements, string datatype)
        {
            var type = toolkitmeasurements.Where(t => t.Type == datatype);
            if (type != null)
            {
                if (type.Count() > 0)
                {
                    datacollector.Add(type);
                }
            }
        }

        private List<IEnumerable<IImageMeasurementToolkitData>> ProcessToolkitResults(IList<IImageMeasurementToolkitData> toolkitmeasurements)
        {
            // Percentage and Distance are only collected when their flags are set, while Width,
            // Height, Area and Angle are always collected so their raw values reach the
            // measurement. The list order decides which group sets Row and Col last.
            var toolkitresults = new List<IEnumerable<IImageMeasurementToolkitData>>();
            if (DeterminePercentage)
            {
                AddToolkitData(toolkitresults, toolkitmeasurements, "Percentage");
            }
            if (Distance)
            {
                AddToolkitData(toolkitresults, toolkitmeasurements, "Distance");
            }
            AddToolkitData(toolkitresults, toolkitmeasurements, "Width");
            AddToolkitData(toolkitresults, toolkitmeasurements, "Height");
            AddToolkitData(toolkitresults, toolkitmeasurements, "Area");
            AddToolkitData(toolkitresults, toolkitmeasurements, "Angle");
            return toolkitresults;
        }

        private int GetNrMeasurementsFromToolkitresults(List<IEnumerable<IImageMeasurementToolkitData>> results)
        {
            // -1 marks that no count has been found yet. With DeterminePercentage set, the count
            // is the size of the Percentage group alone, or -1 without one. Otherwise every group
            // must have the same size: Width 3, Height 3 and Area 2 throw MethodAOIException.
            int nr = -1;
            if (DeterminePercentage)
            {
                foreach (var group in results)
                {
                    IImageMeasurementToolkitData d = group.FirstOrDefault();
                    if (d != null && (d.Type == "Percentage"))
                    {
                        nr = group.Count();
                        break;
                    }
                }
                return nr;
            }
            else
            {
                foreach (var group in results)
                {
                    int nrt = group.Count();
                    if (nr == -1)
                    {
                        nr = nrt;
                    }
                    else if (nrt > 0)
                    {
                        if (nr != nrt)
                        {
                            throw new MethodAOIException(@"Measurement tool kit exception. Number of results for the measurement toolkit must always be the same!", MethodAOIErrors.MeasurementToolKitException);
                        }
                    }
                }
                return nr;
            }
        }

        private async Task<List<IMeasurement>> ExecAsync(CancellationToken cancellationToken, ITester tester, IMeasurementUnit measurementUnit)
        {
            // Progress is reported before any camera or analysis work starts.
            UtilsManaged.Utils.ReportProgress("Executing AOI method '" + Name + "' ...");

            await ExecPreparationAsync(cancellationToken, tester).ConfigureAwait(false);

            // The picture is taken and checked before this flag is read, so disabling grading
            // still runs the whole camera preparation.
            if (ExecuteGradingAfterTakingPicture)
            {
                _cancelToken.ThrowIfCancellationRequested();
                cancellationToken.ThrowIfCancellationRequested();
                // ExecGrading stores cancellationToken into _cancelToken, which replaces any token
                // set through SetCancelationToken.
                return ExecGrading(cancellationToken, tester);
            }

            // Null, not an empty list, signals that grading was not run.
            return null;
        }

        /// <summary>
        /// Executes the method and returns the first measurement
        /// </summary>
        public async override Task<Tuple<bool, IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit, bool recordFullGraph = false)
        {
            // The test message is cleared before every run.
            ClearTestMessage();

            List<IMeasurement> measurements = await ExecAsync(tester, measurementUnit).ConfigureAwait(false);

            // The first item is always false. Only the first measurement is returned, so any
            // further objects found in MultipleObjects mode are dropped in this overload, and null
            // is returned when grading was skipped or nothing was found.
            return new Tuple<bool, IMeasurement>(false, (measurements != null) ? measurements.FirstOrDefault() : null);         
        }

        /// <summary>
        /// Returns an empty method measurement. Needed for future IMethod derived methods with all kind of diagnostic info.
        /// </summary>
        public override IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset startdatetime)
        {
            // The measurement is built for the given method, not for this instance.
            return new Measurements.MeasurementAOI(tester, method, axes, startdatetime);
        }

        /// <summary>
        /// reads raw material from position of method xml element
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            // The definitions are cleared first. Each flag setter then calls CheckTestResultType
            // as its element is read, and VerifyTestResultDefinitions runs at the closing Method
            // element.
            TestResultDefinitions.Clear();

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "AOIProgram":
                                // ReadElementString moves past the end tag, whereas ReadString
                                // leaves the reader on it for the next Read. An invalid base64
                                // value throws FormatException.
                                AOIProgram = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "ExposureSettings":
                                ExposureSettings = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "CameraStagePosition":
                                // Enum.Parse is case-sensitive and throws on an unknown name;
                                // WriteXml writes the enum's ToString, which parses back.
                                CameraStagePosition = (StagePosition)Enum.Parse(typeof(StagePosition), reader.ReadString());
                                break;
                            case "Percentage":
                                // This element sets DeterminePercentage and clears the custom
                                // flag, so a true value makes Percentage true. If an
                                // UsePercentageForCustomResult element comes later in the file, it
                                // wins. WriteXml never writes this element.
                                DeterminePercentage = bool.Parse(reader.ReadString());
                                UsePercentageForCustomResult = false;
                                break;
                            case "DeterminePercentage":
                                DeterminePercentage = bool.Parse(reader.ReadString());
                                break;
                            case "UsePercentageForCustomResult":
                                UsePercentageForCustomResult = bool.Parse(reader.ReadString());
                                break;
                            case "Width":
                                Width = bool.Parse(reader.ReadString());
                                break;
                            case "Height":
                                Height = bool.Parse(reader.ReadString());
                                break;
                            case "Distance":
                                Distance = bool.Parse(reader.ReadString());
                                break;
                            case "Area":
                                Area = bool.Parse(reader.ReadString());
                                break;
                            case "Angle":
                                Angle = bool.Parse(reader.ReadString());
                                break;
                            case "AssumeStagePosition":
                                AssumeStagePosition = bool.Parse(reader.ReadString());
                                break;
                            case "ShowMonitor":
                                ShowMonitor = bool.Parse(reader.ReadString());
                                break;
                            case "AutoFocus":
                                AutoFocus = bool.Parse(reader.ReadString());
                                break;
                            case "ForceCloseSample":
                            // Both element names set MultipleObjects; WriteXml writes only
                            // MultipleObjects.
                            case "MultipleObjects":
                                MultipleObjects = bool.Parse(reader.ReadString());
                                break;
                            case "ExecuteGradingAfterTakingPicture":
                                ExecuteGradingAfterTakingPicture = bool.Parse(reader.ReadString());
                                break;
                            case "UseCamera":
                                UseCamera = bool.Parse(reader.ReadString());
                                break;
                            case "PicturePathFileName":
                                PicturePathFileName = reader.ReadString();
                                break;
                            case "WaitForExposure":
                                // Int32.Parse uses the current culture, matching the
                                // culture-dependent ToString in WriteXml.
                                WaitForExposure = Int32.Parse(reader.ReadString());
                                break;
                            default:
                                // Any other element, including those written by the base WriteXml,
                                // goes to ReadXMLElement with the reader positioned on it.
                                ReadXMLElement(reader.Name, reader);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only the closing Method element ends reading; other end elements are
                        // passed over. If the stream ends first, VerifyTestResultDefinitions is
                        // not called.
                        if (reader.Name == "Method")
                        {
                            VerifyTestResultDefinitions();
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// writes save data to XML by XmlWriter
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            // The base data is written first. No Method wrapper element is written here, although
            // ReadXml relies on one to stop.
            base.WriteXml(writer);
            writer.WriteElementString("AssumeStagePosition", AssumeStagePosition.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("CameraStagePosition", CameraStagePosition.ToString());
            writer.WriteElementString("DeterminePercentage", DeterminePercentage.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("UsePercentageForCustomResult", UsePercentageForCustomResult.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("Width", Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("Height", Height.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("Distance", Distance.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("Area", Area.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("Angle", Angle.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("ShowMonitor", ShowMonitor.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("AutoFocus", AutoFocus.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("MultipleObjects", MultipleObjects.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("ExecuteGradingAfterTakingPicture", ExecuteGradingAfterTakingPicture.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("UseCamera", UseCamera.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // The path is written even when UseCamera is true, although PrepareCameraAsync
            // replaces it on every run with the camera.
            writer.WriteElementString("PicturePathFileName", PicturePathFileName);
            writer.WriteElementString("WaitForExposure", WaitForExposure.ToString());
            // Null byte arrays write no element, so reading into a fresh instance leaves them
            // null.
            if (AOIProgram != null)
            {
                writer.WriteElementString("AOIProgram", Convert.ToBase64String(AOIProgram));
            }
            if (ExposureSettings != null)
            {
                writer.WriteElementString("ExposureSettings", Convert.ToBase64String(ExposureSettings));
            }
        }

        /// <summary>
        /// other must not be null. ImageProcessingProgram and ExposureSettings are compared with
        /// Utils.Compare.
        /// </summary>
        public bool Equals(MethodAOI other)
        {
            // Only the settings declared in this class take part; Name and other base data are not
            // compared. The checks return false at the first difference.
            if (CameraStagePosition != other.CameraStagePosition)
            {
                return false;
            }
            if (AssumeStagePosition != other.AssumeStagePosition)
            {
                return false;
            }
            if (DeterminePercentage != other.DeterminePercentage)
            {
                return false;
            }
            if (UsePercentageForCustomResult != other.UsePercentageForCustomResult)
            {
                return false;
            }
            if (Width != other.Width)
            {
                return false;
            }
            if (Height != other.Height)
            {
                return false;
            }
            if (Distance != other.Distance)
            {
                return false;
            }
            if (Area != other.Area)
            {
                return false;
            }
            if (Angle != other.Angle)
            {
                return false;
            }
            if (ShowMonitor != other.ShowMonitor)
            {
                return false;
            }
            if (AutoFocus != other.AutoFocus)
            {
                return false;
            }
            if (MultipleObjects != other.MultipleObjects)
            {
                return false;
            }
            if (ExecuteGradingAfterTakingPicture != other.ExecuteGradingAfterTakingPicture)
            {
                return false;
            }
            if (!UtilsManaged.Utils.Compare(ImageProcessingProgram, other.ImageProcessingProgram))
            {
                return false;
            }
            if (UseCamera != other.UseCamera)
            {
                return false;
            }
            if (PicturePathFileName != other.PicturePathFileName)
            {
                return false;
            }
            if (WaitForExposure != other.WaitForExposure)
            {
                return false;
            }
            if (!UtilsManaged.Utils.Compare(ExposureSettings, other.ExposureSettings))
            {
                return false;
            }
            return true;
        }
    }
}
