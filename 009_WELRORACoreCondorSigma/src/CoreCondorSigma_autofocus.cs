/*
 * Runs z-axis focus searches, computes the tool-to-camera offset for a stage position, builds
 * camera and stage-position controls, and checks how connected cameras are mapped to stage
 * positions. Focus requests pass through guards, load per-camera settings when none are given, and
 * hand the search to the camera focus service with this object as the machine. Offset lookups read
 * stored per-sensor values and fall back to built-in defaults; when enabled, a position-dependent
 * X/Y error is subtracted from them. Camera connect and disconnect events re-run the mapping
 * check, which marks errors on each mapping, reports them as one resolvable error and then
 * rebuilds the camera assignment of every stage position.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.AutoFocus.Models;
using WELRORA.AutoFocusService.ServiceUI;
using WELRORA.CameraManagementService;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaOptions;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Machine specific: PELVILIA-Tec Condor-Sigma with PELVILIA-Tec Sigma control software
    /// of an FD Multi-Camera machine (The FD Motherboard can be software-integrated with machine components such
    /// as motion platform and/or PELVILIA-Tec Sigma software to control the machine, in that case this "CoreCondorSigma"-class
    /// combines the general functionality of the Motherboard with the specific functionality of the Condor-Sigma.
    /// </summary>
	public sealed partial class CoreCondorSigma
	{
        /// <summary>
        /// Returns false without touching the machine when focusing before a picture is off, when
        /// the camera cannot be focused by moving z, or when no focus settings are given. Only when
        /// all three checks pass does it run the search and refresh the memory usage properties, so
        /// a false result can mean either "skipped" or "search failed".
        /// </summary>
        async private Task<bool> FindFocusIfConfiguredAsync(
            ICameraServiceUi camera, 
            bool findFocusBeforeTakePicture,
            FocusFindingModel focusFindingModel)
        {
            if (!findFocusBeforeTakePicture)
            {
                return false;
            }

            if (!CameraFocusableWithWithZAxis(camera))
            {
                return false;
            }

            if (focusFindingModel == null)
            {
                return false;
            }

            var result = await FindFocusUnconditionallyCheckForBoundariesAsync(camera, focusFindingModel).ConfigureAwait(false);

            UpdateMemoryUsageProperties();
            return result;
        }

        /// <summary>
        /// Exposes the Task&lt;bool&gt; of the bounded search as a plain Task, so callers can await
        /// completion but not read the success flag. Exceptions from the search surface only when
        /// the returned task is awaited.
        /// </summary>
        public Task FindFocusUnconditionallyAsync(ICameraServiceUi camera, FocusFindingModel focusFindingModel = null)
        {
            if (focusFindingModel == null)
            {
                // Settings are looked up by the camera's serial number, so each camera can carry
                // its own focus settings.
                focusFindingModel = this.CameraFocusService.GetFocusSettings(camera.GetSerialNumber());
            }

            return FindFocusUnconditionallyCheckForBoundariesAsync(camera, focusFindingModel); // async task throws exceptions
        }

        async private Task<bool> FindFocusUnconditionallyCheckForBoundariesAsync(ICameraServiceUi camera, FocusFindingModel focusFindingModel)
        {
            // Reports progress and clears the abort flag before the search, so an abort left over
            // from an earlier operation does not end this one.
            Utils.ReportProgress("Finding focus");
            AbortInProgress = false;

            // Unlike the guarded entry point, which returns false here, a direct call throws for a
            // camera that cannot be focused by varying z.
            if (!CameraFocusableWithWithZAxis(camera))
            {
                throw new GenericTesterException(
                    string.Format(
                        "The camera with S/N '{0}' can not be focussed by varying the z-position", 
                        camera.GetSerialNumber()), 
                    TesterApplicationErrors.FocusAdjustCameraNotAdjustFocufromZ
                );
            }

            ResetRelativePositions();

            // The stopwatch starts after the relative positions are reset, so the traced "Time to
            // focus" covers only the focus service call.
            Stopwatch stopWatch = Stopwatch.StartNew();

            // Passes this object to the focus service as the machine it drives.
            // CancellationToken.None means the search cannot be cancelled through the token.
            var success = await this.CameraFocusService.FindFocusAsync(camera, this, focusFindingModel, CancellationToken.None).ConfigureAwait(false);
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Time to focus: {0:F1} [s]", stopWatch.Elapsed.TotalSeconds));

            return success;
        }        

        /// <summary>
        /// An offset applies only when the stage position has a mapping, that mapping has a camera,
        /// and the mapping is flagged for computer vision. A missing mapping or a mapping without a
        /// camera gives false.
        /// </summary>
        private bool ToolToCameraOffsetApplicable(StagePosition stagePosition)
        {
            CameraToStagePositionMapping cameraToStagePositionMapping = CameraToStagePositionMapping.GetByStagePosition(_cameraToStagePositionMappings, stagePosition);
            if (cameraToStagePositionMapping?.Camera == null)
            {
                return false;
            }

            return cameraToStagePositionMapping.UsedForComputerVision;
        }

        bool ExplicitMoveToStagePositionRequiredWhenInToolPosition(StagePosition stagePosition)
        {
            return ToolToCameraOffsetApplicable(stagePosition);
        }


        /// <summary>
        /// Uses the serial number of the currently active sensor; the null-conditional chain passes
        /// null when there is no active assembly or it has no sensor.
        /// </summary>
        public BaseXYZPVector GetSensorSpecificOffsetFromToolToCameraAccurate(StagePosition stagePosition, Position position, bool positionIsAtToolPosition)
        {
            return GetSensorSpecificOffsetFromToolToCameraAccurate(CurrentlyActiveSensorAssembly?.Sensor?.SerialNumber, stagePosition, position, positionIsAtToolPosition);
        }

        public BaseXYZPVector GetSensorSpecificOffsetFromToolToCameraAccurate(string serialNumber, StagePosition stagePosition, Position position, bool positionIsAtToolPosition)
        {
            // The base offset comes from a shared cache keyed by sensor serial number and stage
            // position, with this object passed in as the tester.
            var relPosition = SensorSpecificOffsetFromToolToCameraCache.Instance.GetSensorSpecificOffsetFromToolToCamera(
                serialNumber,
                stagePosition,
                tester: this);

            // With multiple XY table map values in use, the cached offset is returned unchanged
            // and the position-dependent correction below is skipped.
            if (UseMultipleXYTableMapValues)
            {
                return relPosition;
            }

            return RelPositionToAccurateRelPosition(stagePosition, position, positionIsAtToolPosition, relPosition);
        }

        /// <summary>
        /// The position-dependent correction is applied only when the tool-camera offset map is
        /// enabled; otherwise the offset passes through unchanged.
        /// </summary>
        private BaseXYZPVector RelPositionToAccurateRelPosition(StagePosition stagePosition, Position position, bool positionIsAtToolPosition, BaseXYZPVector relPosition)
        {
            if (EnableToolCameraOffsetMap)
            {
                return this.GetEstimatedOffset(stagePosition, position, positionIsAtToolPosition, relPosition);
            }

            return relPosition;
        }

        private BaseXYZPVector GetEstimatedOffset(StagePosition stagePosition, Position position, bool positionIsAtToolPosition, BaseXYZPVector relPosition)
        {
            // Only the X and Y components are corrected; z and p are copied from the base offset.
            // Example: base x = 10.0, y = 5.0 with an interpolated error of X = 0.2, Y = -0.1
            // gives x = 9.8, y = 5.1.
            var interpolatedError = GetInterpolatedError(stagePosition, position, positionIsAtToolPosition, relPosition);

            var estimatedOffset = new BaseXYZPVector
            {
                x = relPosition.x - interpolatedError.X,
                y = relPosition.y - interpolatedError.Y,
                z = relPosition.z,
                p = relPosition.p,
            };

            Trace.WriteLine($"{nameof(estimatedOffset)}: {estimatedOffset}");
            return estimatedOffset;
        }

        /// <summary>
        /// The correction is always looked up at a tool position. A position that is already at the
        /// tool position is used as is.
        /// </summary>
        private Point GetInterpolatedError(StagePosition stagePosition, Position position, bool positionIsAtToolPosition, BaseXYZPVector relPosition)
        {
            if (positionIsAtToolPosition)
            {
                var positionAtCameraPosition = position;
                return GetPositionDependentOffsetCorrection(stagePosition, positionAtCameraPosition);
            }

            // A position given at the camera is turned into the matching tool position by
            // subtracting the base offset on all four axes. Example: camera x = 100 with offset x
            // = 10 gives tool x = 90.
            Position positionAtToolPosition = new Position
            {
                x = position.x - relPosition.x,
                y = position.y - relPosition.y,
                z = position.z - relPosition.z,
                p = position.p - relPosition.p,
            };

            return GetPositionDependentOffsetCorrection(stagePosition, positionAtToolPosition);
        }

        public BaseXYZPVector GetSensorSpecificOffsetFromToolToCamera(StagePosition stagePosition)
        {
            // Stage positions without a computer-vision camera get a zero offset before any sensor
            // is needed, so they never raise the missing-sensor exception.
            if (!ToolToCameraOffsetApplicable(stagePosition))
            {
                return new BaseXYZPVector();
            }

            var sensor = GetCurrentSensor();
            if (sensor == null)
            {
                // should be handled downstream
                throw new NoSensorInAssemblyToRetrieveCameraToolOffsetFromException("No sensor in assembly to retrieve the camera - tool offset from");
            }

            // GetSensorSpecificOffsetFromToolToCamera() can throw exceptions
            return GetSensorSpecificOffsetFromToolToCamera(sensor.SerialNumber, stagePosition);
        }

        /// <summary>
        /// Returns a zero vector for AnyTop and for positions without a computer-vision camera.
        /// Otherwise it reads the stored offset for this sensor and stage position, falling back to
        /// defaults when no fine-tuned value exists.
        /// </summary>
        internal BaseXYZPVector GetSensorSpecificOffsetFromToolToCamera(string serialNumber, StagePosition stagePosition)
        {
            if (stagePosition == StagePosition.AnyTop)
            {
                return new BaseXYZPVector();
            }

            if (!ToolToCameraOffsetApplicable(stagePosition))
            {
                return new BaseXYZPVector();
            }

            try
            {
                var offset = MachineParameters.GetSensorSpecificOffsetFromToolToCamera(serialNumber, stagePosition);
                // A stored offset that still holds its default value counts as not fine-tuned. The
                // exception thrown here is caught by the catch below in this same method, so it
                // leads into the fallback path.
                if (offset.IsDefault())
                {
                    var noAccurateOffsetException = new NoAccurateOffsetException(
                        $"Please finetune the offset between stage position '{EnumUtils.stringValueOf(stagePosition)}' "
                        + $"and sensor with serial number '{serialNumber}'");
                    // The exception is marked to accumulate before it is thrown and then handed to
                    // the expected-exception handler in the catch.
                    noAccurateOffsetException.Accumulate = true;
                    throw noAccurateOffsetException;
                }

                Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}({stagePosition}), " +
                    $"offset for sensor with S/N '{serialNumber}' = {offset}");

                return offset;
            }
            catch (NoAccurateOffsetException ex)
            {
                // The user sees the request to fine-tune the offset, but the call still goes on
                // with a fallback value instead of failing.
                Utils.HandleExpectedException(ex, displayMessageToUser: true);
                Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}({stagePosition}), falling back to default offset");

                // On a machine with an external motion platform, only the left stage has a
                // built-in fallback vector; every other stage position throws, with the original
                // exception as inner exception.
                if (HasExternalMotionPlatform())
                {
                    if (stagePosition == StagePosition.LeftStage)
                    {
                        return new BaseXYZPVector
                        {
                            x = -0.000058,
                            y = 0.071883,
                            z = -0.01875,
                            p = 45,
                        };
                    }

                    throw new NoAccurateOffsetException($"No default offset for {nameof(stagePosition)} = {stagePosition}", ex);
                }

                // Without an external motion platform, the four stage positions listed here map to
                // their configured default offsets. Any other position falls through to the throw
                // below. That throw is raised inside the catch, so this method does not catch it
                // again.
                switch (stagePosition)
                {
                    case StagePosition.LeftStage:
                        return DefaultOffsetFromToolToCameraLeft;

                    case StagePosition.RightStage:
                        return DefaultOffsetFromToolToCameraRight;

                    case StagePosition.LeftStageLeftPosition:
                        return DefaultOffsetFromToolToCameraLeftLeft;

                    case StagePosition.RightStageRightPosition:
                        return DefaultOffsetFromToolToCameraRightRight;
                }

                throw new NoAccurateOffsetException($"No default offset for {nameof(stagePosition)} = {stagePosition}", ex);
            }
        }

        /// <summary>
        /// Uses the sensor's serial number as the key, or the fixed key "PositionWithoutSensor"
        /// when the assembly or its sensor is null, so a sensorless assembly still gets one shared
        /// slot.
        /// </summary>
        static string GetKeyToFindThisSensorInDictionary(ISensorAssembly sensorAssembly)
        {
            var sensor = sensorAssembly?.Sensor;
            if (sensor != null)
            {
                return sensor.SerialNumber;
            }

            return "PositionWithoutSensor";
        }

        void SetSensorSpecificOffsetFromToolToCamera(StagePosition stagePosition, BaseXYZPVector offset)
        {
            // Nothing is stored while no sensor assembly is active.
            if (CurrentlyActiveSensorAssembly == null)
            {
                return; 
            }

            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}({stagePosition}, {offset})");

            string key = GetKeyToFindThisSensorInDictionary(CurrentlyActiveSensorAssembly);

            // Storing goes through the machine parameters under the key chosen above, and progress
            // is reported only after that call returns.
            MachineParameters.SetSensorSpecificOffsetFromToolToCamera(stagePosition, key, offset);
            Utils.ReportProgress($"Sensor '{CurrentlyActiveSensorAssembly.Name}''s offset from tool position to '{EnumUtils.stringValueOf(stagePosition)}' has been stored");
        }

        public UIElement GetUserControlCombinedCameraTesterTools(ICameraServiceUi camera, object previewViewModel, IUserRightsEvaluator userRightsEvaluator = null)
        {
            // The preview view model is cast directly, so passing an object of any other type
            // throws InvalidCastException.
            ViewModelCombinedCameraTesterTools model = new ViewModelCombinedCameraTesterTools(camera, (ViewModelCameraPreview)previewViewModel, userRightsEvaluator)
            {
                CoreCondorSigma = this,
            };            

            return new UserControlCombinedCameraTesterTools(camera) { DataContext = model };
        }

        internal UIElement GetUIElementCameraMappings(Window parent = null)
        {
            return new UIElementCameraMappings(this, parent);
        }

        /// <summary>
        /// Builds one stage-position control for each visible camera position that is either Top or
        /// mapped to a computer-vision camera. The controls follow the order of the
        /// machine-specific position list.
        /// </summary>
        public List<UserControl> GetCameraControlsForAutomationEditor()
        {
            List<MachineSpecificStagePositionWithCamera> machineSpecificStagePositionsToUse = new List<MachineSpecificStagePositionWithCamera>();

            foreach (MachineSpecificStagePositionWithCamera machineSpecificStagePositionWithCamera in MachineSpecificStagePositionsWithCamera)
            {
                if (machineSpecificStagePositionWithCamera.IsVisible)
                {
                    var cameraToStagePositionMapping = CameraToStagePositionMapping.GetByStagePosition(
                        _cameraToStagePositionMappings,
                        machineSpecificStagePositionWithCamera.StagePosition);

                    // Toolposition is always in ...StagePositionsWithCamera, but that does not imply that this camera is usable for computer vision
                    if (machineSpecificStagePositionWithCamera.StagePosition == StagePosition.Top
                        || (cameraToStagePositionMapping != null && cameraToStagePositionMapping.UsedForComputerVision))
                    {
                        machineSpecificStagePositionsToUse.Add(machineSpecificStagePositionWithCamera);
                    }
                }
            }

            return machineSpecificStagePositionsToUse.Select<MachineSpecificStagePositionWithCamera, UserControl>(m => new UserControlSetStagePosition(this, m)).ToList();
        }

        /// <summary>
        /// Returns null when no mappings exist yet. Otherwise the controls follow the order of the
        /// mapping list, and only visible positions with computer-vision cameras are included.
        /// </summary>
        private List<UserControl> GetCameraControlsForChangeTool(IUserRightsEvaluator userRightsEvaluator)
        {
            if (_cameraToStagePositionMappings == null)
            {
                return null;
            }

            List<MachineSpecificStagePositionWithCamera> machineSpecificStagePositionsToUse = new List<MachineSpecificStagePositionWithCamera>();

            foreach (var cameraToStagePositionMapping in _cameraToStagePositionMappings)
            {
                if (cameraToStagePositionMapping.UsedForComputerVision)
                {
                    var machineSpecificStagePositionWithCamera = MachineSpecificStagePositionWithCamera.GetByStagePosition(
                        MachineSpecificStagePositionsWithCamera,
                        cameraToStagePositionMapping.StagePosition);

                    if (machineSpecificStagePositionWithCamera.IsVisible)
                    {
                        machineSpecificStagePositionsToUse.Add(machineSpecificStagePositionWithCamera);
                    }
                }
            }

            // Toolposition is always in ...StagePositionsWithCamera, but that does not imply that this camera is usable for computer vision
            if (machineSpecificStagePositionsToUse.Count > 0)
            {
                // Top is appended last, and only when at least one computer-vision position was
                // found, so a machine without such cameras gets an empty list. First throws if the
                // position list has no Top entry.
                machineSpecificStagePositionsToUse.Add(MachineSpecificStagePositionsWithCamera.First(m => m.StagePosition == StagePosition.Top));
            }

            return machineSpecificStagePositionsToUse.Select<MachineSpecificStagePositionWithCamera, UserControl>(m => new UserControlSetToolToCameraOffset(this, m, userRightsEvaluator)).ToList();
        }

        public StagePosition GetDefaultCameraStagePosition()
        {
            // Uses the first position flagged as default for taking pictures, or Top when none is
            // flagged.
            return MachineSpecificStagePositionsWithCamera.FirstOrDefault(m => m.ThisStagePositionDefaultForMakingPictures)?.StagePosition ?? StagePosition.Top;
        }

        public UserControl GetCameraControl(StagePosition stagePosition)
        {
            // First throws InvalidOperationException when the requested stage position is not in
            // the list, so callers must pass a known position.
            var machineSpecificStagePositionWithCamera = MachineSpecificStagePositionsWithCamera.First(m => m.StagePosition == stagePosition);
            return new UserControlSetStagePosition(this, machineSpecificStagePositionWithCamera);
        }

        public IEnumerable<CameraStagePositionPair> GetAllCamerasUsedForComputerVision()
        {
            return CameraToStagePositionMapping.GetAllCamerasUsedForComputerVision(_cameraToStagePositionMappings);
        }

        /// <summary>
        /// Returns null both when no camera is opened yet and when no opened camera has the exact
        /// serial number given.
        /// </summary>
        internal ICameraServiceUi SelectCameraBySerialNumber(string serialNumber)
        {
            var cameraList = this.CameraManagementService.GetOpenedCameras().ToList();
            if (!cameraList.Any())
            {
                // startup of application may occur before cameras are available, and some functions that are required
                // to startup the application use this thus need to be setup lazy
                return null;
            }

            // Serial numbers are compared with string equality, which is case-sensitive.
            return cameraList.FirstOrDefault(c => c.GetSerialNumber() == serialNumber);
        }

        internal bool CameraPresent(string cameraSerialNumber)
        {
            // Only opened cameras count as present; a camera that is known but not opened gives
            // false.
            var cameraList = this.CameraManagementService.GetOpenedCameras().ToList();
            var result = cameraList.FirstOrDefault(c => c.GetSerialNumber() == cameraSerialNumber);
            return result != null;
        }

        /// <summary>
        /// The mapping is removed from the local list and the service is told the camera is no
        /// longer mounted. Both steps are skipped when no mapping list exists yet.
        /// </summary>
        internal void DeleteCameraMapping(CameraToStagePositionMapping cameraToStagePositionMapping)
        {
            Trace.WriteLine(Utils45.GetNameOfCallingFunction() + "('" + cameraToStagePositionMapping.CameraSerialNumber + "')");

            if(_cameraToStagePositionMappings != null)
            {
                _cameraToStagePositionMappings.Remove(cameraToStagePositionMapping);
                CameraManagementService.SetCameraPosition(cameraToStagePositionMapping.CameraSerialNumber, -1); // -1 means not mounted
            }
        }

        bool AskUserToAddCameraToConfiguration(Window parent, string title)
        {
            // Shows the camera mapping editor in a modal OK/Cancel window; only an explicit OK
            // (true) stores the result, while Cancel or closing (false or null) returns false.
            bool? answer = Utils.GetSimpleWindowOkCancel(title, GetUIElementCameraMappings(parent), parent).ShowDialog();
            if(answer == true)
            {
                // Returns true as soon as the background task is started, before the configuration
                // is stored and the mapping re-checked. Failures in that task are logged without a
                // message to the user.
                var t = Task.Factory.StartNew(() => // Store configuration in the background since it takes a while (series of 1-2 seconds)
                {
                    Utils45.LogStartBackgroundTask("Store configuration", $"{nameof(AskUserToAddCameraToConfiguration)}");

                    try
                    {
                        StoreConfiguration();
                        // Re-running the check after storing refreshes the error markers and
                        // stage-position assignments to match the edited mappings.
                        CheckCameraMapping();
                    }
                    catch (Exception exception)
                    {
                        Utils.HandleException(exception, showMessage: false);
                    }
                }, CancellationToken.None, TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning, TaskScheduler.Default);

                return true;
            }

            return false;
        }

        ResolvableException GetResolvableExceptionToSetCameraPosition(string errorMsg)
        {
            // The error text is put into the title so the dialog opened by the resolver shows why
            // it was raised.
            string title = "Please resolve how cameras are mapped to positions (" + errorMsg + ")";
            return new ResolvableException(
                title,
                ResolvableExceptionErrors.CameraMappingError,
                (window) => AskUserToAddCameraToConfiguration(window, title));
        }

        /// <summary>
        /// Connecting and disconnecting both re-run the full mapping check, so mapping errors and
        /// assignments follow the current set of opened cameras.
        /// </summary>
        public void OnNewCameraConnected(object sender, EventArgs args)
        {
            CheckCameraMapping();
        }

        public void OnCameraDisconnected(object sender, EventArgs args)
        {
            CheckCameraMapping();
        }

        /// <summary>
        /// Adds a mapping with an unspecified stage position for each opened camera not yet in the
        /// list and returns how many were added. The check below then flags these new entries as
        /// having an unknown stage position.
        /// </summary>
        int MakeMappingForNewCameras()
        {
            var opened = this.CameraManagementService.GetOpenedCameras().ToList();

            int mappingsAdded = 0;
            foreach (var camera in opened)
            {
                if (!CameraToStagePositionMapping.ContainedInCameraToStagePositionMappings(_cameraToStagePositionMappings, camera))
                {
                    var m = new CameraToStagePositionMapping
                    {
                        CameraSerialNumber = camera.GetSerialNumber(),
                        StagePosition = StagePosition.Unspecified,
                    };

                    AddCameraToStagePosition(m);
                    mappingsAdded++;
                }
            }

            return mappingsAdded;
        }

        void CheckCameraMapping()
        {
            Utils45.LogFunctionCall(this);

            // These two evaluations run first, even when the machine is not connected and the
            // check returns early below.
            this.EvaluateCurrentCameraPosition();
            this.EvaluateStagePositionForPicturesAfterMeasurement();

            if (_cameraToStagePositionMappings == null)
            {
                _cameraToStagePositionMappings = new List<CameraToStagePositionMapping>();
            }

            List<string> errorMsg = new List<string>();

            // When not connected, the check stops after making sure the list exists; no errors are
            // set and stage positions are not re-mapped.
            if(!this.IsConnected)
            {
                return;
            }

            bool error = false;

            int numError = 0;

            var mappingsAdded = MakeMappingForNewCameras();
            if (mappingsAdded > 0)
            {
                errorMsg.Add(mappingsAdded == 1 ? "Found a new camera" : $"Found {mappingsAdded} new cameras");
            }

            for (int i = 0; i < _cameraToStagePositionMappings.Count; i++)
            {
                // Each pass clears the previous error text first, so a mapping whose problem is
                // gone loses its stale message.
                _cameraToStagePositionMappings[i].ErrorMessage = "";

                if(!CameraPresent(_cameraToStagePositionMappings[i].CameraSerialNumber))
                {
                    // Only disconnected cameras add to numError; the count becomes one summary
                    // message after the loop, and the mapping is not checked for duplicates.
                    _cameraToStagePositionMappings[i].ErrorMessage = "Not connected. Delete the camera or re-connect it.";
                    numError++;
                    error = true;
                    continue;
                }

                if (_cameraToStagePositionMappings[i].StagePosition == StagePosition.Unspecified)
                {
                    _cameraToStagePositionMappings[i].ErrorMessage = "Stage position unknown: Assign a better stage position";
                    // The general "Unknown stage position" text is added only when no message is
                    // present yet, so after "Found a new camera" it is left out.
                    if (errorMsg.Count == 0)
                    {
                        errorMsg.Add("Unknown stage position");
                    }

                    error = true;
                    continue;
                }

                // Pairwise duplicate check over later entries, with Top exempt so several cameras
                // may share it. Each matching pair adds a message: three cameras on one position
                // add three, from pairs (0,1), (0,2) and (1,2).
                for (int j = i + 1; j < _cameraToStagePositionMappings.Count; j++)
                {
                    if (_cameraToStagePositionMappings[i].StagePosition != StagePosition.Top && _cameraToStagePositionMappings[j].StagePosition == _cameraToStagePositionMappings[i].StagePosition)
                    {
                        _cameraToStagePositionMappings[i].ErrorMessage = _cameraToStagePositionMappings[j].ErrorMessage =
                            $"Multiple cameras have been assigned to {_cameraToStagePositionMappings[i].StagePosition}. Assign a better state position the the duplicate(s)";
                        error = true;
                        errorMsg.Add(_cameraToStagePositionMappings[j].ErrorMessage);
                    }
                }            
            }

            if (numError > 0)
            {
                errorMsg.Add(numError == 1 ? "One camera is not connected" : $"{numError} cameras are not connected");
            }

            System.Diagnostics.Trace.WriteLine("_cameraToStagePositionMappings:" + Environment.NewLine + Utils.ToString(_cameraToStagePositionMappings));

            if (error)
            {
                // All messages are joined with "; " and a line break into one resolvable error,
                // whose resolver opens the mapping dialog.
                Utils.ReportError(GetResolvableExceptionToSetCameraPosition(string.Join($"; " + Environment.NewLine, errorMsg)));
            }

            // Every assignment is cleared before re-mapping, so a position whose camera was
            // removed or re-assigned does not keep its old camera. This runs whether or not errors
            // were found.
            MachineSpecificStagePositionWithCamera.UnMapAll(MachineSpecificStagePositionsWithCamera);
            Map(MachineSpecificStagePositionsWithCamera, _cameraToStagePositionMappings);
        }

        /// <summary>
        /// Defines which camera (by serial number) maps to which stage position
        /// (and consequently to which camera surpressor that can have some strobe
        /// associated with)
        /// </summary>
        void Map(IEnumerable<MachineSpecificStagePositionWithCamera> machineSpecificStagePositionsWithCamera, IEnumerable<CameraToStagePositionMapping> cameraToStagePositionMappings)
        {
            // A null mapping list leaves all positions unmapped. Mappings whose camera is not
            // opened are skipped.
            if (cameraToStagePositionMappings != null)
            {
                foreach (var cameraToStagePositionMapping in cameraToStagePositionMappings)
                {
                    try
                    {
                        var camera = SelectCameraBySerialNumber(cameraToStagePositionMapping.CameraSerialNumber);
                        if (camera != null)
                        {
                            MachineSpecificStagePositionWithCamera.Map(
                                machineSpecificStagePositionsWithCamera,
                                camera,
                                cameraToStagePositionMapping.StagePosition);
                        }
                    }
                    catch (NoCameraAssignedException exception)
                    {
                        // A failed assignment is logged without a message and the loop goes on, so
                        // one bad mapping does not stop the others from being mapped.
                        Utils.HandleException(exception, showMessage: false);
                    }
                }
            }
        }
    }
}
