/*
 * Maintenance task for the wafer table that offers only its description. Execute and Save do
 * nothing, and GetUIElement returns null.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using WELRORA.BaseClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma {
  public class MaintenanceWaferTableCleaner : MaintenanceTaskWithDuration {

    #region Properties

    /// <summary>Describes what this activity is about.</summary>
    public override String Description {
      get {
        return "Clean wafer table";
      }
    }

    #endregion Properties

    #region Methods

    /// <summary>Executes this activity.</summary>
    public override void Execute(ISensorController sensorControllerDummy, IMoveZWithTDDetection moveZWithTDDetection, CancellationToken cancellationToken) {
    }

    /// <summary>
    /// Returns null, so a host has no UI element to display for this task.
    /// </summary>
    public override UIElement GetUIElement() {
      return null;
    }

    public override void Save() {
    }

    #endregion Methods
  }
}
