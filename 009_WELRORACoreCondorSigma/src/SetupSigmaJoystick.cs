/*
 * Task that calibrates all joysticks on the Sigma and stores the result, counting them as
 * calibrated when no joystick has a zero point of 0.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;
using static WELRORA.UtilsManaged.Utils;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    public class SetupSigmaJoystick : BaseAssemblySetupSigma, WELRORA.BaseClasses.IProductionTask
    {
        public SetupSigmaJoystick(CoreCondorSigma coreCondorSigma) : base(coreCondorSigma)
        {
            Description = "Update configuration of joysticks";
            ExecuteAutomatically = true;
        }

        /// <summary>
        /// A null or empty list counts as calibrated, and one entry with ZeroPoint 0 is enough for
        /// false; for example, zero points 512 and 0 give false.
        /// </summary>
        private bool JoysticksHaveBeenCalibrated()
        {
            List<JoystickParameters> list = coreCondorSigma.JoystickParametersList;
            if (list != null)
            {
                foreach (JoystickParameters item in list)
                {
                    if (item.ZeroPoint == 0)
                    {
                        return (false);
                    }
                }
            }
            return (true);
        }

        #region IProductionTask
        public override void Initialize()
        {
            this.IsDone = JoysticksHaveBeenCalibrated();
        }

        public override void Execute(Window parentWindow)
        {
            Utils45.LogFunctionCall(this, "Execute");
            try
            {
                coreCondorSigma.SendCommandJoysticksCalibrateAll(true);
                // Storing runs only after the calibration call returned without throwing.
                coreCondorSigma.StoreConfiguration();
                // Initialize is inside the try, so if calibrating or storing throws, IsDone keeps
                // its previous value.
                Initialize();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }
        #endregion
    }
}
