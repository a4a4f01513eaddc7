/*
 * Task that writes a default configuration to the Sigma and stores it, treating the EEPROM as
 * initialized once the device reports at least three axes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using WELRORA.CameraService;
using WELRORA.UtilsManaged;
using static WELRORA.UtilsManaged.Utils;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.Wpf.MVVM;
using WELRORA.BaseClasses;

namespace WELRORA.CoreCondorSigma
{
    public class SetUpSigmaEEPROM : BaseAssemblySetupSigma, WELRORA.BaseClasses.IProductionTask
    {
        public SetUpSigmaEEPROM(CoreCondorSigma coreCondorSigma) : base(coreCondorSigma)
        {
            Description = "Initial setup of the configuration in EEPROM";
            ExecuteAutomatically = true;
        }

        /// <summary>
        /// Uses the axis count as the sign of an initialized configuration: a null list or one
        /// with, say, two axes gives false, while three or more gives true.
        /// </summary>
        private bool EepromHasBeenInitialized()
        {
            List<IAxis> axes = coreCondorSigma.Axes;
            if (axes == null)
            {
                return false;
            }
            if (axes.Count < 3)
            {
                return false;
            }
            return (true);
        }

        #region IProductionTask
        public override void Initialize()
        {
            this.IsDone = EepromHasBeenInitialized();
        }

        public override void Execute(Window parentWindow)
        {
            Utils45.LogFunctionCall(this, "Execute");
            try
            {
                coreCondorSigma.GenerateDefaultConfig(0.05);
                // Reached only when generating the default configuration did not throw, so a
                // failed generation is never stored.
                coreCondorSigma.StoreConfiguration();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }

            // Runs even when generating or storing failed, so IsDone is recomputed from the axes
            // the device reports afterwards.
            Initialize();
        }
        #endregion
    }
}
