/*
 * Turns SPC measurements into camera positions and picture file names, then drives the tester and
 * its camera to take those pictures. File names are built from a settings object read once when
 * the type loads, the application picture directory and machine parameters that add extra text to
 * each name. TakePictureAsync hands a list of positions and names to the tester, which does the
 * moving and shooting itself. TakeAutogradingPictureAsync instead moves the stage itself, focuses,
 * steps Z and saves pictures one by one, then puts the stage back where it was.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SM = WELRORA.MoveApi;
using SS = WELRORA.SigmaInterfaces;
using static WELRORA.SPCModel.SPCModel;
using WELRORA.AutoFocus.Models;
using WELRORA.CondorSigma;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.CameraService.BackwardsCompatibility;

namespace WELRORA.SPCModel.Services
{
    /// <summary>
    ///  For talking with Camera and Tester
    /// </summary>
    public static class PictureService
    {
        /// <summary>
        ///  All static data is readonly after initialization
        /// </summary>
        private static readonly ISPCDataProviderSettings _spcdataprovidersettings = GetSPCDataProviderSettings();

        /// <summary>
        /// Builds the position and file name pairs the tester needs. It returns null when there are
        /// no measurements or no picture directory. Otherwise it returns a list that leaves out any
        /// measurement for which the method gives no picture position or no file name can be made,
        /// so the list can be shorter than the dictionary, or empty.
        /// </summary>
        private static List<PositionAndFilename> Measurements2PositionsAndFileNames(
                string pictureDir,
                IDictionary<ISPCMeasurement, IMeasurement> measurements,
                IMethod currentMethod,
                bool headMovesWithXAxis)
        {
            if (measurements == null || String.IsNullOrEmpty(pictureDir))
            {
                return null;
            }

            var list = new List<PositionAndFilename>();

            foreach (var tuple in measurements)
            {
                var spcmeasurement = tuple.Key;
                var measurement = tuple.Value;

                // The method decides where the picture is taken; the tester's head-moves-with-X
                // setting is passed through to that decision.
                SM.Position position = currentMethod.GetPositionForMakingPicture(measurement, headMovesWithXAxis);

                if (position != null)
                {
                    Trace.WriteLine(String.Format("Position for making picture           = ({0})", position));
                    string filename = GetMeasurementFileName(spcmeasurement, pictureDir);
                    if (!String.IsNullOrEmpty(filename))
                    {
                        list.Add(new PositionAndFilename { Position = position, Filename = filename });
                    }
                }
            }

            return list;
        }


        /// <summary>
        /// Path not containing sample number and application instance number.
        /// </summary>
        /// <returns></returns>
        public static string GetTemporaryMeasurementPictureFilePath()
        {
            string extension = _spcdataprovidersettings.GetPictureExtension();

            string picdir = GetApplicationDirectories()?.PictureDir;

            // With no application picture directory there is nowhere to put the file, so null is
            // returned.
            if (String.IsNullOrEmpty(picdir))
            {
                return null;
            }

            // Zero is passed for both numbers, so the name depends only on the directory and the
            // configured extension.
            return System.IO.Path.Combine(picdir, BaseMeasurement.SuggestTemporaryMeasurementPictureFilename(0, 0, extension));
        }



        /// <summary>
        /// The filename that is used to save the last picture
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="pictureDir"></param>
        /// <returns></returns>
        public static string GetMeasurementFileName(ISPCMeasurement measurement, string pictureDir)
        {
            string extension = _spcdataprovidersettings.GetPictureExtension();

            // An empty pictureDir falls back to the application picture directory. If that is also
            // empty or unavailable, null is returned, and Measurements2PositionsAndFileNames then
            // skips the measurement.
            if (String.IsNullOrEmpty(pictureDir))
            {
                pictureDir = GetApplicationDirectories()?.PictureDir;
            }

            if (String.IsNullOrEmpty(pictureDir))
            {
                return null;
            }

            var mp = GetMachineParameters();
            // The extra text is evaluated for this measurement from the machine parameters'
            // evaluator and their additional-info setting. It is then handed to SuggestFileName as
            // the last part of the name, after the sample and measurement numbers.
            string afterwards = MeasurementPictureFileNameAdditionalInfo.Evaluate(mp.Evaluator, measurement, mp.AdditionalInfoForMeasurement);

            return BaseMeasurement.SuggestFileName(pictureDir, measurement.SampleNr, measurement.MeasurementNr, extension, afterwards);
        }

        /// <summary>
        /// Make a picture.
        /// </summary>
        /// <param name="measurements"></param>
        /// <param name="tester"></param>
        /// <param name="method"></param>
        /// <param name="stagePosition"></param>
        /// <param name="focusFindingModel"></param>
        /// <param name="safezheight">
        /// Height, in current tool shape, relative to machine frame. May be null.
        /// </param>
        public static Task TakePictureAsync(
            IDictionary<ISPCMeasurement, IMeasurement> measurements,
            ITester tester,
            IMethod method,
            SS.StagePosition stagePosition,
            FocusFindingModel focusFindingModel,
            double? safezheight = null
        )
        {
            // With nothing to photograph, a completed task is returned without touching the tester
            // or the method.
            if (measurements == null || measurements.Count == 0)
            {
                return Task.CompletedTask;
            }

            var list = Measurements2PositionsAndFileNames(
                    GetApplicationDirectories().PictureDir,
                    measurements,
                    method,
                    tester.HeadMovesWithXAxis);

            // The tester moves and takes pictures for the whole list; safezheight, possibly null,
            // is passed through unchanged.
            return tester.TakePictureAtToolPositionAsync(
                stagePosition,
                list,
                focusFindingModel,
                safezheight);
        }

        /// <summary>
        /// Take pictures necessary for autogradings (at both measurement points).
        /// Receives the pictures, so no need for the sample and measurement number.
        /// </summary>
        /// <param name="measurements"></param>
        /// <param name="tester"></param>
        /// <param name="stagePosition"></param>
        /// <param name="autofocus"></param>
        /// <param name="token"></param>
        public static async Task TakeAutogradingPictureAsync(
            IDictionary<ISPCMeasurement, IMeasurement> measurements,
            ITester tester,
            SS.StagePosition stagePosition,
            bool autofocus,
            List<double> relativeStartHeights,
            List<double> relativeEndHeights,
            CancellationToken token)
        {
            var appdirs = GetApplicationDirectories();
            var machineParameters = SPCModel.GetMachineParameters();
            string picdir = appdirs.PictureDir;

            // With no measurements or no tester the method returns before any movement, so the
            // finally block that restores the stage never runs.
            if (measurements == null || measurements.Count == 0 || tester == null)
            {
                return;
            }

            // The stage position at entry is remembered so the finally block can return to it
            // whether the loop finishes, is cancelled or throws.
            SS.StagePosition messpos = tester.CurrentStagePosition;

            try
            {
                tester.ToStagePosition(stagePosition);

                var first = measurements.FirstOrDefault();
                IMeasurement measurement = first.Value;    // just take the first
                string sensorSerialNumber = measurement.SensorAssembly?.GetSensorSerialNumber() ?? tester.CurrentlyActiveSensorAssembly?.GetSensorSerialNumber();

                // The camera belongs to the requested stage position and is used for every focus
                // and picture in the loop.
                ICameraServiceUi camera = tester.CameraFromStagePosition(stagePosition);

                foreach (var kv in measurements)
                {
                    measurement = kv.Value;

                    // The camera offset for the end point is computed here and used further down,
                    // but only if the measurement has an end point.
                    SM.BaseXYZPVector offsetEnd = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(sensorSerialNumber, stagePosition, measurement.EndPoint, true);

                    // Pull methods are photographed at their start point; other methods supply
                    // their own picture position.
                    SM.Position p = (measurement.Method is IMethodPull) ? measurement.StartPoint : measurement.Method.GetPositionForMakingPicture(measurement, tester.HeadMovesWithXAxis);
                    SM.BaseXYZPVector offsetStart = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(sensorSerialNumber, stagePosition, p, true);

                    // Adding the tool-to-camera offset puts the camera, not the tool, over the
                    // point.
                    SM.Position startUnderCamera = SM.Position.AddOffset(p, offsetStart);
                    tester.GotoPositionMaxSpeed(startUnderCamera);
                    if (autofocus)
                    {
                        await tester.FindFocusUnconditionallyAsync(camera, token).ConfigureAwait(false);
                        // After autofocus the actual position is read back, so the Z steps below
                        // start from the focused height rather than the commanded one.
                        startUnderCamera = (SM.Position)tester.GetPosition(false, true);
                    }

                    // Cancellation is checked before and after each move and picture. A break
                    // inside an inner loop only leaves that loop, and the check after it then
                    // leaves the outer loop, so no further moves happen once the token is set.
                    if (token.IsCancellationRequested) break;                   
                    double addedZHeight = 0;
                    // Heights add up. With relative start heights 0.1 and 0.2 and a start z of
                    // 5.0, the first picture is taken at z 4.9 and the second at z 4.7. Each entry
                    // gives one picture, and an empty list gives none here.
                    foreach (var item in relativeStartHeights)
                    {
                        if (token.IsCancellationRequested) break;
                        addedZHeight += item;
                        tester.MoveZ((startUnderCamera.z - addedZHeight));
                        if (token.IsCancellationRequested) break;

                        var additionalInfo = MeasurementPictureFileNameAdditionalInfo.Evaluate(machineParameters.Evaluator, kv.Key, machineParameters.AdditionalInfoForMeasurement);
                        // These pictures use ".png" as the extension rather than the configured
                        // picture extension. The name comes from the SPC measurement's sample and
                        // measurement numbers.
                        string file = BaseMeasurement.SuggestFileName(picdir, kv.Key.SampleNr, kv.Key.MeasurementNr, ".png", additionalInfo);

                        if (token.IsCancellationRequested) break;
                        await TakePictureAsync(camera, file).ConfigureAwait(false);
                        if (token.IsCancellationRequested) break;
                    }
                    if (token.IsCancellationRequested) break;

                    // End pictures are only taken for measurements that have an end point. The
                    // steps mirror the start point, using relativeEndHeights and a sum reset to
                    // zero.
                    if (measurement.EndPoint != null)
                    {
                        var endpointUnderCamera = SM.Position.AddOffset(measurement.EndPoint, offsetEnd);
                        tester.GotoPositionMaxSpeed(endpointUnderCamera);
                        if (token.IsCancellationRequested) break;
                        if (autofocus)
                        {
                            await tester.FindFocusUnconditionallyAsync(camera, token).ConfigureAwait(false);
                            endpointUnderCamera = (SM.Position)tester.GetPosition(false, true);
                        }
                        if (token.IsCancellationRequested) break;

                        addedZHeight = 0;
                        foreach (var item in relativeEndHeights)
                        {
                            if (token.IsCancellationRequested) break;
                            addedZHeight += item;
                            tester.MoveZ((endpointUnderCamera.z - addedZHeight));
                            if (token.IsCancellationRequested) break;

                            var additionalInfo = MeasurementPictureFileNameAdditionalInfo.Evaluate(machineParameters.Evaluator, kv.Key, machineParameters.AdditionalInfoForMeasurement);
                            string file = BaseMeasurement.SuggestFileName(picdir, kv.Key.SampleNr, kv.Key.MeasurementNr, ".png", additionalInfo);   

                            if (token.IsCancellationRequested) break;
                            await TakePictureAsync(camera, file).ConfigureAwait(false);
                            if (token.IsCancellationRequested) break;
                        }
                        if (token.IsCancellationRequested) break;
                    }
                }
            }
            finally
            {
                // Runs on success, cancellation or exception, returning the tester to the stage it
                // was on at entry.
                tester.ToStagePosition(messpos);
            }
        }

        /// <summary>
        /// Each picture is saved to the given path through a new requester, in the camera's default
        /// image format.
        /// </summary>
        private static async Task TakePictureAsync(ICameraServiceUi camera, string filePath) 
        {
            PictureServiceRequester requester = new PictureServiceRequester();
            await camera.SaveCameraPictureAsync(requester, filePath, camera.GetDefaultImageFormat()).ConfigureAwait(false);
        }
    }
}
