/*
 * Reads, validates, decodes, encodes and writes a camera configuration record held as
 * comma-separated text in the camera's persistent memory, and reloads or saves the camera's own
 * parameter set. Saving runs encodeCameraParameters, prefixes a masked checksum, turns the text
 * into bytes with a length prefix, writes them and verifies them by reading back. Loading takes
 * the stored record as an array of fields and checks the checksum, with fallbacks for older
 * algorithms. It then drops the checksum field and lets decodeCameraParameters pick a layout from
 * the version field, before the values are copied into properties and light calibration. Memory
 * operations stop streaming and resume it afterwards, and changes to image memory are guarded by
 * syncObjectIdsMemory.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using uEye;
using uEye.Defines;
using uEye.Types;
using Microsoft.Win32;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;
using WELRORA.BaseClasses;
using WELRORA.NuGet.BinaryUtilities;
using Color = System.Drawing.Color;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace WELRORA.xuEye
{
    public sealed partial class uEyeCamera : SimpleINotifyPropertyChangedImplementation, ICalibrationPropertiesConsumer,
        ICameraApi, IPeripheral, IXYZTECComponent, ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView,
        II2CService, IAcceptsCalibrationReportGenerator, IDisposable, 
        ICanSetSoftwareUserInterfaceAuthorisations
    {
        /// <summary>
        /// Status from Parameter.Load that LoadParametersFromIdsSectionOfEeprom treats as an
        /// expected outcome; any other failing status still goes through CheckStatus and throws.
        /// </summary>
        private const Status parameterFileNotFoundStatus = (Status)179;

        #region Methods
        /// <summary>
        /// Rebuilds the configuration properties from the persistent-memory record, laid out as
        /// checksum, version, then version-specific fields.
        /// </summary>
        private void LoadUserDataFromPersistentMemory()
        {
            string[] strings = GetDataFromPersistentMemoryAsStringArray();
            // Records with fewer than five fields are rejected before any parsing, with their own
            // error code.
            if (strings.Length < 5)
            {
                throw new IDSIncorrectUserDataException(string.Format("Ids{0}: not enough fields in parameter data", DeviceId), ApplicationErrors.NotEnoughFieldsInParameterData);
            }
            int i = 0;
            // The first field is the stored checksum in hex, e.g. "1A2B" gives 6699; i starts at 1
            // so the calculated checksum covers only the fields after it.
            int checksum_expected = int.Parse(strings[i++], System.Globalization.NumberStyles.HexNumber);
            int checksum_calculated = UtilsChecksum.CalculateChecksumPlatformIndependent(strings, i);
            // If the stored checksum has no bits outside checkSumMask it is compared with the
            // masked calculated value, matching how StoreDataInPersistentMemory masks before
            // writing; a stored value with higher bits is compared against the full calculated
            // value.
            if ((checksum_expected & checkSumMask) == checksum_expected)
            {
                checksum_calculated &= checkSumMask;
            }
            // On a mismatch the handling depends on process bitness: a 64-bit process either
            // offers a repair or throws, a 32-bit process retries with other checksum algorithms.
            if (checksum_calculated != checksum_expected)
            {
                // Try to compensate for checksums stored with an algorithm incompatible with 64-bit mode
                if (Utils.IsRunningIn64BitMode())
                {
                    // With at least ten fields the error is reported together with a resolution
                    // action, and loading continues with the unverified data instead of throwing.
                    if (strings.Length >= 10)
                    {
                        Utils.ReportError(new ResolvableException(string.Format("Ids{0}: Checksum probably calculated with algorithm incompatible with 64-bit mode. Please save the camera configuration", DeviceId), ResolvableExceptionErrors.Unspecified, parent =>
                        {
                            // The resolution action drops the old checksum field and rewrites the
                            // remaining fields, so StoreDataInPersistentMemory computes and
                            // prepends a fresh checksum with the platform-independent algorithm.
                            var subStrings = new string[strings.Length - 1];
                            Array.Copy(strings, 1, subStrings, 0, subStrings.Length);
                            StoreDataInPersistentMemory(subStrings);
                            return true;
                        }));
                    }
                    else
                    {
                        // Records with fewer than ten fields and a bad checksum are not offered a
                        // repair.
                        throw new IDSIncorrectUserDataException(string.Format("Ids{0}: Checksum problem (expected {1} but calculated {2})", DeviceId, checksum_expected, checksum_calculated), ApplicationErrors.ChecksumProblem);
                    }
                }
                else
                {
                    // Try to compensate for another bug
                    checksum_calculated = Utils.CalculateChecksumWithAlgorithmUsedBy32BitCodePriorTo20200311(strings, i);
                    // Same masking rule as above, applied to the checksum from the legacy 32-bit
                    // algorithm.
                    if ((checksum_expected & checkSumMask) == checksum_expected)
                    {
                        checksum_calculated &= checkSumMask;
                    }
                    // Try to compensate for yet another bug
                    if (checksum_calculated != checksum_expected)
                    {
                        checksum_calculated = UtilsChecksum.CalculateChecksumPlatformIndependent(strings, i);
                        if ((checksum_expected & checkSumMask) == checksum_expected)
                        {
                            checksum_calculated &= checkSumMask;
                        }
                        // If checksums still not OK, throw an exception
                        if (checksum_calculated != checksum_expected)
                        {
                            // Reached only after every checksum variant tried here disagreed with
                            // the stored value.
                            throw new IDSIncorrectUserDataException(string.Format("Ids{0}: Checksum problem (expected {1} but calculated {2})", DeviceId, checksum_expected, checksum_calculated), ApplicationErrors.ChecksumProblem);
                        }
                    }
                }
            }
            // We need one less element in this array
            var subStrings2 = new string[strings.Length - 1];
            // Skips the checksum field, so subStrings2[0] is the data-structure version that
            // decodeCameraParameters reads first.
            Array.Copy(strings, 1, subStrings2, 0, subStrings2.Length);
            bool fixedFieldOfViewTemp;
            double
                fovWidthMaxTemp,
                fovHeightMaxTemp,
                focalDepthTemp,
                maxLightIntensitySollwertDomeLightTemp,
                calibrationFactorDomeLightTemp,
                maxLightIntensitySollwertCoaxialLightTemp,
                calibrationFactorCoaxialLightTemp;
            bool FlipXTemp,
                FlipYTemp,
                FindFocusBeforeTakePictureTemp;
            int NrOfPicturesPerTravelDistanceTemp,
                ImageChoiceIndexTemp;
            bool domeLightOnAtActivationTemp,
                coaxialLightOnAtActivationTemp,
                hasDomeLightTemp,
                hasCoaxialLightTemp;
            bool fitImageTemp,
                allowShowToolOverlayTemp,
                showToolOverlayTemp,
                enableLutTemp,
                enableInfraredTemp,
                useHFRelatedFlipXTemp;
            double travelDistanceFindFocusTemp;
            decodeCameraParameters(
                subStrings2,
                out fixedFieldOfViewTemp,
                out fovWidthMaxTemp,
                out fovHeightMaxTemp,
                out focalDepthTemp,
                out FlipXTemp,
                out FlipYTemp,
                out FindFocusBeforeTakePictureTemp,
                out NrOfPicturesPerTravelDistanceTemp,
                out ImageChoiceIndexTemp,
                out domeLightOnAtActivationTemp,
                out coaxialLightOnAtActivationTemp,
                out hasDomeLightTemp,
                out hasCoaxialLightTemp,
                out fitImageTemp,
                out allowShowToolOverlayTemp,
                out showToolOverlayTemp,
                out enableLutTemp,
                out enableInfraredTemp,
                out useHFRelatedFlipXTemp,
                out travelDistanceFindFocusTemp,
                out maxLightIntensitySollwertDomeLightTemp,
                out calibrationFactorDomeLightTemp,
                out maxLightIntensitySollwertCoaxialLightTemp,
                out calibrationFactorCoaxialLightTemp);
            // The decoded values are collected in locals and assigned only here, so a parse
            // failure during decoding leaves all these properties at their previous values.
            FixedFieldOfView = fixedFieldOfViewTemp;
            FovWidthMax = fovWidthMaxTemp;
            FovHeightMax = fovHeightMaxTemp;
            FocalDepth = focalDepthTemp;
            FlipX = FlipXTemp;
            FlipY = FlipYTemp;
            FindFocusBeforeTakePicture = FindFocusBeforeTakePictureTemp;
            NrOfPicturesPerTravelDistance = NrOfPicturesPerTravelDistanceTemp;
            ImageChoiceIndex = ImageChoiceIndexTemp;
            DomeLightOnAtActivation = domeLightOnAtActivationTemp;
            CoaxialLightOnAtActivation = coaxialLightOnAtActivationTemp;
            HasDomeLight = hasDomeLightTemp;
            HasCoaxialLight = hasCoaxialLightTemp;
            FitImage = fitImageTemp;
            AllowShowToolOverlay = allowShowToolOverlayTemp;
            ShowToolOverlay = showToolOverlayTemp;
            EnableLut = enableLutTemp;
            EnableInfrared = enableInfraredTemp;
            UseHFRelatedFlipX = useHFRelatedFlipXTemp;
            TravelDistanceFindFocus = travelDistanceFindFocusTemp;
            // Light calibration is applied only when a dimmer exists and the record says that
            // light is fitted; otherwise the decoded targets and factors are discarded.
            if (Dimmer != null)
            {
                if (hasDomeLightTemp)
                {
                    DomeLight.SetCalibrationParameters(SerialNumber, "Dome", maxLightIntensitySollwertDomeLightTemp, calibrationFactorDomeLightTemp);
                }
                if (hasCoaxialLightTemp)
                {
                    CoaxialLight.SetCalibrationParameters(SerialNumber, "Coaxial", maxLightIntensitySollwertCoaxialLightTemp, calibrationFactorCoaxialLightTemp);
                }
            }
        }

        /// <summary>
        /// Reloads the camera's own parameter set from its storage. Image memory is freed before
        /// Parameter.Load and reallocated afterwards, streaming is stopped around the reload and
        /// resumed when it was running, and UpdateParameters runs last.
        /// </summary>
        internal void LoadParametersFromIdsSectionOfEeprom()
        {
            Utils45.LogFunctionCall(this);
            
            var wasStreaming = IsStreaming;
            if (IsStreaming)
            {
                StopStreaming(); 
            }
            int[] imageIDs;
            Status status;
            // Listing and freeing image memory happen under syncObjectIdsMemory, so other code
            // holding that lock cannot run between the two steps.
            lock (syncObjectIdsMemory)
            {
                status = Camera.Memory.GetList(out imageIDs);
                CheckStatus(status);
                // A null list means no memory to free; imageIDs is also checked below to decide
                // whether to reallocate.
                if (imageIDs != null)
                {
                    LogReceive(string.Format("Memory.GetList(out {0})", imageIDs.Length));
                    LogSend("Memory.Free()");
                    status = Camera.Memory.Free(imageIDs);
                    CheckStatus(status);
                }
                else
                {
                    LogReceive("Memory.GetList(out 0)");
                }
            }
            LogSend("Parameter.Load()");
            // The status is checked inside the try so the expected missing-file status is handled
            // while every other failing status propagates.
            status = Camera.Parameter.Load();
            try
            {
                CheckStatus(status);
            }
            catch (StatusErrorException ex) when (ex.Status == parameterFileNotFoundStatus)
            {
                Utils.HandleExpectedException(ex, false, false); // We expect no iDS parameter file to be missing
            }
            // The pixel format is read back only for logging and the status check; the value is
            // not kept.
            status = Camera.PixelFormat.Get(out var mode);
            LogReceive(string.Format("PixelFormat.Get(out {0})", mode));
            CheckStatus(status);
            // Memory is reallocated only if it was freed above, keeping the allocation state as it
            // was before the reload.
            if (imageIDs != null)
            {
                lock (syncObjectIdsMemory)
                {
                    LogSend("Memory.Allocate()");
                    status = Camera.Memory.Allocate();
                    CheckStatus(status);
                }
            }
            if (wasStreaming)
            {
                StartStreaming();
            }
            UpdateParameters();
        }

        /// <summary>
        /// Versions 5 och med mindre
        /// </summary>
        private void decodeCameraParametersVersion5OrLess(
            string[] strings,
            int index,
            int versionNumberDataStructure,
            out bool fixedFieldOfView,
            out double fovWidthMax,
            out double fovHeightMax,
            out double focalDepth,
            out bool flipX,
            out bool flipY,
            out bool findFocusBeforeTakePicture,
            out int nrOfPicturesPerTravelDistance,
            out int imageChoiceIndex,
            out bool domeLightOnAtActivation,
            out bool coaxialLightOnAtActivation,
            out bool hasDomeLight,
            out bool hasCoaxialLight,
            out bool fitImage,
            out bool allowShowToolOverlay,
            out bool showToolOverlay,
            out bool enableLut,
            out bool enableInfrared,
            out double travelDistanceFindFocus)
        {
            // Decodes the old layouts, where fields from the fifth on are optional. Lights default
            // to fitted and on at activation, other flags to false, and picture count and image
            // choice keep the current property values. Each optional group is read only if fields
            // remain, so a short record returns with defaults for everything after it.
            flipX = false;
            flipY = false;
            hasDomeLight = true;
            hasCoaxialLight = true;
            domeLightOnAtActivation = true;
            coaxialLightOnAtActivation = true;
            fitImage = false;
            allowShowToolOverlay = false;
            showToolOverlay = false;
            enableLut = false;
            enableInfrared = false;
            findFocusBeforeTakePicture = false;
            nrOfPicturesPerTravelDistance = NrOfPicturesPerTravelDistance;
            imageChoiceIndex = ImageChoiceIndex;
            // In these layouts fixed field of view is stored as 1 or 0; later layouts keep it in
            // the flag word.
            fixedFieldOfView = BoolFromOneOrZero(strings[index++]);
            fovWidthMax = double.Parse(strings[index++], CultureInfo.InvariantCulture);
            fovHeightMax = double.Parse(strings[index++], CultureInfo.InvariantCulture);
            // Widths above 1 are taken as millionths and scaled down, e.g. 25000 becomes 0.025;
            // values of 1 or less are kept. The height is scaled only together with the width.
            if (fovWidthMax > 1)
            {
                fovWidthMax = fovWidthMax / 1000000;
                fovHeightMax = fovHeightMax / 1000000;
            }
            // Focal depth is always stored in millionths, e.g. 500 becomes 0.0005, and the focus
            // travel distance defaults to twice that, 0.001, unless the last field overrides it.
            focalDepth = double.Parse(strings[index++], CultureInfo.InvariantCulture) / 1000000;
            travelDistanceFindFocus = 2 * focalDepth; // Default if it does not appear in the array
            if (index >= strings.Length)
            {
                // No flip bits
                return;
            }
            flipX = BoolFromOneOrZero(strings[index++]);
            flipY = BoolFromOneOrZero(strings[index++]);
            if (index >= strings.Length)
            {
                // No additional parameters
                return;
            }
            // Layouts below 2 have no focus fields, so for them the next field is already the
            // image choice index.
            if (versionNumberDataStructure >= 2)
            {
                // Introduced together with version 2
                findFocusBeforeTakePicture = BoolFromOneOrZero(strings[index++]);
                nrOfPicturesPerTravelDistance = int.Parse(strings[index++]);
            }
            if (index >= strings.Length)
            {
                // No additional parameters
                return;
            }
            imageChoiceIndex = int.Parse(strings[index++]);
            if (index >= strings.Length)
            {
                // No additional parameters
                return;
            }
            // The flag word is hex and the cast through ushort keeps only its low 16 bits; flip
            // and fixed-field-of-view bits are not read here because these layouts store them as
            // separate fields.
            CameraConfigFlags cameraConfigFlags = (CameraConfigFlags)(ushort)int.Parse(strings[index++], NumberStyles.HexNumber);
            hasDomeLight = cameraConfigFlags.HasFlag(CameraConfigFlags.hasDomeLight);
            hasCoaxialLight = cameraConfigFlags.HasFlag(CameraConfigFlags.hasCoaxialLight);
            domeLightOnAtActivation = cameraConfigFlags.HasFlag(CameraConfigFlags.domeLightOnAtActivation);
            coaxialLightOnAtActivation = cameraConfigFlags.HasFlag(CameraConfigFlags.coaxialLightOnAtActivation);
            fitImage = cameraConfigFlags.HasFlag(CameraConfigFlags.fitImage);
            allowShowToolOverlay = cameraConfigFlags.HasFlag(CameraConfigFlags.allowShowToolOverlay);
            showToolOverlay = cameraConfigFlags.HasFlag(CameraConfigFlags.showToolOverlay);
            enableLut = cameraConfigFlags.HasFlag(CameraConfigFlags.enableLut);
            enableInfrared = cameraConfigFlags.HasFlag(CameraConfigFlags.enableInfrared);

            if (index >= strings.Length)
            {
                // No additional parameters
                return;
            }
            // Last optional field: the focus travel distance in millionths, replacing the default
            // of twice the focal depth.
            travelDistanceFindFocus = double.Parse(strings[index++], CultureInfo.InvariantCulture) / 1000000;
        }

        /// <summary>
        /// Version 6 och mer
        /// </summary>
        private void decodeCameraParametersVersion06OrMore(
            string[] strings,
            int index,
            int versionNumberDataStructure,
            out bool fixedFieldOfView,
            out double fovWidthMax,
            out double fovHeightMax,
            out double focalDepth,
            out bool flipX,
            out bool flipY,
            out bool findFocusBeforeTakePicture,
            out int nrOfPicturesPerTravelDistance,
            out int imageChoiceIndex,
            out bool fitImage,
            out bool allowShowToolOverlay,
            out bool showToolOverlay,
            out bool enableLut,
            out bool enableInfrared,
            out bool useHFRelatedFlipX,
            out double travelDistanceFindFocus,
            out bool domeLightOnAtActivation,
            out bool hasDomeLight,
            out double maxLightIntensitySollwertDomeLight,
            out double maxLightIntensityMeasuredDuringCalibrationDomeLight,
            out bool coaxialLightOnAtActivation,
            out bool hasCoaxialLight,
            out double maxLightIntensitySollwertCoaxialLight,
            out double maxLightIntensityMeasuredDuringCalibrationCoaxialLight)
        {
            // Decodes layouts 6 and later, where every field is required in fixed order: hex flag
            // word, width, height, focal depth, picture count, image choice, travel distance, then
            // two values each for dome and coaxial light. There are no length checks, so a shorter
            // record throws from the array access. The order must match encodeCameraParameters.
            CameraConfigFlags cameraConfigFlags = (CameraConfigFlags)(ushort)int.Parse(strings[index++], NumberStyles.HexNumber);
            hasDomeLight = cameraConfigFlags.HasFlag(CameraConfigFlags.hasDomeLight);
            hasCoaxialLight = cameraConfigFlags.HasFlag(CameraConfigFlags.hasCoaxialLight);
            domeLightOnAtActivation = cameraConfigFlags.HasFlag(CameraConfigFlags.domeLightOnAtActivation);
            coaxialLightOnAtActivation = cameraConfigFlags.HasFlag(CameraConfigFlags.coaxialLightOnAtActivation);
            fitImage = cameraConfigFlags.HasFlag(CameraConfigFlags.fitImage);
            flipX = cameraConfigFlags.HasFlag(CameraConfigFlags.flipX);
            flipY = cameraConfigFlags.HasFlag(CameraConfigFlags.flipY);
            findFocusBeforeTakePicture = cameraConfigFlags.HasFlag(CameraConfigFlags.findFocusBeforeTakePicture);
            fixedFieldOfView = cameraConfigFlags.HasFlag(CameraConfigFlags.fixedFieldOfView);
            allowShowToolOverlay = cameraConfigFlags.HasFlag(CameraConfigFlags.allowShowToolOverlay);
            showToolOverlay = cameraConfigFlags.HasFlag(CameraConfigFlags.showToolOverlay);
            enableLut = cameraConfigFlags.HasFlag(CameraConfigFlags.enableLut);
            enableInfrared = cameraConfigFlags.HasFlag(CameraConfigFlags.enableInfrared);
            // The HF-related flip bit is read from layout 8 on; older layouts take the application
            // setting.
            if (versionNumberDataStructure >= 8)
            {
                useHFRelatedFlipX = cameraConfigFlags.HasFlag(CameraConfigFlags.useHFRelatedFlipX);
            }
            else
            {
                useHFRelatedFlipX = Properties.Settings.Default.UseHFRelatedFlipX;
            }
            fovWidthMax = double.Parse(strings[index++], CultureInfo.InvariantCulture);
            fovHeightMax = double.Parse(strings[index++], CultureInfo.InvariantCulture);
            // 1 is the marker encodeCameraParameters writes when the field of view is not fixed,
            // so it is kept unscaled; any other value is in millionths, e.g. 30000 becomes 0.03.
            if (fovWidthMax != 1)
            {
                fovWidthMax = fovWidthMax / 1000000;
            }
            if (fovHeightMax != 1)
            {
                fovHeightMax = fovHeightMax / 1000000;
            }
            focalDepth = double.Parse(strings[index++], CultureInfo.InvariantCulture) / 1000000;
            // This default is overwritten a few lines below, because these layouts always carry
            // the travel distance.
            travelDistanceFindFocus = 2 * focalDepth; // Default if it does not appear in the array
            nrOfPicturesPerTravelDistance = int.Parse(strings[index++]);
            imageChoiceIndex = int.Parse(strings[index++]);
            travelDistanceFindFocus = double.Parse(strings[index++], CultureInfo.InvariantCulture) / 1000000;
            // Dome light
            maxLightIntensitySollwertDomeLight = double.Parse(strings[index++], CultureInfo.InvariantCulture);
            // For layout 6 the second light value is the intensity measured during calibration;
            // for layout 7 and later decodeCameraParameters passes its calibration-factor output
            // here, so the same field is read as the factor itself.
            maxLightIntensityMeasuredDuringCalibrationDomeLight = double.Parse(strings[index++], CultureInfo.InvariantCulture);
            // Coaxial light
            maxLightIntensitySollwertCoaxialLight = double.Parse(strings[index++], CultureInfo.InvariantCulture);
            maxLightIntensityMeasuredDuringCalibrationCoaxialLight = double.Parse(strings[index++], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Dispatches on the version in the first field and turns the light calibration into a
        /// target intensity plus factor for every layout.
        /// </summary>
        private void decodeCameraParameters(
            string[] strings,
            out bool fixedFieldOfView,
            out double fovWidthMax,
            out double fovHeightMax,
            out double focalDepth,
            out bool flipX,
            out bool flipY,
            out bool findFocusBeforeTakePicture,
            out int nrOfPicturesPerTravelDistance,
            out int imageChoiceIndex,
            out bool domeLightOnAtActivation,
            out bool coaxialLightOnAtActivation,
            out bool hasDomeLight,
            out bool hasCoaxialLight,
            out bool fitImage,
            out bool allowShowToolOverlay,
            out bool showToolOverlay,
            out bool enableLut,
            out bool enableInfrared,
            out bool useHFRelatedFlipX,
            out double travelDistanceFindFocus,
            out double maxLightIntensitySollwertDomeLight,
            out double calibrationFactorDomeLight,
            out double maxLightIntensitySollwertCoaxialLight,
            out double calibrationFactorCoaxialLight
            )
        {
            int currentIndex = 0;
            int versionNumberDataStructure = int.Parse(strings[currentIndex++]);
            // Preset so the output is assigned on the version-5-or-less path, which does not
            // decode it; the other paths overwrite it.
            useHFRelatedFlipX = Properties.Settings.Default.UseHFRelatedFlipX;
            // Layouts up to 5 carry no light calibration, so targets become 0 and both factors
            // defaultCalibrationFactor.
            if (versionNumberDataStructure <= 5)
            {
                decodeCameraParametersVersion5OrLess(
                    strings,
                    currentIndex,
                    versionNumberDataStructure,
                    out fixedFieldOfView,
                    out fovWidthMax,
                    out fovHeightMax,
                    out focalDepth,
                    out flipX,
                    out flipY,
                    out findFocusBeforeTakePicture,
                    out nrOfPicturesPerTravelDistance,
                    out imageChoiceIndex,
                    out domeLightOnAtActivation,
                    out coaxialLightOnAtActivation,
                    out hasDomeLight,
                    out hasCoaxialLight,
                    out fitImage,
                    out allowShowToolOverlay,
                    out showToolOverlay,
                    out enableLut,
                    out enableInfrared,
                    out travelDistanceFindFocus);
                maxLightIntensitySollwertDomeLight = 0;
                calibrationFactorDomeLight = defaultCalibrationFactor;
                maxLightIntensitySollwertCoaxialLight = 0;
                calibrationFactorCoaxialLight = defaultCalibrationFactor;
            }
            else if (versionNumberDataStructure == 6)
            {
                double maxLightIntensityMeasuredDuringCalibrationDomeLight, maxLightIntensityMeasuredDuringCalibrationCoaxialLight;
                decodeCameraParametersVersion06OrMore(
                    strings,
                    currentIndex,
                    versionNumberDataStructure,
                    out fixedFieldOfView,
                    out fovWidthMax,
                    out fovHeightMax,
                    out focalDepth,
                    out flipX,
                    out flipY,
                    out findFocusBeforeTakePicture,
                    out nrOfPicturesPerTravelDistance,
                    out imageChoiceIndex,
                    out fitImage,
                    out allowShowToolOverlay,
                    out showToolOverlay,
                    out enableLut,
                    out enableInfrared,
                    out useHFRelatedFlipX,
                    out travelDistanceFindFocus,
                    out domeLightOnAtActivation,
                    out hasDomeLight,
                    out maxLightIntensitySollwertDomeLight,
                    out maxLightIntensityMeasuredDuringCalibrationDomeLight,
                    out coaxialLightOnAtActivation,
                    out hasCoaxialLight,
                    out maxLightIntensitySollwertCoaxialLight,
                    out maxLightIntensityMeasuredDuringCalibrationCoaxialLight);
                // In layout 6 the factor is derived from the target and measured intensities. A target
                // or a measured intensity of 0 gives a factor of 0, which is replaced by the default factor.
                calibrationFactorDomeLight = maxLightIntensityMeasuredDuringCalibrationDomeLight == 0 ? 0 : maxLightIntensitySollwertDomeLight / maxLightIntensityMeasuredDuringCalibrationDomeLight;
                // Same derivation for the coaxial light, e.g. a target of 800 and a measured 1000
                // give a factor of 0.8.
                calibrationFactorCoaxialLight = maxLightIntensityMeasuredDuringCalibrationCoaxialLight == 0 ? 0 : maxLightIntensitySollwertCoaxialLight / maxLightIntensityMeasuredDuringCalibrationCoaxialLight;
                if (calibrationFactorDomeLight == 0)
                {
                    calibrationFactorDomeLight = defaultCalibrationFactor;
                }
                if (calibrationFactorCoaxialLight == 0)
                {
                    calibrationFactorCoaxialLight = defaultCalibrationFactor;
                }
            }
            else
            {
                // Layouts 7 and later, including any version above 8, store the factor directly,
                // so it goes straight into the calibration-factor outputs.
                decodeCameraParametersVersion06OrMore(
                    strings,
                    currentIndex,
                    versionNumberDataStructure,
                    out fixedFieldOfView,
                    out fovWidthMax,
                    out fovHeightMax,
                    out focalDepth,
                    out flipX,
                    out flipY,
                    out findFocusBeforeTakePicture,
                    out nrOfPicturesPerTravelDistance,
                    out imageChoiceIndex,
                    out fitImage,
                    out allowShowToolOverlay,
                    out showToolOverlay,
                    out enableLut,
                    out enableInfrared,
                    out useHFRelatedFlipX,
                    out travelDistanceFindFocus,
                    out domeLightOnAtActivation,
                    out hasDomeLight,
                    out maxLightIntensitySollwertDomeLight,
                    out calibrationFactorDomeLight,
                    out coaxialLightOnAtActivation,
                    out hasCoaxialLight,
                    out maxLightIntensitySollwertCoaxialLight,
                    out calibrationFactorCoaxialLight);
            }
        }

        /// <summary>
        /// A zero picture count or zero travel distance is rejected only when focus search before
        /// each picture is enabled; both throw warning-severity exceptions.
        /// </summary>
        private void CheckParametersFocusSpeed()
        {
            if (FindFocusBeforeTakePicture)
            {
                if (NrOfPicturesPerTravelDistance == 0)
                {
                    throw new uEyeCameraException(string.Format("Ids{0}: NrOfPicturesPerTravelDistance should be > 0", DeviceId), ApplicationErrors.NrOfPicturesPerTravelDistanceIsZero) { ErrorSeverity = ErrorSeverity.Warning };
                }
                if (TravelDistanceFindFocus == 0)
                {
                    throw new uEyeCameraException(string.Format("Ids{0}: TravelDistanceFindFocus should be > 0", DeviceId), ApplicationErrors.TravelDistanceFindFocusIsZero) { ErrorSeverity = ErrorSeverity.Warning };
                }
            }
        }

        /// <summary>
        /// Builds the layout-8 record without its checksum: version, hex flag word, then ten
        /// numeric fields in the order decodeCameraParametersVersion06OrMore reads them. Lengths
        /// are scaled to millionths and rounded to whole numbers, e.g. a focal depth of 0.0005 is
        /// written as 500. Fields are padded with spaces to a minimum width, which the number
        /// parsing in the decoder accepts.
        /// </summary>
        private static List<string> encodeCameraParameters(
            bool fixedFieldOfView,
            double fovWidthMax,
            double fovHeightMax,
            double focalDepth,
            bool flipX,
            bool flipY,
            bool findFocusBeforeTakePicture,
            int nrOfPicturesPerTravelDistance,
            int imageChoiceIndex,
            bool domeLightOnAtActivation,
            bool coaxialLightOnAtActivation,
            bool hasDomeLight,
            bool hasCoaxialLight,
            bool fitImage,
            bool allowShowToolOverlay,
            bool showToolOverlay,
            bool enableLut,
            bool enableInfrared,
            bool useHFRelatedFlipX,
            double travelDistanceFindFocus,
            double maxLightIntensitySollwertDomeLight,
            double calibrationFactorDomeLight,
            double maxLightIntensitySollwertCoaxialLight,
            double calibrationFactorCoaxialLight
            )
        {
            // Without a fixed field of view the stored maxima are replaced by the marker 1, which
            // the decoder keeps unscaled.
            if (!fixedFieldOfView)
            {
                fovWidthMax = 1;
                fovHeightMax = 1;
            }
            var result = new List<string>();
            // Always writes layout 8, so the reader takes the HF-related flip from the flag word
            // rather than from the application setting.
            var version = 8;
            result.Add(version.ToString());
            CameraConfigFlags cameraConfigFlags = 0;
            // On-at-activation bits are set only for lights that are fitted, so a record never
            // marks an absent light as on.
            if (hasDomeLight)
            {
                cameraConfigFlags |= CameraConfigFlags.hasDomeLight;
                if (domeLightOnAtActivation)
                {
                    cameraConfigFlags |= CameraConfigFlags.domeLightOnAtActivation;
                }
            }
            if (hasCoaxialLight)
            {
                cameraConfigFlags |= CameraConfigFlags.hasCoaxialLight;
                if (coaxialLightOnAtActivation)
                {
                    cameraConfigFlags |= CameraConfigFlags.coaxialLightOnAtActivation;
                }
            }
            if (fitImage)
            {
                cameraConfigFlags |= CameraConfigFlags.fitImage;
            }
            if (flipX)
            {
                cameraConfigFlags |= CameraConfigFlags.flipX;
            }
            if (flipY)
            {
                cameraConfigFlags |= CameraConfigFlags.flipY;
            }
            if (findFocusBeforeTakePicture)
            {
                cameraConfigFlags |= CameraConfigFlags.findFocusBeforeTakePicture;
            }
            if (fixedFieldOfView)
            {
                cameraConfigFlags |= CameraConfigFlags.fixedFieldOfView;
            }
            if (allowShowToolOverlay)
            {
                cameraConfigFlags |= CameraConfigFlags.allowShowToolOverlay;
            }
            if (showToolOverlay)
            {
                cameraConfigFlags |= CameraConfigFlags.showToolOverlay;
            }
            if (enableLut)
            {
                cameraConfigFlags |= CameraConfigFlags.enableLut;
            }
            if (enableInfrared)
            {
                cameraConfigFlags |= CameraConfigFlags.enableInfrared;
            }
            if (useHFRelatedFlipX)
            {
                cameraConfigFlags |= CameraConfigFlags.useHFRelatedFlipX;
            }
            // The flag word is written as at least three uppercase hex digits, e.g. flags 0x2A
            // become "02A".
            result.Add(((ushort)cameraConfigFlags).ToString("X3"));
            // Exactly 1 is the not-fixed marker and is written unscaled as "    1"; any other
            // width is scaled, e.g. 0.0025 becomes " 2500".
            if (fovWidthMax == 1)
            {
                result.Add(string.Format(CultureInfo.InvariantCulture, "{0,5:F0}", fovWidthMax));
            }
            else
            {
                result.Add(string.Format(CultureInfo.InvariantCulture, "{0,5:F0}", 1000000 * fovWidthMax));
            }
            if (fovHeightMax == 1)
            {
                result.Add(string.Format(CultureInfo.InvariantCulture, "{0,5:F0}", fovHeightMax));
            }
            else
            {
                result.Add(string.Format(CultureInfo.InvariantCulture, "{0,5:F0}", 1000000 * fovHeightMax));
            }
            result.Add(string.Format(CultureInfo.InvariantCulture, "{0,3:F0}", 1000000 * focalDepth));
            // The picture count is zero-padded to two digits, e.g. 5 becomes "05"; values of 100
            // and above take three characters.
            result.Add(nrOfPicturesPerTravelDistance.ToString("D2"));
            result.Add(imageChoiceIndex.ToString());
            result.Add(string.Format(CultureInfo.InvariantCulture, "{0,4:F0}", 1000000 * travelDistanceFindFocus));
            result.Add(string.Format(CultureInfo.InvariantCulture, "{0,5:F0}", maxLightIntensitySollwertDomeLight));
            // Calibration factors keep three decimals, e.g. 0.8 is written as "0.800", while
            // target intensities are rounded to whole numbers.
            result.Add(string.Format(CultureInfo.InvariantCulture, "{0,5:F3}", calibrationFactorDomeLight));
            result.Add(string.Format(CultureInfo.InvariantCulture, "{0,5:F0}", maxLightIntensitySollwertCoaxialLight));
            result.Add(string.Format(CultureInfo.InvariantCulture, "{0,5:F3}", calibrationFactorCoaxialLight));
            return result;
        }

        /// <summary>
        /// Public entry for saving; it only calls SaveCameraParametersToFlash.
        /// </summary>
        public void SaveCameraParametersToBuiltInStorage()
        {
            SaveCameraParametersToFlash();
        }

        /// <summary>
        /// Saves the current configuration: the record goes to persistent memory, and the camera's
        /// own parameter set is saved both to a timestamped backup file and to the camera.
        /// Streaming is stopped for the save and restarted in the finally block if it was running.
        /// </summary>
        internal void SaveCameraParametersToFlash()
        {

            var wasStreaming = IsStreaming;
            if (IsStreaming)
            {
                StopStreaming(); 
            }
            // A LUT loaded since the last save is saved first; its incorrect-user-data failures
            // are handled and do not stop the save.
            if (newLutLoaded)
            {
                try
                {
                    SaveLastLoadedLut();
                }
                catch (IDSIncorrectUserDataException ex)
                {
                    Utils.HandleExpectedException(ex);
                }
            }
            try
            {
                // Validation runs before the backup and the write, so invalid focus settings leave
                // the stored record untouched.
                CheckParametersFocusSpeed();
                // Backups go under AutomaticBackups in the base directory, named with the serial
                // number and current time; the .txt holds the old record and the .ini the camera
                // parameter set.
                var baseFileName = "Ids_" + SerialNumber + "_" + Utils.FormatDateTimeForFileName(DateTime.Now);
                var baseFilePath = Path.Combine(Utils.BaseDir, "AutomaticBackups", baseFileName);
                // Backup what is already in EEPROM
                try
                {
                    // The stored record is backed up before it is overwritten; if it cannot be
                    // read as valid data, the save goes ahead without that backup.
                    BackupToFile(baseFilePath + ".txt");
                }
                catch (IDSIncorrectUserDataException ex)
                {
                    // Catch up exceptions caused by memory not initialized. Save anyway
                    Utils.HandleExpectedException(ex);
                }
                // The current light states become the states at activation, and the same on/off
                // values are passed to the encoder below.
                DomeLightOnAtActivation = DomeLightOn;
                CoaxialLightOnAtActivation = CoaxialLightOn;
                var payload = encodeCameraParameters(
                    FixedFieldOfView,
                    FovWidthMax,
                    FovHeightMax,
                    FocalDepth,
                    FlipX,
                    FlipY,
                    FindFocusBeforeTakePicture,
                    NrOfPicturesPerTravelDistance,
                    ImageChoiceIndex,
                    DomeLightOn,
                    CoaxialLightOn,
                    HasDomeLight,
                    HasCoaxialLight,
                    FitImage,
                    AllowShowToolOverlay,
                    ShowToolOverlay,
                    EnableLut,
                    EnableInfrared,
                    UseHFRelatedFlipX,
                    TravelDistanceFindFocus,
                    DomeLight.MaxLightIntensitySollwert,
                    DomeLight.CalibrationFactor,
                    CoaxialLight.MaxLightIntensitySollwert,
                    CoaxialLight.CalibrationFactor);
                // Writes checksum plus payload with read-back verification, which throws on a
                // mismatch before the parameter set is saved.
                StoreDataInPersistentMemory(payload);

                MakeFovMatchFovMax();
                var saveParametersFileName = baseFilePath + ".ini";
                Utils.ReportProgress(string.Format("Backing up camera configuration (IDS section) to '{0}'", saveParametersFileName));
                // The parameter set is first written to the backup .ini file, then saved to the
                // camera itself.
                Camera.Parameter.Save(saveParametersFileName);
                Utils.ReportProgress(string.Format("Backed up camera configuration (IDS section) to '{0}'", saveParametersFileName));
                LogSend("Parameter.Save()");
                Camera.Parameter.Save();
                Utils.ReportProgress("Camera parameters saved");
            }
            finally
            {

                if (wasStreaming)
                {
                    StartStreaming();
                }
            }
        }

        /// <summary>
        /// Prefixes the record with its checksum: computed over the payload fields from index 0,
        /// masked with checkSumMask and written as at least four uppercase hex digits. The joined
        /// text, e.g. "0A1F,8,03B,...", has the layout LoadUserDataFromPersistentMemory expects,
        /// checksum first and version second.
        /// </summary>
        private void StoreDataInPersistentMemory(IList<string> payload)
        {
            int checksum = UtilsChecksum.CalculateChecksumPlatformIndependent(payload.ToArray(), 0);
            checksum &= checkSumMask;
            var subStrings = new List<string> { checksum.ToString("X04") };
            subStrings.AddRange(payload);
            string s = string.Join(",", subStrings);
            StoreDataInPersistentMemory(s);
        }

        private void StoreDataInPersistentMemory(string s)
        {
            Utils45.LogFunctionCall("'" + s + "'");
            // The text becomes bytes through the class's encoder before the length prefix is
            // added.
            byte[] bytes = encoder.GetBytes(s);
            StoreDataInPersistentMemory(bytes);
        }


        /// <summary>
        /// Prepends the payload length: one byte by default, or a big-endian length from
        /// BitConverterBigEndian when storeAsVersionV05 is set.
        /// </summary>
        private void StoreDataInPersistentMemory(byte[] arrayWithoutLengthBytes, bool storeAsVersionV05 = false)
        {
            List<byte> bytes = new List<byte>();
            
            if (storeAsVersionV05)
            {
                bytes.AddRange(BitConverterBigEndian.GetBytes(arrayWithoutLengthBytes.Length));
            }
            else
            {
                // The cast keeps only the low eight bits of the length, e.g. 300 bytes are
                // recorded as 44.
                bytes.Add((byte)arrayWithoutLengthBytes.Length);
            }
            bytes.AddRange(arrayWithoutLengthBytes);
            StoreDataInPersistentMemoryRaw(bytes.ToArray());
        }
        /// <summary>
        /// Writes the bytes at offset 0, reads the memory back and compares the written part, so a
        /// call that returns means the start of the memory holds exactly these bytes.
        /// </summary>
        private void StoreDataInPersistentMemoryRaw(byte[] bytes)
        {
            {   // Scope  
                var camera = Camera.PersistentMemory;
                camera.GetSize(out uint size);
                LogReceive(string.Format("PersistentMemory.GetSize(out {0} = {1})", nameof(size), size));
                // The size check includes the length prefix and runs before streaming is touched,
                // so an oversized record fails without interrupting the stream.
                if (bytes.Length > size)
                {
                    var errorMessage = string.Format("Ids{0}: Attempt to store {1} bytes in storage of max {2} bytes", DeviceId, bytes.Length, size);
                    // Picture counts of 100 and more take an extra character in the record, so the
                    // message suggests lowering them.
                    if (NrOfPicturesPerTravelDistance >= 100)
                    {
                        errorMessage += "(reduce NrOfPicturesPerTravelDistance < 100)";
                    }
                    throw new uEyeCameraException(errorMessage, ApplicationErrors.StoringTooManyBytesInEeprom);
                }
                // When called from SaveCameraParametersToFlash streaming is already stopped, so
                // wasStreaming is false here and only the outer method restarts it.
                var wasStreaming = IsStreaming;
                if (IsStreaming)
                {
                    StopStreaming();
                }
                try
                {
                    LogSend(string.Format("PersistentMemory.Write({0})", Utils.byteArray2aWithAscii(bytes, bytes.Length)));
                    camera.Write(bytes, 0);
                    byte[] buffer;
                    camera.Read(out buffer, 0);
                    var memory = new byte[bytes.Length];
                    // Only the first bytes.Length bytes of what was read back are compared with
                    // what was written.
                    Array.Copy(buffer, memory, bytes.Length);
                    LogReceive(string.Format("PersistentMemory.Read({0} [bytes])", memory.Length) + Environment.NewLine + Utils.byteArray2aWithAscii(memory, memory.Length));
                    if (Utils.Compare(bytes, memory))
                    {
                        return;
                    }
                    // Streaming is still restarted by the finally block when this throws.
                    throw new uEyeCameraException(string.Format("Ids{0}: Memory verification failure", DeviceId), ApplicationErrors.VerificationFailure);
                }
                finally
                {
                    if (wasStreaming)
                    {
                        StartStreaming();
                    }
                }
            }
        }
        #endregion
    }
}
