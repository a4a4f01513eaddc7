/*
 * View model for a camera tester panel that exposes commands to focus, take and browse pictures,
 * and open camera parameter settings. It also holds child view models for brightness, drawing
 * tools and image format, built from the camera and preview passed to the constructor. The
 * CoreCondorSigma property must be set before most commands run, because focusing, Z read-out,
 * picture folders and the focusable flag all go through it. Command handlers log the operator
 * action and pass exceptions to the Utils handlers. FindFocus tracks its run in a cancellation
 * token source whose presence disables the command.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using WELRORA.AutoFocus.Models;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI.Helper;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using RelayCommand = MvvmFoundation.Wpf.RelayCommand;

namespace WELRORA.CoreCondorSigma {
  public class ViewModelCombinedCameraTesterTools : SimpleINotifyPropertyChangedImplementation {
    private readonly ICameraServiceUi camera;

    private CancellationTokenSource cancellationTokenSourceFindFocus;
    private IUserRightsEvaluator userRightsEvaluator;
    private CoreCondorSigma _coreCondorSigma;

    public ICommand FindFocusCommand { get; private set; }
    public ICommand SaveToolcameraOffsetCommand { get; private set; }
    public ICommand TakePictureCommand { get; private set; }
    public ICommand ViewPicturesCommand { get; private set; }
    public ICommand AdvancedSettingsCommand { get; private set; }

    public CoreCondorSigma CoreCondorSigma {
      get {
        return _coreCondorSigma;
      }
      set {
        _coreCondorSigma = value;
        // CameraFocusable is derived from CoreCondorSigma, so a change here is announced for it
        // too.
        OnPropertyChanged("CoreCondorSigma");
        OnPropertyChanged("CameraFocusable");
      }
    }

    /// <summary>
    /// True only when the mappings contain an entry for this camera and that entry allows focusing
    /// by moving Z; a missing entry gives false.
    /// </summary>
    public bool CameraFocusable =>
      CameraToStagePositionMapping.GetByCamera(CoreCondorSigma.GetCameraToStagePositionMappings(), camera)?.IsFocusableByVaryingTheZPosition == true;


    public ViewModelCameraImageFormat ViewModelCameraImageFormat { get; set; }
    public ViewModelDrawingTools ViewModelDrawingTools { get; set; }
    public ViewModelCameraImageBrightness ViewModelCameraImageBrightness { get; set; }

    public ViewModelCombinedCameraTesterTools(in ICameraServiceUi camera, ViewModelCameraPreview cameraPreview, IUserRightsEvaluator userRightsEvaluator) {
      this.camera = camera;
      this.userRightsEvaluator = userRightsEvaluator;
      // Enabled only while no focus run holds a token source, so a second run can't start during
      // the first.
      this.FindFocusCommand = new RelayCommand(this.FindFocus, () => this.cancellationTokenSourceFindFocus == null);
      this.SaveToolcameraOffsetCommand = new RelayCommand(this.SaveToolCameraOffset, () => false);
      this.TakePictureCommand = new AsyncTaskRelayCommand(this.TakePictureAsync, (Func<bool>) null);
      this.ViewPicturesCommand = new RelayCommand(this.ViewPictures, () => true);
      this.AdvancedSettingsCommand = new RelayCommand(this.AdvancedSettings, () => true);
      this.ViewModelCameraImageBrightness = new ViewModelCameraImageBrightness(camera);
      this.ViewModelDrawingTools = new ViewModelDrawingTools(DrawingTool.Vector, false, true);
      this.ViewModelCameraImageFormat = new ViewModelCameraImageFormat(cameraPreview, ViewModelDrawingTools);
    }

    private async void FindFocus() {
      Utils45.OperatorLogSend(this, nameof(FindFocus));
      // CoreCondorSigma is used through its ICameraControl interface; if it is unset the run stops
      // with a trace.
      ICameraControl cameraControl = CoreCondorSigma;
      if (cameraControl == null) {
        Trace.WriteLine("Nothing to control the focus with");
        return;
      }
      if (camera == null) {
        Trace.WriteLine("No current camera");
        return;
      }
      try {
        // Set before the await so the command's predicate turns false at once; the token only
        // decides whether StartNew launches the delegate, since the focus call itself receives
        // CancellationToken.None.
        cancellationTokenSourceFindFocus = new CancellationTokenSource();
        // StartNew with an async lambda yields a Task<Task>; it is unwrapped so the await lasts
        // until focusing ends and finally clears the token source only afterwards.
        await Task.Factory.StartNew(async () => {
          Utils45.LogStartBackgroundTask(this, "Find focus", nameof(FindFocus));
          await CoreCondorSigma.WrapAroundJoyStickAsync(async () => {
            await cameraControl.FindFocusUnconditionallyAsync(camera, CancellationToken.None).ConfigureAwait(false);
          }, true, true, false).ConfigureAwait(false);
        }, cancellationTokenSourceFindFocus.Token).Unwrap().ConfigureAwait(false);
      } catch (Exception e) {
        Utils.HandleException(e);
      } finally {
        // Clearing the field in finally re-enables FindFocusCommand whether focusing succeeded or
        // threw.
        cancellationTokenSourceFindFocus?.Dispose();
        cancellationTokenSourceFindFocus = null;
      }
    }

    private void SaveToolCameraOffset() {
      Utils45.OperatorLogSend(this, nameof(SaveToolCameraOffset));
      try {
        throw new NotImplementedException();
      } catch (Exception e) {
        Utils.HandleException(e);
      }
    }

    private async Task TakePictureAsync() {
      Utils45.OperatorLogSend(this, nameof(TakePictureAsync));
      if (camera is null)
        return;

      Utils45.LogStartBackgroundTask(this, "Take picture", nameof(TakePictureAsync));

      // Null when CoreCondorSigma does not implement IMoveZ; the Z log line is then skipped.
      var zPositionControl = CoreCondorSigma as IMoveZ;
      try {
        string fileName = SuggestMediaFilename();
        try {
          if (zPositionControl != null) {
            // The factor 1,000,000 turns metres into the logged micrometres, e.g. 0.0000125 m logs
            // as 12.5 µm.
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "z-position at which picture is taken = {0:F1} [µm]",
                                                                       1000000*zPositionControl.GetZPosition()));
          }
        } catch (Exception e) {
          // A failed Z read is handled as expected and does not stop the picture from being taken.
          Utils.HandleExpectedException(e);
        }

        await camera.SaveCameraPictureAsync(this, fileName, camera.GetDefaultImageFormat()).ConfigureAwait(false);
        // After the camera has written the file, the same path is passed to CameraPicturesControl
        // when one exists.
        var picturesControl = CoreCondorSigma.CameraPicturesControl;
        if (picturesControl != null) {
          picturesControl.SaveCameraPicture(fileName);
        }
      } catch (Exception e) {
        Utils.HandleException(e);
      }
    }

    private void ViewPictures() {
      Utils45.OperatorLogSend(this, nameof(ViewPictures));
      try {
        IMachineParametersCamera mpc = CoreCondorSigma.MachineParameters;
        string targetDir = null;
        // Without machine parameters the folder falls back to Utils.BaseDir, matching
        // SuggestMediaFilename.
        if (mpc is not null) {
          targetDir = mpc.PictureDir;
        } else {
          targetDir = Utils.BaseDir;
        }

        Trace.WriteLine($"Viewing '{targetDir}'");
        // Starting a folder path opens it through the shell; Process.Start returns null when no
        // new process is started, and otherwise WaitForExit blocks this handler until that process
        // ends.
        Process p = Process.Start(targetDir);
        if (p is not null) {
          p.WaitForExit();
          p.Close();
        }
      } catch (Exception e) {
        Utils.HandleException(e);
      }
    }

    private void AdvancedSettings() {
      Utils45.OperatorLogSend(this, nameof(AdvancedSettings));
      try {
        UIElement content = camera.GetUiElementCameraParameters();
        // The camera's parameter UI is wrapped in a simple closable window and shown through the
        // dialog wrapper with the current parent window.
        UtilsParentWindowTracking.WrapAroundShowDialogWindow(
          Utils.GetSimpleWindowClose(Resources.Camera_parameters, content, UtilsParentWindowTracking.GetCurrentParent(), true));
      } catch (Exception e) {
        Utils.HandleException(e);
      }
    }

    private string SuggestMediaFilename() {
      IMachineParametersCamera mpc = CoreCondorSigma.MachineParameters;

      // Example name: WELRORA_2024-01-31_14-05-09-123.png. Millisecond precision keeps pictures
      // taken in quick succession apart.
      return Path.Combine(mpc == null ? Utils.BaseDir : mpc.PictureDir, "WELRORA" + String.Format(CultureInfo.InvariantCulture, "_{0}{1}", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff"), ".png"));
    }
  }
}
