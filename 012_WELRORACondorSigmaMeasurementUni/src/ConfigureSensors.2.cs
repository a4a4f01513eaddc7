/*
 * Sensor setup step that opens a modal window hosting UserControlConfigureSensors, passing it the
 * unit, the sensor controller, the same controller viewed as a force reader, the machine
 * parameters and the apply-load provider. Execute queues this through
 * WpfControlExtensions.QueueInvoke, and Initialize does nothing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class ConfigureSensors : BaseAssemblySetupSensor, IProductionTask
    {
        public ConfigureSensors(MU mu, ISensorController sensorController, IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider ) : base(mu, sensorController, MachineParameters, ApplyLoadProvider)
        {
            Description = @"Configuring the sensors";
        }

        public override void Initialize()
        {

        }

        public override void Execute(Window parentWindow)
        {
            WpfControlExtensions.QueueInvoke(() =>
            {
                try
                {
                    // The 'as IForceReader' cast yields null when the controller does not
                    // implement that interface, and the control then gets a null ForceReader.
                    Utils.GetSimpleWindowClose("performs the steps needed to complete ...", new UserControlConfigureSensors(mu, sensorController, sensorController as IForceReader, machineParameters, applyLoadProvider), parentWindow, true).ShowDialog();
                }
                catch (Exception ex)
                {
                    // Failures while building or showing the dialog are passed to HandleException
                    // instead of escaping the queued callback.
                    ex.HandleException(false);
                }
            });
        }
    }
}
