/*
 * Runs grid-based XY table mapping on a tester. It interpolates a grid of target positions from
 * four corner points, moves the camera to each point and measures the fiducial offset there. The
 * results go into the run view model's offset list and display grid. AsyncRunTableMap walks the
 * grid row by row and column by column through FindOffset. FindOffset uses neighbouring results to
 * pre-estimate the offset and focus height, UpdateOrAdd keeps one stored entry per cell, and
 * FillGridItemSource copies that entry into a display row. Other methods move to one position,
 * re-measure a selected cell, send stored maps to the motion controller, and write or read map and
 * settings files. State is shared through the two view models: the cancellation token prepared by
 * the wizard view model, the current RunColumnNr/RunRowNr, and the offset list guarded by its
 * syncObject lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using WELRORA.BridgeInterfaces;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CondorSigma;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TableMapSetupWizard.Models;
using WELRORA.TableMapSetupWizard.ViewModels;
using WELRORA.UtilsManaged;

namespace WELRORA.TableMapSetupWizard.Services
{
    internal class TableMapWizardService : ITableMapWizardService
    {
        /// <summary>
        /// Returns false without moving when the view model, its tester or the position is null.
        /// Otherwise it moves at the recorded fly height on a worker thread inside the tester's
        /// joystick wrapper and returns true. When the verify screen is enabled, table map
        /// correction is turned on for the move and turned off again in finally, so an exception or
        /// cancellation does not leave correction switched on.
        /// </summary>
        public async Task<bool> AsyncGoToPosition(Position position, ViewModelTableMapWizard vm)
        {
            if (vm == null) return false;

            var tester = vm.TableMapWizardModel?.Tester;
            if (tester == null) return false;

            if (position == null) return false;

            try
            {
                // The token must be prepared before it is read. If GetCancelationToken yields no
                // CancellationToken, the move is skipped, but finally still runs and the method
                // still returns true.
                vm.PrepareCancelationToken();
                if (vm.GetCancelationToken() is CancellationToken ct)
                    await Task.Run(() =>
                    {
                        tester.WrapAroundJoyStick(() =>
                        {
                            if (vm.TableMapVerifyScreenEnabled)
                            {
                                EnableXYTableMap(true, tester);
                            }

                            tester.GotoPositionWithFlyHeight(position, vm.TableMapWizardModel.RecordSettings.FlyHeight, null);
                        }, true, true);
                    }, ct).ConfigureAwait(false);
            }
            finally
            {
                if (vm.TableMapVerifyScreenEnabled)
                {
                    EnableXYTableMap(false, tester);
                }
                // Disposed on every exit path, so each call pairs one Prepare with one Dispose.
                vm.DisposeCancelationToken();
            }
            return true;
        }

        /// <summary>
        /// Picks one of two loading paths. The multi-map path needs a tester that supports multiple
        /// maps and a file extension that exactly matches extensionForMultipleMaps, with the
        /// leading dot that Path.GetExtension returns and with case compared ordinally, so ".XML"
        /// is not ".xml". On that path the file is parsed and each stage position's map is sent in
        /// turn. Any other file path is passed to the tester unchanged.
        /// </summary>
        public async Task AsyncLoadXYTableMap(ITester tester, string tableMapPath, string tableMapFileName, string extensionForMultipleMaps)
        {
            await Task.Run(() =>
            {
                var xyTableMapPath = Path.Combine(tableMapPath, tableMapFileName);

                if (tester.UseMultipleXYTableMapValues && Path.GetExtension(tableMapFileName) == extensionForMultipleMaps)
                {
                    var readingResult = XYTableMapWithStagePositionEntriesHelper.FromFile(xyTableMapPath);
                    SendMultipleXYTableMapValues(tester, readingResult);
                }
                else
                {
                    tester.SendXYTableMapValues(xyTableMapPath);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs a full recording or verification pass over the grid. It returns false when any
        /// exception escapes, which includes the AbortedException that FindOffset throws when the
        /// user presses Cancel. The busy flag is cleared and EndRun is called on every path.
        /// </summary>
        public async Task<bool> AsyncRunTableMap(ViewModelTableMapWizard vm, ViewModelTableMapRun vmRun, Window owner)
        {
            vm.TableMapRunOrVerifyBusy = true;
            try
            {
                var cornerPositions = vm.TableMapWizardModel.CornerPositions;
                var tableSettings = vm.TableMapWizardModel.TableSettings;
                var tester = vm.TableMapWizardModel.Tester;

                // Each corner takes its XY from the grid corner and its Z from the absolute
                // corner, so the interpolation blends the four measured heights across the grid.
                var lowerLeftPosition = new Position(cornerPositions.LowerLeftPositionGrid) { z = cornerPositions.LowerLeftPositionAbsolute.z };

                var lowerRightPosition = new Position(cornerPositions.LowerRightPositionGrid) { z = cornerPositions.LowerRightPositionAbsolute.z };

                var upperRightPosition = new Position(cornerPositions.UpperRightPositionGrid) { z = cornerPositions.UpperRightPositionAbsolute.z };

                var upperLeftPosition = new Position(cornerPositions.UpperLeftPositionGrid) { z = cornerPositions.UpperLeftPositionAbsolute.z };

                // The result is indexed [column, row]. For example, Columns = 3 and Rows = 2 gives
                // 6 points, visited as (0,0), (1,0), (2,0), (0,1), (1,1), (2,1).
                var positions = Position.GetAllGridPointsZInterpolation4CornerPoints(lowerLeftPosition, lowerRightPosition, upperRightPosition, upperLeftPosition,
                    tableSettings.Columns, tableSettings.Rows);

                try
                {
                    // If the tool-to-camera offset cannot be read, a zero vector is used, as the
                    // trace message describes.
                    var vector = tester.GetSensorSpecificOffsetFromToolToCamera(tester.CurrentStagePosition);
                    vmRun.OffSetCamera = new BasePELVILIAVector(vector);
                }
                catch (Exception)
                {
                    Trace.WriteLine("Assume recording with tool camera directoy mounted on z-axis");
                    vmRun.OffSetCamera = new BasePELVILIAVector();
                }

                var camera = vm.TableMapWizardModel.SelectedCamera;
                // Exposure and fiducial recognition parameters are applied once before the loop.
                // When the tester does not implement IFiducialRecognitionApi, null is passed for
                // both fiducial arguments.
                tester.ApplyCameraParameters(camera, camera?.GetExposureParameters(),
                    (tester as IFiducialRecognitionApi)?.FiducialByteArray,
                    (tester as IFiducialRecognitionApi)?.GetFiducialRecognitionParameters());
                // countItem is the 1-based run number shown in the grid. It only advances together
                // with column.
                var countItem = 1;

                vmRun.StartRun();
                vmRun.XYTableMapResults.Columns = vm.TableMapWizardModel.TableSettings.Columns;
                vmRun.XYTableMapResults.Rows = vm.TableMapWizardModel.TableSettings.Rows;
                for (var row = 0; row < tableSettings.Rows; row++)
                {
                    vmRun.RunRowNr = row;
                    // column advances only when FindOffset returns true. A false result (out of
                    // focus or fiducial not found, with pausing enabled) measures the same cell
                    // again after the pause. A cell therefore repeats until it succeeds or an
                    // exception such as AbortedException leaves the loop.
                    for (var column = 0; column < tableSettings.Columns;)
                    {
                        vmRun.RunColumnNr = column;
                        if (await FindOffset(tester, positions[column, row], vm, vmRun, owner).ConfigureAwait(false))
                        {
                            vmRun.CurrentCounter++;
                            // UpdateOrAdd has already stored this cell's newest offset inside
                            // FindOffset, so the grid row is built from the current measurement.
                            FillGridItemSource(vm, vmRun, column, row, countItem);
                            column++;
                            countItem++;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
                return false;
            }
            finally
            {
                vm.TableMapRunOrVerifyBusy = false;
                vmRun.EndRun();
            }

            return true;
        }

        /// <summary>
        /// Re-measures the one cell selected in the grid, at the tester's current raw position
        /// rather than at an interpolated grid point. RunColumnNr/RunRowNr are set to the selected
        /// cell so that FindOffset and UpdateOrAdd target it. The previous counters and MachineBusy
        /// are restored in finally. The method returns without action when an argument, the tester
        /// or the token is missing.
        /// </summary>
        public async Task AsyncUpdateSelectedPosition(Window owner, ViewModelTableMapWizard vm, ViewModelTableMapRun vmRun)
        {
            if (owner == null || vm == null || vmRun == null) return;

            var tester = vm.TableMapWizardModel?.Tester;
            if (tester == null) return;

            if (vm.GetCancelationToken() is CancellationToken ct)
            {
                await Task.Run(async () =>
                {
                    tester.MachineBusy = true;
                    try
                    {
                        // A failed offset read leaves a zero camera offset, the same fallback the
                        // full run uses.
                        var vector = tester.GetSensorSpecificOffsetFromToolToCamera(tester.CurrentStagePosition);
                        vmRun.OffSetCamera = new BasePELVILIAVector
                        {
                            x = vector.x,
                            y = vector.y,
                            z = vector.z
                        };
                    }
                    catch (Exception)
                    {
                        vmRun.OffSetCamera = new BasePELVILIAVector();
                    }

                    tester.ApplyCameraParameters(vm.TableMapWizardModel.SelectedCamera, vm.TableMapWizardModel.SelectedCamera?.GetExposureParameters(),
                        (tester as IFiducialRecognitionApi)?.FiducialByteArray,
                        (tester as IFiducialRecognitionApi)?.GetFiducialRecognitionParameters());

                    // Saved so that a running or paused grid pass keeps its position after this
                    // single re-measurement.
                    var curRunColNr = vmRun.RunColumnNr;
                    var curRunRowNr = vmRun.RunRowNr;

                    try
                    {
                        vmRun.RunColumnNr = vmRun.TableMapSetupRunModelGridSelectedItem.ColumnNumber;
                        vmRun.RunRowNr = vmRun.TableMapSetupRunModelGridSelectedItem.RowNumber;
                        // The bool result is ignored here, so the grid row is refreshed even when
                        // the measurement asked for a pause.
                        await FindOffset(tester, tester.GetPositionRaw(false, true), vm, vmRun, owner).ConfigureAwait(false);
                    }
                    finally
                    {
                        vmRun.RunColumnNr = curRunColNr;
                        vmRun.RunRowNr = curRunRowNr;
                        tester.MachineBusy = false;
                    }
                    // The selected cell already exists in the grid, so FillGridItemSource updates
                    // that row in place and keeps its RunNumber.
                    FillGridItemSource(vm, vmRun, vmRun.TableMapSetupRunModelGridSelectedItem.ColumnNumber, vmRun.TableMapSetupRunModelGridSelectedItem.RowNumber, vmRun.TableMapSetupRunModelGridSelectedItem.RunNumber);
                }, ct).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sets the tester flag first and then sends the matching motion command. The extended
        /// command also carries the current stage position for multi-map testers.
        /// </summary>
        public void EnableXYTableMap(bool enable, ITester tester)
        {
            tester.EnableXYTableMap = enable;
            if (tester.UseMultipleXYTableMapValues)
            {
                tester.SendCommandMotionEnableXYTableMapEx(enable, tester.CurrentStagePosition);
            }
            else
            {
                tester.SendCommandMotionEnableXYTableMap(enable);
            }
        }

        /// <summary>
        /// Saves the run's offsets plus a CSV copy, and returns silently when owner, tester, path
        /// or run view model is missing. With multiple maps, results are kept in a dictionary keyed
        /// by stage position. If the user picks an existing file and confirms twice, that file is
        /// loaded and only the current stage position's entry is replaced. Otherwise a fresh
        /// dictionary and a new timestamped name are used. Without multiple maps, a new timestamped
        /// XML file is always written.
        /// </summary>
        public void WriteMapFile(Window owner, ITester tester, string pelviliaTableMapsPath, ViewModelTableMapWizard vm, ViewModelTableMapRun vmRun)
        {
            if (owner == null) return;
            if (tester == null) return;
            if (String.IsNullOrEmpty(pelviliaTableMapsPath)) return;
            if (vmRun == null) return;

            var now = DateTime.Now;
            var createNewFile = true;

            SerializableDictionary<StagePosition, XYTableMapValues> xyTableMapWithStagePositionEntries = null;

            var fileName = String.Empty;
            // Combining with an empty part returns the directory path unchanged. File.Exists
            // returns false for a directory, so in that case the else branch below supplies the
            // dialog's defaults.
            var fullFileName = Path.Combine(pelviliaTableMapsPath, "");

            if (tester.UseMultipleXYTableMapValues)
            {
                string fileDir;
                string initialFileName;

                if (File.Exists(fullFileName) && Path.GetExtension(fullFileName) == Resources.MultipleXYTableMapValuesFileExtension)
                {
                    fileDir = Path.GetDirectoryName(fullFileName);
                    initialFileName = Path.GetFileName(fullFileName);
                }
                else
                {
                    fileDir = pelviliaTableMapsPath;
                    initialFileName = "";
                }

                // Verification runs are never offered an existing file, so they always end in a
                // new file.
                if (!vmRun.VerificationRun)
                {
                    var message = string.Format("Update / append to an existing file? Press NO to create a new file.\n");
                    message += "\nNote: \nThe file is only used for recording.\n\nTo store this data in the machine, 'import' the file into the configuration.";
                    // Yes is the default answer. Answering No, cancelling the file dialog, or a
                    // dialog error that is only reported all leave createNewFile true.
                    if (Utils.MessageBoxImpl.MessageBoxShow(owner, message, MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            var dlg = new OpenFileDialog
                            {
                                Filter = "file with XY table map data (*" + Resources.MultipleXYTableMapValuesFileExtension + ")|*" + Resources.MultipleXYTableMapValuesFileExtension,
                                FilterIndex = 1,
                                InitialDirectory = fileDir,
                                FileName = initialFileName, // set initial file name
                                Title = "Select file to store the mapping"
                            };

                            if (dlg.ShowDialog() is true)
                            {
                                createNewFile = false;
                                fullFileName = dlg.FileName;
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    }
                }

                // Updating an existing file needs four things: a file was picked, it still exists,
                // it has the multi-map extension, and the user confirms a second time. If any one
                // fails, a new file is created.
                if (!createNewFile && File.Exists(fullFileName) && Path.GetExtension(fullFileName) == Resources.MultipleXYTableMapValuesFileExtension && Utils.MessageBoxImpl.MessageBoxShow(owner, String.Format("Update the this file {0} ? Press NO to create a new file", Path.GetFileName(fullFileName)), MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    createNewFile = false;

                    xyTableMapWithStagePositionEntries = XYTableMapWithStagePositionEntriesHelper.FromFile(fullFileName);
                    fileName = Path.GetFileName(fullFileName);
                }
                else
                {
                    createNewFile = true;
                }

                if (createNewFile)
                {
                    // The name is a V (verification) or R (recording) prefix, fixed letters, the
                    // serial number (the text "null" when missing) and a timestamp, for example
                    // R_T_P_xyTableMap_<serial>_<timestamp> plus the multi-map extension.
                    fileName = $"{(vmRun.VerificationRun ? "V" : "R")}_{"T"}_{"P"}_xyTableMap_{tester.SerialNumber ?? "null"}_{ Utils.FormatDateTimeForFileName(now) }{Resources.MultipleXYTableMapValuesFileExtension}";
                    fullFileName = Path.Combine(pelviliaTableMapsPath, fileName);

                    xyTableMapWithStagePositionEntries = new SerializableDictionary<StagePosition, XYTableMapValues>();
                }

                if (xyTableMapWithStagePositionEntries != null)
                {
                    // Assigning by key replaces any earlier map for the same stage position
                    // instead of adding a second one.
                    xyTableMapWithStagePositionEntries[tester.CurrentStagePosition] = vmRun.XYTableMapResults;
                    // Only at RmuCamera is the user asked whether to copy the map to
                    // RmuToolCamera. That step runs before the write, so an exception thrown there
                    // means the file is not written.
                    if (tester.CurrentStagePosition == StagePosition.RmuCamera)
                    {
                        OptionToDuplicateMruCameraMappingToTool(ref xyTableMapWithStagePositionEntries);
                    }
                    XYTableMapWithStagePositionEntriesHelper.WriteXMLFile(fullFileName, xyTableMapWithStagePositionEntries);
                }
            }
            else
            {
                fileName = $"{(vmRun.VerificationRun ? "V" : "R")}_{"T"}_{"P"}_xyTableMap_{tester.SerialNumber ?? "null"}_{ Utils.FormatDateTimeForFileName(now) }.xml";
                fullFileName = Path.Combine(pelviliaTableMapsPath, fileName);

                vmRun.XYTableMapResults.WriteFile(fullFileName);
            }

            // The CSV shares the map file's base name. When an existing multi-map file is updated,
            // the CSV holds only this run's results while the map file holds every stage position.
            var fullFileNameCsv = Path.ChangeExtension(fullFileName, ".csv");

            vmRun.XYTableMapResults.WriteFileAsCsv(fullFileNameCsv);

            // Verification runs leave the wizard's current map file name unchanged.
            if (!vmRun.VerificationRun)
            {
                vm.TableMapFileName = fileName;
            }
        }

        /// <summary>
        /// Writes the whole wizard model through the helper's JSON writer to a new timestamped
        /// settings file in the directory. Nothing is written when the directory is empty or the
        /// model is null.
        /// </summary>
        public void WriteSettingsToFile(string pelviliaTableMapsDir, TableMapModel tableMapWizardModel)
        {
            if (String.IsNullOrEmpty(pelviliaTableMapsDir)) return;
            if (tableMapWizardModel == null) return;

            var now = DateTime.Now;

            var fileName = $"xyTableMapSettings_{ Utils.FormatDateTimeForFileName(now) }{Resources.TableMapSettingsFileExtension}";
            var fullFileName = Path.Combine(pelviliaTableMapsDir, fileName);

            XYTableMapWithStagePositionEntriesHelper.WriteSettingsToJsonFile(fullFileName, tableMapWizardModel);
        }

        /// <summary>
        /// Lets the user pick a settings file and copies into the model only the sections that are
        /// non-null in that file. A file that lacks a section leaves the model's current value for
        /// that section. A file with any other extension, which the "All files" filter allows, is
        /// ignored without a message.
        /// </summary>
        public void LoadSettingsFromFile(string pelviliaTableMapsPath, TableMapModel tableMapWizardModel)
        {
            if (String.IsNullOrEmpty(pelviliaTableMapsPath)) return;

            var filter = "file with XY table map settings data (*" + Resources.TableMapSettingsFileExtension + ")|*" + Resources.TableMapSettingsFileExtension;
            filter += "|All files (*.*)|*.*";
            var dlg = new OpenFileDialog
            {
                Filter = filter,
                FilterIndex = 1,
                InitialDirectory = pelviliaTableMapsPath,
                FileName = Path.Combine(pelviliaTableMapsPath) //set initial file name
                                            
            };

            if (dlg.ShowDialog() is true)
            {
                // OpenFileDialog.FileName is a full path, and Path.Combine returns its second
                // argument when that argument is rooted, so this is the selected file.
                var filename = Path.Combine(pelviliaTableMapsPath, dlg.FileName);

                if (Path.GetExtension(filename) == Resources.TableMapSettingsFileExtension)
                {
                    var settings = XYTableMapWithStagePositionEntriesHelper.ReadSettingsFromJsonFile(filename);
                    if (settings != null)
                    {
                        if (settings.CornerPositions != null)
                        {
                            tableMapWizardModel.CornerPositions = settings.CornerPositions;
                        }
                        if (settings.TableSettings != null)
                        {
                            tableMapWizardModel.TableSettings = settings.TableSettings;
                        }
                        if (settings.RecordSettings != null)
                        {
                            tableMapWizardModel.RecordSettings = settings.RecordSettings;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds or updates the display row for one cell from its stored PositionOffset. Offsets
        /// are converted from meters to micrometers, for example 0.0000025 m becomes 2.5. The found
        /// position is the expected XY plus the offset. Nothing changes when there is no offset or
        /// the tester lacks an X, Y or Z axis. Afterwards the edited or added row is selected and
        /// the zero and delta values are recomputed.
        /// </summary>
        private void FillGridItemSource(ViewModelTableMapWizard vm, ViewModelTableMapRun vmRun, int columnNumber, int rowNumber, int runNumber)
        {
            var tester = vm.TableMapWizardModel.Tester;
            var positionOffset = new PositionOffset();
            // containItem decides between updating an existing row and adding a new one.
            var containItem = vmRun.TableMapSetupRunModelGridItemSource.Count > 0 && vmRun.TableMapSetupRunModelGridItemSource.Any(c => c.ColumnNumber == columnNumber && c.RowNumber == rowNumber);
            if (!containItem)
            {
                // For a new cell the last stored offset is used, which is the one UpdateOrAdd has
                // just appended.
                positionOffset = vmRun.XYTableMapResults.PositionOffsets.LastOrDefault();
            }
            else
            {
                positionOffset = vmRun.XYTableMapResults.PositionOffsets.Where(c => c.Column == columnNumber && c.Row == rowNumber).LastOrDefault();
            }
            // Axes are matched by exact name, and their humidity and temperature readings are
            // copied into the row.
            var axisX = tester.AxesLinear.Where(c => c.AxisName == "X").FirstOrDefault();
            var axisY = tester.AxesLinear.Where(c => c.AxisName == "Y").FirstOrDefault();
            var axisZ = tester.AxesLinear.Where(c => c.AxisName == "Z").FirstOrDefault();
            var sourceItems = vmRun.TableMapSetupRunModelGridItemSource;
            if (positionOffset != null && axisX != null && axisY != null && axisZ != null)
            {
                if (containItem)
                {
                    var gridItem = vmRun.TableMapSetupRunModelGridItemSource.Where(c => c.ColumnNumber == columnNumber && c.RowNumber == rowNumber).FirstOrDefault();

                    gridItem.CameraSerialNumber = vm.TableMapWizardModel.SelectedCamera.GetSerialNumber();
                    // The offset is in meters, so multiplying by 1e6 gives micrometers, for
                    // example 0.000003 becomes 3.
                    gridItem.DeltaX = positionOffset.Offset.X * 1e6;
                    gridItem.DeltaY = positionOffset.Offset.Y * 1e6;
                    gridItem.ExpectedPosition = new Position
                    {
                        x = positionOffset.Position.x,
                        y = positionOffset.Position.y,
                        z = positionOffset.Position.z,
                        p = positionOffset.Position.p
                    };
                    gridItem.Disabled = positionOffset.Disabled;
                    gridItem.ExpectedPositionX = gridItem.ExpectedPosition.x;
                    gridItem.ExpectedPositionY = gridItem.ExpectedPosition.y;
                    gridItem.ExpectedPositionZ = gridItem.ExpectedPosition.z;
                    // Only XY are corrected; Z and p are taken from the expected position.
                    gridItem.FoundPosition = new Position
                    {
                        x = positionOffset.Position.x + positionOffset.Offset.X,
                        y = positionOffset.Position.y + positionOffset.Offset.Y,
                        z = positionOffset.Position.z,
                        p = positionOffset.Position.p
                    };
                    gridItem.FoundPositionX = gridItem.FoundPosition.x;
                    gridItem.FoundPositionY = gridItem.FoundPosition.y;
                    gridItem.FoundPositionZ = gridItem.FoundPosition.z;
                    gridItem.HumidityX = axisX != null ? axisX.Humidity : 0;
                    gridItem.HumidityY = axisY != null ? axisY.Humidity : 0;
                    gridItem.HumidityZ = axisZ != null ? axisZ.Humidity : 0;
                    gridItem.TemperatureX = axisX != null ? axisX.Temperature : 0;
                    gridItem.TemperatureY = axisY != null ? axisY.Temperature : 0;
                    gridItem.TemperatureZ = axisZ != null ? axisZ.Temperature : 0;


                    // The updated row becomes the selection, which AsyncUpdateSelectedPosition
                    // reads for the next re-measurement.
                    vmRun.TableMapSetupRunModelGridSelectedItem = vmRun.TableMapSetupRunModelGridItemSource.Where(c => c.ColumnNumber == columnNumber && c.RowNumber == rowNumber).FirstOrDefault();
                }
                else
                {
                    // A new row takes its expected and found Z from the lower-left corner's
                    // absolute Z, with DeltaZ 0, whereas an updated row takes Z from the stored
                    // position.
                    var sourceItem = new TableMapSetupRunModel
                    {
                        CameraSerialNumber = vm.TableMapWizardModel.SelectedCamera.GetSerialNumber(),
                        ColumnNumber = columnNumber,
                        DeltaX = positionOffset.Offset.X * 1e6,
                        DeltaY = positionOffset.Offset.Y * 1e6,
                        DeltaZ = 0.0,
                        Disabled = positionOffset.Disabled,
                        ExpectedPosition = new Position
                        {
                            x = positionOffset.Position.x,
                            y = positionOffset.Position.y,
                            z = positionOffset.Position.z,
                            p = positionOffset.Position.p
                        },
                        ExpectedPositionX = positionOffset.Position.x,
                        ExpectedPositionY = positionOffset.Position.y,
                        ExpectedPositionZ = vm.TableMapWizardModel.CornerPositions.LowerLeftPositionAbsolute.z,
                        FoundPosition = new Position
                        {
                            x = positionOffset.Position.x + positionOffset.Offset.X,
                            y = positionOffset.Position.y + positionOffset.Offset.Y,
                            z = positionOffset.Position.z,
                            p = positionOffset.Position.p
                        },
                        FoundPositionX = positionOffset.Position.x + positionOffset.Offset.X,
                        FoundPositionY = positionOffset.Position.y + positionOffset.Offset.Y,
                        FoundPositionZ = vm.TableMapWizardModel.CornerPositions.LowerLeftPositionAbsolute.z,
                        HumidityX = axisX?.Humidity ?? 0,
                        HumidityY = axisY?.Humidity ?? 0,
                        HumidityZ = axisZ?.Humidity ?? 0,
                        RowNumber = rowNumber,
                        RunNumber = runNumber,
                        StagePosition = vm.TableMapWizardModel.SelectedStagePosition.StagePosition.ToString(),
                        TemperatureX = axisX?.Temperature ?? 0,
                        TemperatureY = axisY?.Temperature ?? 0,
                        TemperatureZ = axisZ?.Temperature ?? 0
                    };
                    sourceItems.Add(sourceItem);

                    // The row just added is at the end of the collection, so it becomes the
                    // selection.
                    vmRun.TableMapSetupRunModelGridSelectedItem = vmRun.TableMapSetupRunModelGridItemSource.LastOrDefault();
                }

                vmRun.UpdateZeroAndDeltaValues();
            }
        }

        /// <summary>
        /// Measures the fiducial offset for the cell in RunColumnNr/RunRowNr at the given position.
        /// Returns true when the cell is finished: measured, failed with no pause setting, reused
        /// from an earlier result, or skipped in verification. Returns false after pausing when the
        /// cell was out of focus or the fiducial was not found and ShouldPauseWhenOutOfFocus is
        /// set. Pressing Cancel in that prompt throws AbortedException. The finally block stores
        /// whatever result the try produced.
        /// </summary>
        private async Task<bool> FindOffset(ITester tester, Position position, ViewModelTableMapWizard vm, ViewModelTableMapRun vmRun, Window owner)
        {
            PositionOffset positionOffsetResult = null;
            var columnNumber = vmRun.RunColumnNr;
            var rowNumber = vmRun.RunRowNr;
            Trace.WriteLine($"Find offset for column number {columnNumber} and row number {rowNumber}");

            var skippedPositions = vmRun.GetSkippedPositions();
            // The skipped entry is matched by exact equality of its X and Y with the target, so
            // the grid must be generated identically in both runs.
            var skipEntry = skippedPositions.Find(s => s != null && s.Position.x == position.x && s.Position.y == position.y);
            // In verification a skipped cell is stored with zero offset, without moving or
            // measuring.
            if (vmRun.VerificationRun && skipEntry != null)
            {
                var skipEntryClone = new PositionOffset(skipEntry)
                {
                    Offset = new Point(0, 0),
                };
                UpdateOrAdd(vmRun, skipEntryClone);
                return true;
            }

            var cameraPosition = position;

            Utils.ReportProgress("== Find offsets - " + String.Format(CultureInfo.InvariantCulture, "Moving to next position (x = {0}, y = {1})", columnNumber, rowNumber));
            Utils.ReportProgress("== Find offsets - " + String.Format(CultureInfo.InvariantCulture, "Moving to next position (x = {0} µm, y = {1} µm)", cameraPosition.x * 1e6, cameraPosition.y * 1e6));

            var focusZHeight = 0.0;
            var preEstimatedOffset = new Point();
            if (!vmRun.VerificationRun)
            {
                // Recording runs start from a neighbour's offset, while verification runs start
                // from zero.
                preEstimatedOffset = GetPreEstimatedOffset(columnNumber, rowNumber, vm, vmRun);
            }
            if (vm.TableMapWizardModel.RecordSettings.IsAutofocusSelected)
            {
                focusZHeight = GetPreEstimatedZHeight(columnNumber, rowNumber, vm, vmRun);
            }

            // A zero height (autofocus off, or no neighbour result) falls back to the grid point's
            // interpolated Z.
            focusZHeight = focusZHeight == 0.0 ? cameraPosition.z : focusZHeight;

            // The stage goes to the target minus the estimate, so the offset measured there is
            // relative to this shifted spot. The estimate is added back after the measurement. For
            // example, x = 0.010 m with an estimate of 0.000004 m moves to 0.009996 m.
            var cameraMinusMeasuredOffset = new Position
            {
                x = cameraPosition.x - preEstimatedOffset.X,
                y = cameraPosition.y - preEstimatedOffset.Y,
                z = focusZHeight, // Make sure that the lens is not stuck in the previous height!
                p = cameraPosition.p
            };

            vm.PauseIfRequested();
            Utils.ReportProgress("== Find offsets - " + String.Format(CultureInfo.InvariantCulture, "Moving to next position-with-offset (x = {0} µm, y = {1} µm, z = {2} µm)", cameraMinusMeasuredOffset.x * 1e6, cameraMinusMeasuredOffset.y * 1e6, cameraMinusMeasuredOffset.z * 1e6));
            tester.GotoPositionWithFlyHeight(cameraMinusMeasuredOffset, vm.TableMapWizardModel.RecordSettings.FlyHeight, null);
            vm.PauseIfRequested();

            // Relative positions are reset only at the first cell (0,0), after arriving there.
            if (columnNumber == 0 && rowNumber == 0)
            {
                vm.PauseIfRequested();
                tester.ResetRelativePositions();
                vm.PauseIfRequested();
                // Reset relativeposition only at origin, so let the jiggle the scale to start at undistoredted values.
            }

            try
            {
                if (vm.GetCancelationToken() is CancellationToken ct)
                {
                    // An earlier result for this cell is reused unless it was flagged out of focus
                    // or fiducial not found, in which case the cell is measured again.
                    positionOffsetResult = skippedPositions.Find(s => s != null && s.Column == columnNumber && s.Row == rowNumber);
                    if (positionOffsetResult == null || positionOffsetResult.OutOfFocus || positionOffsetResult.FiducialNotFound)
                    {
                        vm.PauseIfRequested();
                        var useAutoFocus = vm.TableMapWizardModel.RecordSettings.IsAutofocusSelected;

                        if (vm.TableMapWizardModel.RecordSettings.WaitTime > 0)
                        {
                            // Thread.Sleep blocks the current thread for WaitTime milliseconds
                            // before measuring, and is skipped when WaitTime is 0 or less.
                            Thread.Sleep(vm.TableMapWizardModel.RecordSettings.WaitTime);
                        }

                        double offsetX, offsetY;
                        if (useAutoFocus)
                        {
                            // With autofocus, Z is moved until the fiducial is found and the
                            // offsets come back through out parameters. Otherwise one picture is
                            // taken at the current height.
                            tester.MoveZStageUntilFiducialFound(ct, tester.FiducialRecognitionApis.FirstOrDefault(), vm.TableMapWizardModel.SelectedCamera, out offsetX, out offsetY);
                        }
                        else
                        {
                            var foundOffset = await tester.TakePictureGetOffsetOfFiducialInInMetersAsync(ct, vm.TableMapWizardModel.SelectedCamera, null, vm.TableMapWizardModel.RecordSettings.IsAutofocusSelected).ConfigureAwait(false);
                            (offsetX, offsetY) = (foundOffset.Item1, foundOffset.Item2);
                        }

                        vm.PauseIfRequested();
                        // The Z after measuring becomes this cell's ZHeight, which
                        // GetPreEstimatedZHeight hands to the next cell.
                        focusZHeight = tester.GetZPosition();
                        Utils.ReportProgress("== Find offsets - " + String.Format(CultureInfo.InvariantCulture, $"focussed Z-Height = {focusZHeight * 1e6} µm"));
                        Utils.ReportProgress("== Find offsets - " + String.Format(CultureInfo.InvariantCulture, $"Preestimate-offset x = {preEstimatedOffset.X * 1e6} µm, y = {preEstimatedOffset.Y * 1e6} µm)"));
                        Utils.ReportProgress("== Find offsets - " + String.Format(CultureInfo.InvariantCulture, $"Measured offset (x = {offsetX * 1e6} µm, y = {offsetY * 1e6} µm)"));

                        // The stored total is the measured offset plus the estimate. For example,
                        // an estimate of 4 µm and a measurement of -1 µm store 3 µm.
                        offsetX += preEstimatedOffset.X;
                        offsetY += preEstimatedOffset.Y;

                        Utils.ReportProgress("== Find offsets - " + String.Format(CultureInfo.InvariantCulture, $"Stored total offset (x = {offsetX * 1e6} µm, y = {offsetY * 1e6} µm)"));

                        positionOffsetResult = new PositionOffset
                        {
                            Column = columnNumber,
                            Row = rowNumber,
                            Position = cameraPosition,
                            Offset = new Point
                            {
                                X = offsetX,
                                Y = offsetY,
                            },
                            ZHeight = focusZHeight
                        };
                    }
                }
            }
            catch (FindFiducialFocusException)
            {
                // A focus failure stores the cell as disabled and out of focus with no offset.
                // This can trigger the pause prompt below, after which the cell is measured again.
                positionOffsetResult = new PositionOffset
                {
                    Column = columnNumber,
                    Row = rowNumber,
                    Position = cameraPosition,
                    Disabled = true,
                    OutOfFocus = true,
                    ZHeight = focusZHeight
                };
            }
            catch (FindFiducialException)
            {
                // A missing fiducial stores the cell as disabled and flagged, which can trigger
                // the second pause prompt.
                positionOffsetResult = new PositionOffset
                {
                    Column = columnNumber,
                    Row = rowNumber,
                    Position = cameraPosition,
                    Disabled = true,
                    FiducialNotFound = true,
                    ZHeight = focusZHeight
                };
            }
            catch (Exception)
            {
                // Any other failure disables the cell without a pause flag, so the run moves on. Z
                // is read again here, while the two specific failures keep the earlier height.
                focusZHeight = tester.GetZPosition();
                positionOffsetResult = new PositionOffset
                {
                    Column = columnNumber,
                    Row = rowNumber,
                    Position = cameraPosition,
                    Disabled = true,
                    ZHeight = focusZHeight
                };
            }
            finally
            {
                UpdateOrAdd(vmRun, positionOffsetResult);
            }

            // Both prompts depend on ShouldPauseWhenOutOfFocus. The message box is answered before
            // the pause starts. After OK, the method returns false once the pause ends, so the
            // caller retries the cell.
            if (positionOffsetResult != null && positionOffsetResult.OutOfFocus && vm.TableMapWizardModel.RecordSettings.ShouldPauseWhenOutOfFocus)
            {
                var res = Utils.MessageBoxImpl.MessageBoxShow(owner, $"Camera out of focus at x = {columnNumber}, y = {rowNumber}. Press OK to continue. Tablemapping will be paused, first increase the autofocus travel-distance, then continue the tablemapping.", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.Yes);

                await vm.AsyncPause();

                if (res == MessageBoxResult.Cancel)
                {
                    throw new AbortedException("Manually aborted", SharedClassesApplicationErrors.AbortedException);
                }

                return false;
            }

            // Same flow as above, for a fiducial that could not be found.
            if (positionOffsetResult != null && positionOffsetResult.FiducialNotFound && vm.TableMapWizardModel.RecordSettings.ShouldPauseWhenOutOfFocus)
            {
                var res = Utils.MessageBoxImpl.MessageBoxShow(owner, $"Fiducial not found at x = {columnNumber}, y = {rowNumber}. Press OK to continue. Tablemapping will be paused, first set the fiducial and the score correctly.", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.Yes);

                await vm.AsyncPause();

                if (res == MessageBoxResult.Cancel)
                {
                    throw new AbortedException("Manually aborted", SharedClassesApplicationErrors.AbortedException);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the lower-left absolute Z at (0,0). In column 0 it returns the previous row's
        /// height; otherwise it returns the height of the cell to the left. It returns 0 when that
        /// neighbour has no result, which FindOffset reads as "use the grid point's Z". Unlike the
        /// offset estimate, a disabled neighbour's height is still used.
        /// </summary>
        private double GetPreEstimatedZHeight(int columnNumber, int rowNumber, ViewModelTableMapWizard vm, ViewModelTableMapRun vmRun)
        {
            if (columnNumber == 0 && rowNumber == 0)
            {
                return vm.TableMapWizardModel.CornerPositions.LowerLeftPositionAbsolute.z;
            }

            PositionOffset measurement = null;
            if (columnNumber == 0)
            {
                measurement = vmRun.XYTableMapResults.PositionOffsets.Where(c => c.Column == columnNumber && c.Row == rowNumber - 1).LastOrDefault();
            }
            else
            {
                measurement = vmRun.XYTableMapResults.PositionOffsets.Where(c => c.Column == columnNumber - 1 && c.Row == rowNumber).LastOrDefault();
            }
            if (measurement != null)
            {
                return measurement.ZHeight;
            }
            return 0.0;
        }

        /// <summary>
        /// Replaces the first entry for the current RunColumnNr/RunRowNr at the same index, so list
        /// order is kept, or appends when the cell has no entry yet. Both changes are made under
        /// the results' syncObject lock.
        /// </summary>
        private void UpdateOrAdd(ViewModelTableMapRun vmRun, PositionOffset positionOffsetResult)
        {
            var positionOffset = vmRun.XYTableMapResults.PositionOffsets.Where(c => c != null && c.Column == vmRun.RunColumnNr && c.Row == vmRun.RunRowNr).FirstOrDefault();
            if (positionOffset != null)
            {
                lock (vmRun.XYTableMapResults.syncObject)
                {
                    var index = vmRun.XYTableMapResults.PositionOffsets.IndexOf(positionOffset);
                    vmRun.XYTableMapResults.PositionOffsets.RemoveAt(index);
                    vmRun.XYTableMapResults.PositionOffsets.Insert(index, positionOffsetResult); // Brute force
                }
            }
            else
            {
                lock (vmRun.XYTableMapResults.syncObject)
                {
                    vmRun.XYTableMapResults.PositionOffsets.Add(positionOffsetResult);
                }
            }
        }

        /// <summary>
        /// Picks a starting offset for a cell. At (0,0) it returns the lower-left corner offset
        /// negated. In column 0 it uses the previous row's offset, and otherwise the offset of the
        /// cell to the left. A missing or disabled neighbour gives (0,0). For example, cell (2,1)
        /// uses the offset of (1,1).
        /// </summary>
        private Point GetPreEstimatedOffset(int columnNumber, int rowNumber, ViewModelTableMapWizard vm, ViewModelTableMapRun vmRun)
        {
            PositionOffset measurement = null;
            if (columnNumber == 0 && rowNumber == 0) //Recording on boarder point
            {
                var lowerLeftOffset = vm.TableMapWizardModel.CornerPositions.LowerLeftPositionOffset;
                return new Point(-lowerLeftOffset.x, -lowerLeftOffset.y);
            }
            else if (columnNumber == 0)
            {
                measurement = vmRun.XYTableMapResults.PositionOffsets.Where(c => c.Column == columnNumber && c.Row == rowNumber - 1).LastOrDefault();
            }
            else
            {
                measurement = vmRun.XYTableMapResults.PositionOffsets.Where(c => c.Column == columnNumber - 1 && c.Row == rowNumber).LastOrDefault();
            }
            if (measurement != null && measurement.Disabled == false)
            {
                return measurement.Offset;
            }

            return new Point();
        }

        /// <summary>
        /// Helper method to support old behaviour.
        /// </summary>
        private static void SendMultipleXYTableMapValues(ITester tester, IDictionary<StagePosition, XYTableMapValues> xyTableMapWithStagePositionEntries)
        {
            // A null dictionary sends nothing. Otherwise every entry is sent in enumeration order.
            if (xyTableMapWithStagePositionEntries != null)
            {
                foreach (var positionMap in xyTableMapWithStagePositionEntries)
                {
                    SendXYTableMapValues(tester, positionMap.Value, positionMap.Key);
                    // Each map transmission is followed by a 200 ms pause before the next one.
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// Sends one map as a start command with its dimensions (plus the stage position in
        /// multi-map mode), one set command per stored offset carrying grid indices, nominal XY and
        /// offset XY, and then a stop command. An Unset stage position is only traced; the map is
        /// still sent.
        /// </summary>
        private static void SendXYTableMapValues(ITester tester, XYTableMapValues xyTableMapValues, StagePosition stagePositionTo)
        {
            if (tester.UseMultipleXYTableMapValues)
            {
                if (stagePositionTo== StagePosition.Unset)
                {
                    Trace.WriteLine($"SendXYTableMapValues was called for UseMultipleXYTableMapValues, without a valid stagePositionTo");
                }
                tester.SendCommandMotionStartTransmissionOfXYTableMapValuesEx(xyTableMapValues.Columns, xyTableMapValues.Rows, stagePositionTo);
            }
            else
            {
                tester.SendCommandMotionStartTransmissionOfXYTableMapValues(xyTableMapValues.Columns, xyTableMapValues.Rows);
            }

            // With a null offset list, only the start and stop commands are sent.
            if (xyTableMapValues.PositionOffsets != null)
            {
                foreach (var pos in xyTableMapValues.PositionOffsets)
                {
                    tester.SendCommandMotionSetXYTableMapValue(pos.Column, pos.Row, pos.Position.x, pos.Position.y, pos.Offset.X, pos.Offset.Y);
                }
            }

            tester.SendCommandMotionStopTransmissionOfXYTableMapValues();
        }

        /// <summary>
        /// Asks whether to reuse the RmuCamera map for RmuToolCamera. On Yes, the tool entry is set
        /// to the same map object and true is returned. On No, the dictionary is unchanged and
        /// false is returned. A null RmuCamera map throws.
        /// </summary>
        static bool OptionToDuplicateMruCameraMappingToTool(ref SerializableDictionary<StagePosition, XYTableMapValues> xyTableMapWithStagePositionEntries)
        {
            if (Utils.MessageBoxImpl.MessageBoxShow("Use the RMU-camera mapping also for the tool-position?", 
                        MessageBoxButton.YesNo, MessageBoxImage.Asterisk, 
                        MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                if (xyTableMapWithStagePositionEntries[StagePosition.RmuCamera] != null)
                {
                    xyTableMapWithStagePositionEntries[StagePosition.RmuToolCamera] = xyTableMapWithStagePositionEntries[StagePosition.RmuCamera];
                }
                else
                {
                    throw new Exception("Tried to copy an empty RMU camera mapping");
                }
                return true;
            }

            return false;
        }
    }
}
