using System;
using System.Collections.Generic;
using System.Windows;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A sensor assembly (cartridge) of the measurement unit: the force sensor with its tool and
    /// the limits used while it is active. Forces are in newton.
    /// </summary>
    public interface ISensorAssembly
    {
        bool Disabled { get; set; }
        string Name { get; }
        double MaxValue { get; }
        double CollisionDetectForce { get; }
        double MaxLandingSpeed { get; }
        ITool Tool { get; set; }
        ISensor Sensor { get; set; }
        bool TemperatureCompensationFEInEffect { get; set; }
        bool ClampCalibrationRequired { get; set; }

        Type GetSensorType();
        string GetSensorSerialNumber();
        bool IsValid();
        bool IsSuitableForForce(double forceLimit);
        string GetSummaryOfSensorAssembly();
        double GetMaxCalibrationWeight();
        UIElement GetUIElementSensorAssemblyInfoOperator(IUserRightsEvaluator userRightsEvaluator, int displayLevel, bool allowEditing = true);
        List<Type> GetAllSensorTypes();
        List<double> GetAllForceRanges();
        double GetForceRange();
    }
}
