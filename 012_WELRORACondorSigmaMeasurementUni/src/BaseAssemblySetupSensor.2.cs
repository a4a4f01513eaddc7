/*
 * Abstract base for the sensor setup steps that keeps the measurement unit, sensor controller,
 * machine parameters and apply-load provider in protected fields; the constructor stores each
 * reference as passed, with no null checks, and the derived steps read these fields when they
 * build their dialogs.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public abstract class BaseAssemblySetupSensor : BaseAssemblySetup
    {
        protected MU mu;
        protected ISensorController sensorController;
        protected IMachineParameters machineParameters;
        protected IApplyLoadProvider applyLoadProvider;
        
        public BaseAssemblySetupSensor(MU mu, ISensorController sensorController, IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider) 
        {
            this.mu = mu;
            this.sensorController = sensorController;
            this.machineParameters = MachineParameters;
            this.applyLoadProvider = ApplyLoadProvider;
        }
    }
}
