/*
 * Pairs each supported stage position with an optional camera and with flags that a bound UI can
 * read. GetAllSupportedMachineSpecificStagePositionsWithCamera builds the fixed set of entries.
 * Map attaches a camera to the entry whose position matches and makes that entry visible. UnMapAll
 * detaches every camera and hides every entry except Homing. GetByStagePosition looks an entry up
 * and throws when none matches. Every hand-written setter raises PropertyChanged only when the
 * value really changes, so assigning the same value again notifies nobody.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma {
  public class MachineSpecificStagePositionWithCamera : MachineSpecificStagePositionAndOrCamera, IStagePositionWithCamera {

    #region Fields
    Boolean _isVisible;
    ICameraServiceUi _camera;
    Boolean _thisStagePositionIsCurrent;
    Boolean _thisStagePositionDefaultForMakingPictures;
    #endregion

    #region Properties
    public ICameraServiceUi Camera {
      get {
        return _camera;
      }
      // Private, so only Map, UnMapAll and object initializers inside this class can attach or
      // detach a camera.
      private set {
        if (_camera != value) {
          _camera = value;
          OnPropertyChanged("Camera");
        }
      }
    }

    public Boolean IsVisible {
      get {
        return _isVisible;
      }
      private set {
        if (_isVisible != value) {
          _isVisible = value;
          OnPropertyChanged("IsVisible");
        }
      }
    }

    public Boolean ThisStagePositionIsCurrent {
      get {
        return _thisStagePositionIsCurrent;
      }
      set {
        if (_thisStagePositionIsCurrent != value) {
          _thisStagePositionIsCurrent = value;
          OnPropertyChanged("ThisStagePositionIsCurrent");
        }
      }
    }

    public Boolean ThisStagePositionDefaultForMakingPictures {
      get {
        return _thisStagePositionDefaultForMakingPictures;
      }
      set {
        if (_thisStagePositionDefaultForMakingPictures != value) {
          _thisStagePositionDefaultForMakingPictures = value;
          OnPropertyChanged("ThisStagePositionDefaultForMakingPictures");
        }
      }
    }

    public String Description {
      get {
        // Wraps the position's description text in single quotes, so a description of abc is
        // returned as 'abc'.
        return "'" + CustomEnumTypeConverter<StagePosition>.GetDescription(this.StagePosition) + "'";
      }
    }

    public Boolean ShowMoveToIcon {
      get {
        // Both sides are compared as Int32, so this is true for every position except NotDefined,
        // including NoneOfTheAbove.
        return ((Int32)StagePosition) != (Int32)StagePosition.NotDefined;
      }
    }
    #endregion

    #region Static methods
    internal static void Map(IEnumerable<MachineSpecificStagePositionWithCamera> machineSpecificStagePositionsWithCamera, ICameraServiceUi cameraApi, StagePosition stagePosition) {
      // A null list is ignored silently here, whereas GetByStagePosition throws for it.
      if (machineSpecificStagePositionsWithCamera == null) return;

      foreach(MachineSpecificStagePositionWithCamera msspwc in machineSpecificStagePositionsWithCamera) { //Only worked good for those stage positions that had an assignment in the initial 'stage position assignment cfg file'.
        // The first entry with a matching position wins, and the early return leaves later
        // duplicates untouched and skips the trace below.
        if (msspwc.StagePosition == stagePosition) {
          msspwc.Camera = cameraApi;
          msspwc.IsVisible = true;
          return;
        }
      }

      // Reached only when no entry matches; cameraApi must be non-null on this path because its
      // serial number is read for the message.
      Trace.WriteLine(String.Format("Position of camera with serial number '{0}' unknown", cameraApi.GetSerialNumber()));
    }

    internal static MachineSpecificStagePositionWithCamera GetByStagePosition(IEnumerable<MachineSpecificStagePositionWithCamera> machineSpecificStagePositionsWithCamera, StagePosition stagePosition) {
      if (machineSpecificStagePositionsWithCamera == null) {
        // A null list is a caller error here, unlike in Map.
        throw new ArgumentNullException("machineSpecificStagePositionsWithCamera");
      }

      foreach (MachineSpecificStagePositionWithCamera msspwc in machineSpecificStagePositionsWithCamera) { //Only worked good for those stage positions that had an assignment in the initial 'stage position assignment cfg file'.
        if (msspwc.StagePosition == stagePosition) {
          return msspwc;
        }
      }

      // Thrown when no entry carries the requested position; the message contains the position's
      // name.
      throw new NoCameraAssignedException(String.Format("Stage position '{0}' not mapped", stagePosition));
    }

    /// <summary>
    /// No null check, so a null list throws as soon as the foreach starts.
    /// </summary>
    internal static void UnMapAll(IEnumerable<MachineSpecificStagePositionWithCamera> machineSpecificStagePositionsWithCamera) {
      foreach (MachineSpecificStagePositionWithCamera msspwc in machineSpecificStagePositionsWithCamera) {
        msspwc.Camera = null; // because e.g. Microscope stage position does not required a camera object assigned

        if (msspwc.StagePosition != StagePosition.Homing) { //Homing keeps its icon, also without camera
          msspwc.IsVisible = false;
        }
      }
    }
    #endregion

    /// <summary>
    /// Each call builds ten new instances, so callers never share entry objects. Only Homing starts
    /// visible; every other entry stays hidden until Map gives it a camera.
    /// </summary>
    internal static List<MachineSpecificStagePositionWithCamera> GetAllSupportedMachineSpecificStagePositionsWithCamera() {
      return new List<MachineSpecificStagePositionWithCamera> {
        new MachineSpecificStagePositionWithCamera{ StagePosition = StagePosition.NoneOfTheAbove },
        new MachineSpecificStagePositionWithCamera{ StagePosition = StagePosition.ForceCalibration },
        new MachineSpecificStagePositionWithCamera{ StagePosition = StagePosition.Homing, IsVisible = true }, //Even without camera there should be an icon to show 'Not at home'.
        new MachineSpecificStagePositionWithCamera{ StagePosition = StagePosition.AlignBondpad },
        new MachineSpecificStagePositionWithCamera{ StagePosition = StagePosition.OptionalOpticPerspective },
        new MachineSpecificStagePositionWithCamera{ StagePosition = StagePosition.FocusMovement },
        new MachineSpecificStagePositionWithCamera{ StagePosition = StagePosition.FocusCenter },
        new MachineSpecificStagePositionWithCamera{ StagePosition = StagePosition.Microscope},
        new MachineSpecificStagePositionWithCamera{ StagePosition = StagePosition.Wirecutter},
        new MachineSpecificStagePositionWithCamera{ StagePosition = StagePosition.NotDefined }//Must be singular
      };
    }

  }
}
