/*
 * Wraps the Halcon 12.0 runtime behind the wire-detection and image-processing interfaces. It
 * checks that the installed runtime matches, builds the WPF tree items, editors and monitors, and
 * runs image processing programs given as byte arrays against image files. The public analyses
 * (Analysis, AOIMethodAnalysis and GradingAnalysis) each switch on the Halcon memory cache and
 * hand this instance to the owned HalconViewAreaDrawService. Each then runs the program, through
 * WpfControlExtensions.Invoke when the service has a view, reads the results back and clears the
 * cache in a finally block. Settings stored by SetDetectionControlSettings are shared state that
 * the wire analysis later reads for direction, pixel distance, taught angle and ignore-rotation.
 */
namespace WELRORA.Halcon.PatternRecognition
{
    #region using

    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using WELRORA.Wpf.MVVM;

    using HalconDotNet;

    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    using WELRORA.BridgeInterfaces;
    using WELRORA.SigmaInterfaces;

    using WELRORA.Halcon.VersionIndependent;

    using WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces;
    using WELRORA.Halcon.VersionIndependent.Views;
    using WELRORA.Halcon.VersionIndependent.ViewModels;

    using WELRORA.Halcon.PatternRecognition.Services;
    using WELRORA.Halcon.PatternRecognition.Views;
    using WELRORA.Halcon.PatternRecognition.ViewModel;

    #endregion

    /// <summary>
    /// 
    /// WARNING:
    /// If you change the name of the halcon namespace make sure it to remain sorted on top of this list by 
    /// changing the name of the namespace to something that begins with a lower letter then A in the alphabet
    /// </summary>
    public sealed class WireDetectWithHalconProgram : SimpleINotifyPropertyChangedImplementation,
                                                      IWireDetect,
                                                      IDisposable,
                                                      ICanAnalyseImageProcessing,
                                                      IIndependentCanAnalyze,
                                                      IAnalyseImageProcessing
    {
        #region Data

        /// <summary>
        /// Matched as a substring, not compared for equality, against HALCONROOT and against the
        /// version string the runtime reports in CheckIfAvailable, and quoted in its error
        /// messages.
        /// </summary>
        private const string thishalconversion = "12.0";

        // ReSharper disable once InconsistentNaming
        private static string _halconPath;

        /// <summary>
        /// Holds the last grading result, written by PerformGradingAnalysis through the Percentage
        /// property and read back by GradingAnalysis.
        /// </summary>
        private double _percentage;

        private bool _analyzed;

        public bool WireDetect { get; set; } = true;

        /// <summary>
        /// Owned by this instance and released in Dispose. Every run clears its results first, and
        /// all three public analyses register this instance with it before running a program.
        /// </summary>
        private readonly HalconViewAreaDrawService _halconViewAreaDrawService = new HalconViewAreaDrawService();

        /// <summary>
        /// Shared detection settings, set by SetDetectionControlSettings and read by Analysis,
        /// DetermineDistanceVector and ShowAnalysis. While it is null, no direction switch, target
        /// offset or rotation suppression is applied.
        /// </summary>
        private IContainsImagingProcessData imageProcessData;

        #endregion

        #region Public Properties

        /// <summary>
        /// The version suffix is a literal and is not built from thishalconversion, so both must be
        /// changed together.
        /// </summary>
        public string ImageEditorTitle => HalconVersionIndependent.GetImageProcessingEditorName() + " (12.0)";

        public double Percentage
        {
            get => _percentage;
            set
            {
                // Exact comparison. NaN never equals itself, so assigning NaN raises
                // PropertyChanged every time, while assigning the same number again raises
                // nothing.
                if (_percentage == value) return;
                _percentage = value;
                OnPropertyChanged(nameof(Percentage));
            }
        }

        public bool Analyzed
        {
            get => _analyzed;
            set
            {
                // Setting true only records the flag. Setting false also zeroes OffsetX, OffsetY
                // and Angle, without change notifications, so stale offsets can't outlive a failed
                // run.
                _analyzed = value;
                if (_analyzed) return;

                // Analysis(service, ...) sets the flag false on entry and true only after new
                // offsets are written, so the offsets read 0 whenever the last run found no
                // region.
                OffsetX = 0;
                OffsetY = 0;
                Angle = 0;
            }
        }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        /// <summary>
        /// Within this class it is only written by the reset in Analyzed.
        /// </summary>
        public double Angle { get; set; }

        public string HalconPath
        {
            // Backed by a static field, so a path set through one instance is seen by every
            // instance; only the instance whose setter ran raises the notification.
            get => _halconPath;
            set
            {
                // String.Equals is null-safe and ordinal here, so setting null over null, or the
                // same text again, raises no notification.
                if (String.Equals(_halconPath, value)) return;
                _halconPath = value;
                OnPropertyChanged("HalconPath");
            }
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Registers the version-dependent command support and then clears the execution memory
        /// cache. A load failure of the native library, an expired license and any other exception
        /// each go to their own handler instead of leaving the constructor directly.
        /// </summary>
        public WireDetectWithHalconProgram()
        {
            try
            {
                HalconVersionIndependent.SetHalconVersionDependent(new HalconCommandExecuteSupport());
                HalconVersionIndependent.GetHalconExecuteImageProcessing()?.ClearMemoryCache();
            }
            catch (BadImageFormatException ex)
            {
                HalconVersionIndependent.HandleBadImageFormatException(ex);
            }
            catch (HOperatorException ex) when (ex.Message.Contains("Feature has expired"))
            {
                // The filter selects only operator errors whose message mentions license expiry;
                // any other HOperatorException falls through to the general catch below.
                Utils.HandleException(new ComputerVisionException("Halcon license has expired",
                                                         ApplicationErrors.Halcon_LicenseExpired, ex), false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        #endregion

        #region Public Methods

        #region License Check

        /// <summary>
        /// Returns true only when both environment variables are set, HALCONROOT contains "12.0",
        /// HALCONARCH contains the architecture of this process, and the loaded runtime reports a
        /// version containing "12.0". Every other outcome, including the caught exceptions, is
        /// reported and returns false.
        /// </summary>
        public bool CheckIfAvailable()
        {
            bool check = false;

            try
            {
                string haConArc = Environment.GetEnvironmentVariable("HALCONARCH");
                string haConRoot = Environment.GetEnvironmentVariable("HALCONROOT");

                // The process bitness is what counts, not the operating system, so a 32-bit
                // process on a 64-bit machine requires an x86 runtime.
                string processorArch = Environment.Is64BitProcess ? "x64" : "x86";

                if (string.IsNullOrEmpty(haConRoot) || string.IsNullOrEmpty(haConArc))
                {
                    Utils.ReportError(new ComputerVisionException("HALCONROOT and HALCONARCH environment viariables not found. Make sure Halcon runtime for Halcon version '" + thishalconversion + "' and architecture '" + processorArch + "' is installed on this computer!", ApplicationErrors.Halcon_LicenseError));
                }
                else if (haConRoot.Contains(thishalconversion) && haConArc.Contains(processorArch))
                {
                    // Reached only when the environment already names the right version and
                    // architecture. The loaded library is asked for its own version, so a mismatch
                    // between the environment and the library actually loaded is still reported.
                    HOperatorSet.GetSystem("version", out HTuple halconVersion);
                    if (halconVersion.ToString().Contains(thishalconversion))
                    {
                        check = true;
                    }
                    else
                    {
                        Utils.ReportError(new ComputerVisionException(string.Format("Halcon version installed does not match the version selected. Currently installed is Halcon '{0}', selected is Halcon '{1}'. Login as welrora service user and check the software settings!", halconVersion, thishalconversion), ApplicationErrors.Halcon_LicenseIssue));
                    }
                }
                else
                {
                    Utils.ReportError(new ComputerVisionException("Halcon root or Halcon architecture for the the version selected does not match. Currently Halcon root '" + haConRoot + "' and '" + haConArc + "' are currently set, required is Halcon 12.0 and " + processorArch + ". Login as welrora service user and check the software settings!", ApplicationErrors.Halcon_LicenseIssue));
                }
            }
            catch (HOperatorException ex)
            {
                // An operator error during the version query is handled as expected, with no
                // user-facing license message, unlike the three mismatch cases below.
                Utils.HandleExpectedException(ex, false, false);
            }
            catch (EntryPointNotFoundException ex)
            {
                // A missing entry point, an access violation or a reflection invocation failure
                // while calling into the native library is each reported as a version mismatch,
                // under the same license-issue error code.
                Utils.ReportError(new ComputerVisionException("Possibly wrong Halcon version selected", ApplicationErrors.Halcon_LicenseIssue, ex));
            }
            catch (AccessViolationException ex)
            {
                Utils.ReportError(new ComputerVisionException("Halcon version installed does not match the version selected. This typically happens to application engineers that have multiple versions installed. Please select Halcon 12.0 with Halcon version selection tools", ApplicationErrors.Halcon_LicenseIssue, ex));
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                Utils.ReportError(new ComputerVisionException("Halcon version installed does not match the version selected. This typically happens to application engineers that have multiple versions installed. Please select Halcon 12.0 with Halcon version selection tools", ApplicationErrors.Halcon_LicenseIssue, ex));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

            // Still false unless the version comparison above succeeded.
            return check;
        }

        #endregion

        #region Controls

        /// <summary>
        /// Usually changed the the HIC widget but for this operator WireDetect we wish to include a check for license installation.
        /// independently of the Halcon compiled code.
        /// </summary>
        /// <param name="halconPath">The path returned by the HImageControl widget to the installation directory of Halcon.</param>
        /// <param name="owner"></param>
        /// <returns>The halcon overview</returns>
        public TreeViewItem GetOverView(string halconPath, Window owner)
        {
            // No tree item is built when the runtime check fails, so callers must handle a null
            // result.
            if (!CheckIfAvailable()) return null;

            StackPanel panel1 = new StackPanel { Orientation = Orientation.Horizontal };
            panel1.Children.Add(new TextBlock { Text = "Advanced Image Processing Engine (unlocked)" });

            TreeViewItem item = new TreeViewItem { Header = panel1 };
            // The child item carries the context menu that opens the image processing editor.
            item.Items.Add(GetHalconInformation(halconPath));

            // GetHalconInformation has already stored the same path; this assignment repeats it.
            HalconPath = halconPath;

            return item;
        }

        /// <summary>
        /// 
        /// Shows the image editor for editing the imaging probcessing algorithms. 
        /// 
        /// </summary>
        /// <param name="halconPath">The path to the halcon installation</param>
        /// <returns>TreeViewItem.</returns>
        public TreeViewItem GetHalconInformation(string halconPath)
        {
            // Stored before the version queries, so GetDefaultResultFilePath works even if a query
            // below throws.
            HalconPath = halconPath;

            // Three system queries give the version, revision and file version shown in the
            // header; each needs the native runtime to be loaded.
            HOperatorSet.GetSystem("version", out HTuple halconVersion);
            HOperatorSet.GetSystem("revision", out HTuple halconRevision);
            HOperatorSet.GetSystem("file_version", out HTuple halconFileVersion);

            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(new TextBlock { Text = string.Format("Halcon Library version {0}, revision {1}, file version {2}.", halconVersion, halconRevision, halconFileVersion) });
            TreeViewItem item = new TreeViewItem { Header = header };

            ContextMenu menu = new ContextMenu();

            MenuItem menuItem = new MenuItem { Header = "Open Image Processing Editor" };
            // The handler captures the halconPath parameter, not the HalconPath property, so the
            // image path stays the one passed here even if the shared static path changes later.
            menuItem.Click += (s, e) =>
            {
                // Opens an editor with no additional overlay, loads halcon.png from the
                // installation path into it, and shows it as a modal dialog titled with
                // ImageEditorTitle.
                UIElement ucEditImageProcess = GetImageProcessEditorControl(null);
                if (ucEditImageProcess == null) return;

                SetImage(ucEditImageProcess, Path.Combine(halconPath, "halcon.png"));
                UtilsParentWindowTracking.WrapWindowShowDialogAroundUIElement(ImageEditorTitle, ucEditImageProcess, true);
            };
            menu.Items.Add(menuItem);

            item.ContextMenu = menu;

            return item;
        }

        /// <summary>
        /// 
        /// Shows the image editor for editing the auto grading algorithms.
        /// 
        /// </summary>
        /// <param name="imageprocessingProgram">bytestream of the image processing script</param>
        /// <param name="imageFilePath">image file path</param>
        /// <param name="grading"></param>
        /// <returns>Window</returns>
        public System.Windows.Window GetAutoGradingWindow(byte[] imageprocessingProgram, string imageFilePath, string grading)
        {
            // Passes this instance, so the monitor window drives analyses through this object and
            // its draw service.
            return new WindowAutoGradeMonitor(this, imageprocessingProgram, imageFilePath, grading);
        }

        /// <summary>
        /// Retrieve the control that can present feedback from a previously executed step. This can only be called on control after it has been executed once 
        /// </summary>
        /// <returns>UIElement for showing qualitive results.</returns>
        public UIElement GetDetectionControl()
        {
            // Returns the shared detection monitor, which the analyses refresh through
            // UpdateDetectionMonitor with the default result file path.
            return HalconVersionIndependent.GetDetectionMonitor();
        }

        /// <summary>
        /// Gets verions dependent control corresponding to the interface defined here
        /// </summary>
        /// <param name="additionalUI">Additional UI that will be  shown over the design canvas.</param>
        /// <returns>UIserControl</returns>
        public UIElement GetImageProcessEditorControl(UIElement additionalUI)
        {
            // Each call creates a fresh view model that receives this instance both as its
            // constructor argument and as ImageProcessAnalysis, so editors opened separately share
            // no view model state.
            ViewModelImageProcessingEditor vm = new ViewModelImageProcessingEditor(this, UnitAnglePreset.Culture)
            {
                ImageProcessAnalysis = this,
                AdditionalUI = additionalUI,
            };

            return new ViewUserControlImageProcessEditor(vm);
        }

        /// <summary>
        /// Gets verions dependent control corresponding to the interface defined here
        /// </summary>
        /// <param name="additionalUI">Additional UI that will be  shown over the design canvas.</param>
        /// <param name="selectedCamera">set camera</param>
        /// <returns>UIserControl</returns>
        public UIElement GetImageProcessEditorControl(UIElement additionalUI, WELRORA.NuGet.CameraService.Common.ServiceUI.ICameraServiceUi selectedCamera)
        {
            ViewModelImageProcessingEditor vm = new ViewModelImageProcessingEditor(this, UnitAnglePreset.Culture)
            {
                ImageProcessAnalysis = this,
                AdditionalUI = additionalUI,
                SelectedCamera = selectedCamera,
            };

            // Same as the overload above, with the selected camera also set on the view model.
            return new ViewUserControlImageProcessEditor(vm);
        }

        public UIElement GetImageProcessEditorControl(UIElement additionalUI, IList<UserControl> cameraUIs, 
                                                        IGetStagePosition getStagePosition)
        {
            ViewModelImageProcessingEditor vm = new ViewModelImageProcessingEditor(this, UnitAnglePreset.Culture)
            {
                ImageProcessAnalysis = this,
                AdditionalUI = additionalUI,
                getStagePosition = getStagePosition,
            };
            // The cameras are passed after the initializer has set the analysis, the overlay and
            // the stage position source.
            vm.SetCameras(cameraUIs);

            return new ViewUserControlImageProcessEditor(vm);
        }

        public UIElement GetHalconScriptMonitor(string halconscript, IConcentricityData concentricitydata)
        {
            // View model and view come from the WELRORA.Halcon13 namespaces; the script and
            // concentricity data go to the view model, which becomes the view's DataContext.
            var model = new WELRORA.Halcon13.PatternRecognition.ViewModel.ViewModelHalconScriptOutput(halconscript, concentricitydata);
            return new WELRORA.Halcon13.PatternRecognition.Views.ViewHalconScriptOutput
            {
                DataContext = model
            };
        }

        /// <summary>
        /// If the control was one obtained by the GetImageProcessEditorControl method, sets an image into the control that can be used 
        /// for locating it for the use of its tools. 
        /// </summary>
        /// <param name="editElement">The UIElement returned by the GetImageEditorControl</param>
        /// <param name="imagePath">A string containing the path to add the image. Use the Tif image type to get tif analysis centering.</param>
        public void SetImage(UIElement editElement, string imagePath)
        {
            // Only the editor control and the Halcon view area are recognised. Any other element,
            // or a DataContext of another type, is ignored without error.
            if (editElement is ViewUserControlImageProcessEditor userControl)
            {
                if (userControl.DataContext is ViewModelImageProcessingEditor vm)
                {
                    // The editor loads the image through its view model, whereas the view area
                    // only receives the file path.
                    vm.LoadImage(imagePath);
                }
            }
            else if (editElement is ViewUserControlHalconViewArea userControlHalconView)
            {
                if (userControlHalconView.DataContext is ViewModelUserControlHalconViewArea vm)
                {
                    vm.ImageFilePath = imagePath;
                }
            }
        }

        /// <summary>
        /// Set the Blue direction in the control.  
        /// Blue direction will ananlyze up or down and is determined as 0 points up (positive angles) and 1 points down to negative angles
        /// </summary>
        /// <param name="editElement">The UI element to which the program must be set, given by the GetImageProcessEditorControl</param>
        /// <param name="containsImageProcessData">program to set in the ui element</param>
        public void SetImageProcessProgramAsByteArray(UIElement editElement, IContainsImagingProcessData containsImageProcessData)
        {
            // Unlike SetImage, the DataContext is cast directly, so an editor whose DataContext is
            // not the expected view model throws InvalidCastException. The detection settings are
            // stored only when the element is an editor.
            if (editElement is ViewUserControlImageProcessEditor userControl)
            {
                ((ViewModelImageProcessingEditor)userControl.DataContext).SetImagingProgram(containsImageProcessData);
                SetDetectionControlSettings(containsImageProcessData);
            }
        }

        public void SaveImageProcessProgramInControl(UIElement editElement, IContainsImagingProcessData containsImageProcessData)
        {
            // The program data itself is not passed on; it only gates the call. The view model's
            // UnLoaded step is what saves the current state.
            if (containsImageProcessData == null) return;

            if (editElement is ViewUserControlImageProcessEditor userControl)
            {
                ((ViewModelImageProcessingEditor)userControl.DataContext).UnLoaded();
            }
        }

        /// <summary>
        /// Combines the functions SetImage and SetImageProgram 
        /// </summary>
        /// <param name="editElement">The UIElement returned by the GetImageEditorControl</param>
        /// <param name="imagePath">A string containing the path to add the image. Use the Tif image type to get tif analysis centering.</param>
        /// <param name="controlWithImagingProcessProgram"> The control that contains an image and program that should be set into the control.</param>
        /// <param name="testoffsets"></param>
        public void SetImageProcessEditControl(UIElement editElement, string imagePath, IContainsImagingProcessData controlWithImagingProcessProgram, IImageProsessingTestOffsets testoffsets)
        {
            // The settings are stored before the element is checked, so they take effect even when
            // the element is not an editor.
            SetDetectionControlSettings(controlWithImagingProcessProgram);

            if (editElement is ViewUserControlImageProcessEditor userControl)
            {
                if (userControl.DataContext is ViewModelImageProcessingEditor vm)
                {
                    // Set before the image and program are loaded. The order is image, then
                    // program, then test offsets.
                    vm.StoreAsFile = false;
                    vm.LoadImage(imagePath);

                    vm.SetImagingProgram(controlWithImagingProcessProgram);
                    vm.SetTestOffsets(testoffsets);
                }
            }
        }

        public void SetDetectionControlSettings(IContainsImagingProcessData controlWithImagingProcessProgram)
        {
            // Keeps a reference, not a copy. The argument must not be null, because its members
            // are read for the trace line.
            imageProcessData = controlWithImagingProcessProgram;
            Trace.WriteLine(String.Format(System.Globalization.CultureInfo.InvariantCulture,"Detection settings: blue direction {0}, pixel distance {1:F1}, teached angle {2:F2}, ignore rotation {3}", new object[] { imageProcessData.BlueDirection, imageProcessData.PixelDist, imageProcessData.TeachedAngle, imageProcessData.IgnoreRotation }));
        }

        #endregion

        #region Analysis

        /// <summary>
        /// Draws the analysis overlay into the window: a vertical line through the detected centre,
        /// split at the centre and rotated about it by the angle, then the target point and the
        /// centre point. The two halves are coloured by direction. The width parameter does not
        /// enter the drawing.
        /// </summary>
        private void ShowAnalysis(HalconViewAreaDrawService service, double crow, double ccol, double trow, double tcol, double angleinradials, double width, double height, HWindow halconWindow, IImageProcessingData procData, bool switchdirection)
        {
            if (procData == null) return;
            // With ignore-rotation set, the overlay stays vertical whatever angle was found,
            // matching the zero angle DetermineDistanceVector uses in that case.
            if (imageProcessData != null && imageProcessData.IgnoreRotation)
            {
                angleinradials = 0;
            }

            if (halconWindow != null)
            {
                // The window's current draw colour comes from the processing data and is restored
                // after the two coloured halves.
                string curColor = procData.CircleColor.ToString();

                // line1 runs from the top edge (row 0) down to the centre, and line2 from the
                // centre down to the bottom edge (row = height), both in the centre column.
                HOperatorSet.GenRegionLine(out HObject line1, 0, ccol, crow, ccol);
                HOperatorSet.GenRegionLine(out HObject line2, crow, ccol, height, ccol);

                HOperatorSet.HomMat2dIdentity(out HTuple hommat2dIdentity);
                // The rotation is about the centre point, so both halves keep meeting at the
                // centre after the transform.
                HOperatorSet.HomMat2dRotate(hommat2dIdentity, angleinradials, crow, ccol, out hommat2dIdentity);

                HOperatorSet.AffineTransRegion(line2, out line2, hommat2dIdentity, "nearest_neighbor");
                HOperatorSet.AffineTransRegion(line1, out line1, hommat2dIdentity, "nearest_neighbor");

                HOperatorSet.GenCircle(out HObject midpoint, crow, ccol, 4);
                HOperatorSet.SetDraw(halconWindow, new HTuple("fill"));

                // Normally the lower half is blue and the upper half red; a switched direction
                // swaps them, showing the blue side flipped.
                if (switchdirection)
                {
                    HOperatorSet.SetColor(halconWindow, new HTuple("red"));
                    service.ShowRegion(halconWindow, line2);

                    HOperatorSet.SetColor(halconWindow, new HTuple("blue"));
                    service.ShowRegion(halconWindow, line1);
                }
                else
                {
                    HOperatorSet.SetColor(halconWindow, new HTuple("blue"));
                    service.ShowRegion(halconWindow, line2);

                    HOperatorSet.SetColor(halconWindow, new HTuple("red"));
                    service.ShowRegion(halconWindow, line1);
                }

                if (line2 != null) line2.Dispose();
                line1.Dispose();

                HOperatorSet.SetColor(halconWindow, new HTuple(curColor));

                // The target circle is drawn only when DetermineDistanceVector moved the point, so
                // with zero pixel distance or no settings only the centre is shown.
                if (crow != trow || ccol != tcol)
                {
                    HOperatorSet.GenCircle(out HObject target, trow, tcol, 4);
                    service.ShowRegion(halconWindow, target);
                    if (target != null) target.Dispose();
                }

                service.ShowRegion(halconWindow, midpoint);

                if (midpoint != null) midpoint.Dispose();

                // Resets fill mode and colour to margin and white for whatever draws next in this
                // window.
                HOperatorSet.SetDraw(halconWindow, "margin");
                HOperatorSet.SetColor(halconWindow, "white");
            }
        }

        /// <summary>
        /// Moves the centre (offx, offy) by PixelDist along the angle phi to get the target (ct,
        /// rt): the row changes by PixelDist·cos(phi) and the column by PixelDist·sin(phi).
        /// BlueDirection chooses the sign, and switchdirection flips it. Example: phi 0, PixelDist
        /// 10, centre row 100, column 50, BlueDirection true, no switch gives row 110, column 50.
        /// </summary>
        private void DetermineDistanceVector(double phi, double offx, double offy, out double rt, out double ct, bool switchdirection)
        {
            rt = offy;
            ct = offx;

            // With no settings, or a null BlueDirection, the target stays at the centre.
            if (imageProcessData != null)
            {
                if (imageProcessData.BlueDirection != null)
                {
                    if (imageProcessData.IgnoreRotation)
                    {
                        phi = 0;
                    }

                    double dolphicos = Math.Cos(phi);
                    double dolphisin = Math.Sin(phi);

                    double pixelDist = imageProcessData.PixelDist;

                    // A switch gives the opposite sign to the same BlueDirection, so BlueDirection
                    // true becomes a subtraction: row 100 − 10 = 90 in the example.
                    if (switchdirection)
                    {
                        if (imageProcessData.BlueDirection == true)
                        {
                            rt = offy - pixelDist * dolphicos;
                            ct = offx - pixelDist * dolphisin;
                        }
                        else
                        {
                            rt = offy + pixelDist * dolphicos;
                            ct = offx + pixelDist * dolphisin;
                        }
                    }
                    else
                    {
                        if (imageProcessData.BlueDirection == true)
                        {
                            rt = offy + pixelDist * dolphicos;
                            ct = offx + pixelDist * dolphisin;
                        }
                        else
                        {
                            rt = offy - pixelDist * dolphicos;
                            ct = offx - pixelDist * dolphisin;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The High level Halcon analysis algorithm. 
        /// Forward the result to the animated control.
        /// </summary>
        /// <param name="service">place where the service is registred</param>
        /// <param name="procData">collected data in executing the image processing program.</param>
        /// <param name="pixelwidth">width of the image in pixels</param>
        /// <param name="pixelheight">height of the image in pixels</param>
        /// <param name="halconWindow"></param>
        /// <param name="xMidPoint">Offset from the gripper center</param>
        /// <param name="yMidPoint"> Offset from the gripper center</param>
        /// <param name="objectAngle">In radials</param>
        public void Analysis(HalconViewAreaDrawService service, IImageProcessingData procData, double pixelwidth,
                       double pixelheight, HWindow halconWindow,
                       out double xMidPoint, out double yMidPoint, out double objectAngle)
        {
            // All outputs start as NaN and stay NaN on every early return or when no region is
            // found. Only a completed run overwrites them.
            Analyzed = false;
            xMidPoint = Double.NaN;
            yMidPoint = Double.NaN;
            objectAngle = double.NaN;

            if (procData == null) return;

            bool switchdirection = false;

            // An empty input region ends the analysis before anything is drawn or reported.
            if (procData.IsRegionEmpty(procData.InputRegion)) return;
            HOperatorSet.CountObj(procData.InputRegion, out HTuple cntObj);

            HObject arrow;
            // Several objects are merged into one region, so the centre below is the centre of the
            // whole union and not of any single part.
            if (cntObj > 1)
            {
                HOperatorSet.Union1(procData.InputRegion, out arrow);
            }
            else
            {
                arrow = new HObject(procData.InputRegion);
            }

            procData.GetShapeModelResults(out HTuple ShapeModelRow, out HTuple ShapeModelColumn, out HTuple ShapeModelAngle, out HTuple ShapeModelScore, out HTuple ShapeModelModel);

            HTuple phi, offx, offy, teachedangle;

            // A single shape model match supplies the angle directly. Any other count, including
            // no match, falls back to the orientation of the region's equivalent ellipse.
            if (ShapeModelAngle != null && ShapeModelAngle.Length == 1)
            {
                teachedangle = ShapeModelAngle[0];
            }
            else
            {
                // The two axis lengths written into offx and offy here are overwritten by the area
                // centre before use.
                HOperatorSet.EllipticAxis(arrow, out offx, out offy, out teachedangle);
            }

            // The angle arrives in radians and leaves in degrees. The radian value still drives
            // the target point and the overlay.
            objectAngle = SiUnitsBase.DegreesFromRadians(teachedangle);

            if (imageProcessData != null)
            {
                // The direction switches when the found angle lies on the far side of ±45 degrees
                // from the taught one, for example taught 80 and found −85.
                if ((imageProcessData.TeachedAngle > 45 && objectAngle < -45) ||
                    (imageProcessData.TeachedAngle < -45 && objectAngle > 45))
                {
                    switchdirection = true;
                }
            }

            double pixelWidth = pixelwidth;
            double pixelHeight = pixelheight;

            // Half the image size is the image centre, which the outputs are measured from.
            double pixelWidth2 = pixelWidth / 2;
            double pixelHeight2 = pixelHeight / 2;

            if ((!procData.IsRegionEmpty(arrow)))
            {
                // The first output is the area and is discarded into phi; the row goes to offy and
                // the column to offx.
                HOperatorSet.AreaCenter(arrow, out phi, out offy, out offx);

                DetermineDistanceVector(teachedangle, offx, offy, out double targetrow, out double targetcol, switchdirection);

                ShowAnalysis(service, offy, offx, targetrow, targetcol, teachedangle, pixelWidth, pixelHeight, halconWindow, procData, switchdirection);

                Trace.WriteLine(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "Show center of image in pixels (x,y) {0},{1}, center of wire (x,y) {2},{3}", pixelWidth2, pixelHeight2, offx, offy)); ;

                // Offsets are the target relative to the image centre. In a 640×480 image, target
                // column 50 and row 110 give x −270 and y −130.
                xMidPoint = targetcol - pixelWidth2;
                yMidPoint = targetrow - pixelHeight2;

                OffsetX = xMidPoint;
                OffsetY = yMidPoint;

                if (switchdirection == true)
                {
                    // Adds half a turn, so a found −85 degrees is reported as 95.
                    objectAngle = (objectAngle + 180) % 360;
                }

                Analyzed = true;

                arrow.Dispose();
            }
            else
            {
                Utils.ReportProgress("Image detect not possible!");
            }
        }

        #endregion

        /// <summary>
        /// Loads the program from bytes, clears earlier results, switches the view model's Document
        /// flag on and runs the program on the image. The returned processing data is disposed at
        /// once; the caller reads the results from the draw service.
        /// </summary>
        private void PerformAnalysis(string pictPath, byte[] imageProcessProgramm)
        {
           var imageProcessingprogram = new ImageProcessingProgram();
            imageProcessingprogram.LoadImageProcessingProgramFromByteArray(imageProcessProgramm);
            if (imageProcessingprogram != null)
            {
                _halconViewAreaDrawService.ClearResults();

                var viewModele = _halconViewAreaDrawService.GetViewModel();
                if (viewModele != null)
                {
                    viewModele.Document = true;
                }
                using (HalconExecuteImageProcessing.Analysis(imageProcessingprogram, _halconViewAreaDrawService, pictPath, ENShowStates.All))
                {
                }
            }
        }

        /// <summary>
        /// Runs the program like PerformAnalysis, then takes the percentage from the processing
        /// data of the run before disposing it.
        /// </summary>
        private void PerformGradingAnalysis(string pictPath, byte[] imageProcessProgramm)
        {
            var imageProcessingprogram = new ImageProcessingProgram();
            imageProcessingprogram.LoadImageProcessingProgramFromByteArray(imageProcessProgramm);
            if (imageProcessingprogram != null)
            {
                _halconViewAreaDrawService.ClearResults();

                var viewModele = _halconViewAreaDrawService.GetViewModel();
                if (viewModele != null)
                {
                    viewModele.Document = true;
                }
                using (IImageProcessingData tmp = HalconExecuteImageProcessing.Analysis(imageProcessingprogram, _halconViewAreaDrawService, pictPath, ENShowStates.All))
                {
                    _halconViewAreaDrawService.ClearProcessingData();
                    PercentageAnalysis(tmp, out List<MeasurementData> measurements, out double angle, out double cr, out double cc);
                    if (measurements?.Count > 0)
                    {
                        // Only the first measurement whose label contains "Percentage" is used,
                        // which is the one for component 0 when PercentageAnalysis produced the
                        // list.
                        var percentage = measurements.Find(m => m.Label.Contains("Percentage"));
                        Percentage = percentage.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Splits the first remembered region into connected parts and, for each part, sums the
        /// areas of the second region's parts that touch it, expressed as a percentage of the first
        /// region's average part area. It also returns each part's width and height and the
        /// orientation and centre of the first region as a whole.
        /// </summary>
        private void PercentageAnalysis(IImageProcessingData procdata, out List<MeasurementData> measurements, out double angle, out double cr, out double cc)
        {
            angle = 0;
            cr = 0;
            cc = 0;
            measurements = new List<MeasurementData>();

            
            var regions = procdata.RememberedRegions;
            // Fewer than two remembered regions throws instead of returning an empty list.
            if (regions == null || regions.Count < 2)
            {
                throw new ComputerVisionException("Percentage analysis requires at least two remembered regions. Make sure to use the 'Remember region' command in the Image Processing Script!", ApplicationErrors.Halcon_ExecuteModelError);
            }

            var inputregion = regions[0]?.Region as HObject;

            HObject connectedObjects = null;
            HObject secondConnectedObjects = null;

            var regionObjects = new List<HObject>();
            var regionObjects2 = new List<HObject>();
            int numwidth;
            if (!procdata.IsRegionEmpty(inputregion))
            {
                var backuphregion = inputregion;

                // The orientation and centre are taken from the largest inner rectangle of the
                // first region; AOIMethodAnalysis uses them to correct positions for rotation.
                HOperatorSet.ShapeTrans(backuphregion, out HObject hexagonRegion, ENShapeTypes.inner_rectangle2.ToString());
                HOperatorSet.SmallestRectangle2(hexagonRegion, out HTuple row, out HTuple col, out HTuple angleC, out HTuple length1, out HTuple length2);

                if (hexagonRegion != null) hexagonRegion.Dispose();

                angle = (double)angleC; cr = (double)row; cc = (double)col;

                HOperatorSet.Connection(inputregion, out connectedObjects);
                if (!procdata.IsRegionEmpty(connectedObjects))
                {
                    HOperatorSet.CountObj(connectedObjects, out HTuple numobj);
                    // Halcon object indices start at 1, so the loop runs from 1 to the count
                    // inclusive; empty parts are skipped.
                    for (int i = 1; i <= (int)numobj; i++)
                    {
                        HOperatorSet.SelectObj(connectedObjects, out HObject objsel, i);
                        if (!procdata.IsRegionEmpty(objsel))
                            regionObjects.Add(objsel);
                    }
                }
            }

            numwidth = regionObjects.Count;

            // Compute actual percentages
            if (numwidth > 0)
            {
                var percentages = new double[numwidth];
                // One extra slot: the last entry ends up holding the average area, the others the
                // summed second-region areas.
                var sizes = new double[numwidth + 1];
                var rowcenters = new double[numwidth];
                var colcenters = new double[numwidth];
                var widths = new double[numwidth];
                var heights = new double[numwidth];

                var areas = new double[numwidth];
                for (int i = 0; i < numwidth; i++)
                {
                    HOperatorSet.AreaCenter(regionObjects[i], out HTuple area, out HTuple r, out HTuple c);
                    areas[i] = area;
                    rowcenters[i] = r;
                    colcenters[i] = c;

                }

                // When the average area is zero, the whole block is skipped, and every percentage,
                // width and height stays 0.
                double average = areas.Average();
                if (average != 0)
                {
                    HTuple secondSum = 0;
                    var secondinputregion = regions[1]?.Region as HObject;
                    if (!procdata.IsRegionEmpty(secondinputregion))
                    {
                        HOperatorSet.Connection(secondinputregion, out secondConnectedObjects);
                        if (!procdata.IsRegionEmpty(secondConnectedObjects))
                        {
                            HOperatorSet.CountObj(secondConnectedObjects, out secondSum);
                        }
                    }

                    // secondSum stays 0 when the second region or its parts are empty, so no
                    // second parts are collected and all percentages stay 0.
                    for (int i = 1; i <= (int)secondSum; i++)
                    {
                        HOperatorSet.SelectObj(secondConnectedObjects, out HObject objsel, i);
                        if (!procdata.IsRegionEmpty(objsel))
                            regionObjects2.Add(objsel);
                    }


                    for (int j = 0; j < numwidth; j++)
                    {
                        var component = regionObjects[j];

                        HOperatorSet.SmallestRectangle2(component, out HTuple rectRow, out HTuple rectCol, out HTuple rectPhi, out HTuple rectLength1, out HTuple rectLength2);

                        // The smallest rectangle returns half lengths, so each is doubled to give
                        // the full width and height.
                        widths[j] = 2 * rectLength1;
                        heights[j] = 2 * rectLength2;
                        var removeObjc = new List<HObject>();
                        foreach (var secondRegionPart in regionObjects2)
                        {
                            // The full area of a touching second part is added, not just the
                            // overlap. With average 200 and touching parts of 30 and 20, the sum
                            // is 50 and the percentage 50 / 200 × 100 = 25.
                            HOperatorSet.Intersection(component, secondRegionPart, out HObject intersected);
                            if (!procdata.IsRegionEmpty(intersected))
                            {
                                HOperatorSet.AreaCenter(secondRegionPart, out HTuple ca, out HTuple r, out HTuple c);
                                sizes[j] = sizes[j] + ca;
                                percentages[j] = sizes[j] / average * 100;
                                removeObjc.Add(secondRegionPart);
                            }
                        }

                        sizes[sizes.Length - 1] = average;
                        
                        // Parts already counted are removed, so a second-region part touching
                        // several first-region parts is counted only for the first of them in
                        // index order.
                        foreach (var countedPart in removeObjc)
                        {
                            regionObjects2.Remove(countedPart);
                        }
                    }
                }


                // Three entries per part, labelled "Percentage i", "Width i" and "Height i", with
                // consecutive indices, the part's centre as position and angle 0.
                for (int i = 0; i < percentages.Length; i++)
                {
                    var label = "Percentage";
                    measurements.Add(new MeasurementData
                    { Index = measurements.Count, Type = label, Label = String.Format("{0} {1}", label, i), Value = percentages[i], Row = rowcenters[i], Column = colcenters[i], Angle = 0 });

                    label = "Width";
                    measurements.Add(new MeasurementData
                    { Index = measurements.Count, Type = label, Label = String.Format("{0} {1}", label, i), Value = widths[i], Row = rowcenters[i], Column = colcenters[i], Angle = 0 });

                    label = "Height";
                    measurements.Add(new MeasurementData
                    { Index = measurements.Count, Type = label, Label = String.Format("{0} {1}", label, i), Value = heights[i], Row = rowcenters[i], Column = colcenters[i], Angle = 0 });
                }
            }

            // The connected component sets and every selected part are disposed here, whether or
            // not percentages were computed.
            if (connectedObjects != null) connectedObjects.Dispose();
            if (secondConnectedObjects != null) secondConnectedObjects.Dispose();

            if (regionObjects != null && regionObjects.Count > 0)
            {
                foreach (var obj in regionObjects)
                {
                    obj.Dispose();
                }
                regionObjects.Clear();
            }

            if (regionObjects2 != null && regionObjects2.Count > 0)
            {
                foreach (var obj in regionObjects2)
                {
                    obj.Dispose();
                }
                regionObjects2.Clear();
            }
        }


        public void SetShapeModelDictionary(IDictionary<string, byte[]> dictionary)
        {
        }

        /// <summary>
        /// Derived from the shared HalconPath, so it depends on a path having been set beforehand.
        /// </summary>
        public string GetDefaultResultFilePath()
        {
            return ImageProcessingProgram.GetDefaultResultFilePath(HalconPath);
        }

        /// <summary>
        /// Runs the program once and collects measurements. The percentage entries come first when
        /// requested, followed by those the script produced. The angle and centre remain 0 unless
        /// the percentage method ran.
        /// </summary>
        private void PerformMethodAOI(string pictPath, byte[] imageProcessProgramm, bool percentage, out List<MeasurementData> measurements, out double angle, out double cr, out double cc)
        {
            angle = 0;
            cr = 0;
            cc = 0;
            measurements = new List<MeasurementData>();
            var imageProcessingprogram = new ImageProcessingProgram();
            imageProcessingprogram.LoadImageProcessingProgramFromByteArray(imageProcessProgramm);
            if (imageProcessingprogram != null)
            {
                _halconViewAreaDrawService.ClearResults();

                var viewModele = _halconViewAreaDrawService.GetViewModel();
                if (viewModele != null)
                {
                    viewModele.Document = true;
                }

                using (IImageProcessingData procdata = HalconExecuteImageProcessing.Analysis(imageProcessingprogram, _halconViewAreaDrawService, pictPath, ENShowStates.All))
                {
                    try
                    {
                        if (procdata != null)
                        {
                            // The processing data is available on the draw service only while the
                            // measurements are gathered, and is removed again in the finally block
                            // even if PercentageAnalysis throws.
                            _halconViewAreaDrawService.SetProcessingData(procdata); 
                            if (percentage)
                            {
                                PercentageAnalysis(procdata, out List<MeasurementData> p, out angle, out cr, out cc);
                                measurements.AddRange(p);
                            }
                            measurements.AddRange(procdata.MeasurementData); 
                        }
                    }
                    finally
                    {
                        _halconViewAreaDrawService.ClearProcessingData();
                    }
                }

            }

        }

        /// <summary>
        /// Executes the program for AOI and collects the data that are contained in the measurementData list
        /// </summary>
        /// <param name="pictPath">The image path</param>
        /// <param name="imageProcessProgramm">The image procesing program byte array</param>
        /// <param name="percentage">Check it's using the percentage method</param>
        /// <param name="measurements">List of the collected measurements with their properties</param>
        public void AOIMethodAnalysis(string pictPath, byte[] imageProcessProgramm, bool percentage, out IList<IImageMeasurementToolkitData> measurements)
        {
            // The result stays null when the service or program is missing, when no measurement
            // was produced, or when an average size is negative.
            measurements = null;
            double angle = 0;
            double cr = 0;
            double cc = 0;
            List<MeasurementData> _measurements = null;

            if (_halconViewAreaDrawService != null && imageProcessProgramm != null)
            {
                HalconVersionIndependent.GetHalconExecuteImageProcessing()?.SetMemoryCache();

                _halconViewAreaDrawService.SetAnalysis(this);

                var findgripper = _halconViewAreaDrawService.GetView();
                try
                {
                    if (findgripper != null)
                    {
                        // With a view the run goes through WpfControlExtensions.Invoke. Without
                        // one it runs directly, and only that path refreshes the detection
                        // monitor.
                        WpfControlExtensions.Invoke((Action)(() => { PerformMethodAOI(pictPath, imageProcessProgramm, percentage, out _measurements, out angle, out cr, out cc); }));
                    }
                    else
                    {
                        PerformMethodAOI(pictPath, imageProcessProgramm, percentage, out _measurements, out angle, out cr, out cc);
                        HalconVersionIndependent.UpdateDetectionMonitor(GetDefaultResultFilePath());
                    }
                   
                    if (_measurements != null && _measurements.Count > 0)
                    {
                        // The angle is normalised before the rotation correction. Without the
                        // percentage method the angle and centre are 0.
                        angle = HalconVersionIndependent.NormalizeAngle(angle);
                        // Without any Width or Height entry the average falls back to 0. Script
                        // measurements alone, without the percentage method, may lack them.
                        var avgwidth = Math.Round(_measurements.Where(meas => meas.Type == "Width").Select(meas => meas.Value).DefaultIfEmpty(0).Average(), 0);
                        var avgheight = Math.Round(_measurements.Where(meas => meas.Type == "Height").Select(meas => meas.Value).DefaultIfEmpty(0).Average(), 0);
                        if ((avgheight >= 0) && (avgwidth >= 0))
                        {
                            measurements = new List<IImageMeasurementToolkitData>();
                            // Sorts by a row key, then by a column key. Each key is computed from
                            // the position corrected for rotation about the region centre and from
                            // the rounded average height or width, so the measurements come out in
                            // grid order.
                            foreach (var meas in _measurements.OrderBy(m => HalconVersionIndependent.CalculateRowOrColumn(HalconVersionIndependent.CorrectRowForRotation(m.Row, m.Column, cr, cc, angle), avgheight))
                                        .ThenBy(m => HalconVersionIndependent.CalculateRowOrColumn(HalconVersionIndependent.CorrectColForRotation(m.Row, m.Column, cr, cc, angle), avgwidth)))
                            {
                                measurements.Add(meas);
                            }
                        }
                    }
                }
                finally
                {
                    HalconVersionIndependent.GetHalconExecuteImageProcessing()?.ClearMemoryCache();
                }
            }
        }

        /// <summary>
        /// Executes the program for AOI and percentage calculation
        /// </summary>
        /// <param name="pictPath">The image path</param>
        /// <param name="imageProcessProgramm">The image procesing program byte array</param>
        /// <param name="percentage">Calculated percentage</param>
        public void GradingAnalysis(string pictPath, byte[] imageProcessProgramm, out double percentage)
        {
            // NaN is returned when the service or program is missing, or when no percentage was
            // set during the run.
            percentage = double.NaN;

            if (_halconViewAreaDrawService != null && imageProcessProgramm != null)
            {
                // The field, not the property: NaN must not reach the auto-grade monitor's slider.
                _percentage = double.NaN;
                HalconVersionIndependent.GetHalconExecuteImageProcessing()?.SetMemoryCache();

                // Registers this instance with the draw service before the program runs, as the
                // other two analyses do.
                _halconViewAreaDrawService.SetAnalysis(this);

                var findgripper = _halconViewAreaDrawService.GetView();
                try
                {
                    if (findgripper != null)
                    {
                        // The monitor is refreshed only on the direct path, as in
                        // AOIMethodAnalysis.
                        WpfControlExtensions.Invoke((Action)(() => { PerformGradingAnalysis(pictPath, imageProcessProgramm); }));
                    }
                    else
                    {
                        PerformGradingAnalysis(pictPath, imageProcessProgramm);
                        HalconVersionIndependent.UpdateDetectionMonitor(GetDefaultResultFilePath());
                    } 
                }
                finally
                {
                    HalconVersionIndependent.GetHalconExecuteImageProcessing()?.ClearMemoryCache();
                }

                // The value is read from the property, which is reset to NaN before the run, so
                // it stays NaN if no percentage was found.
                percentage = this.Percentage;
            }
        }

        /// <summary>
        /// Check if THE Image Processing Program will analyze wire (most common misorder of events)
        /// </summary>
        /// <param name="pictPath">An image path</param>
        /// <param name="imageProcessProgramm">The image Processing program byte array. </param>
        /// <param name="xMidPoint"></param>
        /// <param name="yMidPoint"></param>
        /// <param name="hookAngle"></param>
        public void Analysis(string pictPath, byte[] imageProcessProgramm, out double xMidPoint, out double yMidPoint, out double hookAngle)
        {
            // Outputs stay NaN when the service or program is missing.
            xMidPoint = double.NaN;
            yMidPoint = double.NaN;
            hookAngle = double.NaN;

            if (_halconViewAreaDrawService != null && imageProcessProgramm != null)
            {   
                _halconViewAreaDrawService.SetAnalysis(this);

                try
                {
                    // Unlike the other two analyses, the cache is switched on inside the try, so
                    // the finally block clears it even if switching it on throws.
                    HalconVersionIndependent.GetHalconExecuteImageProcessing()?.SetMemoryCache();

                    var findgripper = _halconViewAreaDrawService.GetView();
                    if (findgripper != null)
                    {
                        WpfControlExtensions.Invoke((Action)(() => { PerformAnalysis(pictPath, imageProcessProgramm); }));
                    }
                    else
                    {
                         PerformAnalysis(pictPath, imageProcessProgramm);
                    }
                    // Results are read from the draw service after the run and then cleared, so a
                    // later run can't return them again. This analysis refreshes the monitor on
                    // both paths.
                    _halconViewAreaDrawService.GetResults(out xMidPoint, out yMidPoint, out hookAngle);
                    _halconViewAreaDrawService.ClearResults();
                    HalconVersionIndependent.UpdateDetectionMonitor(GetDefaultResultFilePath());
                }
                finally
                {
                    HalconVersionIndependent.GetHalconExecuteImageProcessing()?.ClearMemoryCache();
                }
            }
        }

        /// <summary>
        /// dispose allocated resources
        /// </summary>
        public void Dispose()
        {
            // There is no finalizer, so only an explicit call releases the draw service.
            Dispose(true);    
        }

        private bool disposed = false;
        private void Dispose(bool disposing)
        {
            // The flag makes repeated calls harmless: the draw service is disposed at most once.
            if (!disposed)
            {
                if (disposing)
                {
                    _halconViewAreaDrawService?.Dispose();
                }

                disposed = true;
            }
        }

        #endregion
    }
}
