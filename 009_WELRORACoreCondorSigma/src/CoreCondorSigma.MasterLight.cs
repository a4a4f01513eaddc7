/*
 * Provides the lights UI and sends a master light intensity to every light controller returned by
 * GetAllLightControllers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

using static WELRORA.SigmaInterfaces.SigmaInterfaceApplicationErrors;
using WELRORA.SharedClasses;

namespace WELRORA.CoreCondorSigma {
  public sealed partial class CoreCondorSigma {

    public UIElement GetUIElementLight(IMasterLightProvider masterLightProvider) {
      return new UserControlLights(this, masterLightProvider);
    }

    public string LightControllerDescription { get { return "Frame"; } }

    void ITester.SetLightsIntensity(double lightIntensity) {
      ApplyMasterLightToAllLightControllers(lightIntensity);
    }

    /// <summary>
    /// A null list does nothing. Each controller is called in its own try block, so a controller
    /// that throws does not keep the rest from being updated.
    /// </summary>
    private void ApplyMasterLightToAllLightControllers(double lightIntensity) {
      Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1:F2})", Utils45.GetNameOfCallingFunction(), lightIntensity));

      List<ILightController> lightControllers = GetAllLightControllers();
      if (lightControllers != null) {
        foreach (ILightController lightController in lightControllers) {
          try {
            lightController.ApplyMasterLight(lightIntensity);
          } catch (Exception exception) {
            Utils.HandleException(exception);
          }
        }
      }
    }

    /// <summary>
    /// Applies the current LightIntensity only while connected; otherwise the call does nothing.
    /// </summary>
    public override void ApplyMasterLight() {
      if (IsConnected) {
        ApplyMasterLightToAllLightControllers(LightIntensity);
      }
    }
  }
}
