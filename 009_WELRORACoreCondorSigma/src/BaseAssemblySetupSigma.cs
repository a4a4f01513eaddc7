/*
 * Base for the Sigma production setup tasks: it keeps the device object each task reads and
 * drives, and builds the list of setup tasks. Every task in that list receives the same
 * CoreCondorSigma instance, so a status read in one task's Initialize reflects changes made by
 * another task's Execute.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;
using static WELRORA.UtilsManaged.Utils;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma
{
    public abstract class BaseAssemblySetupSigma : BaseAssemblySetup
    {
        #region protected variables
        protected CoreCondorSigma coreCondorSigma;
        #endregion

        public BaseAssemblySetupSigma(CoreCondorSigma coreCondorSigma)
        {
            this.coreCondorSigma = coreCondorSigma;
        }

        #region public statics
        /// <summary>
        /// Builds a new list on each call, with the firmware task first; that task ends a
        /// successful update by shutting the application down.
        /// </summary>
        public static List<IProductionTask> GetInitialSetup(CoreCondorSigma coreCondorSigma)
        {
            return new List<IProductionTask>
            {
                new SetupSigmaFirmware(coreCondorSigma),
                new SetUpSigmaEEPROM(coreCondorSigma),
                new SetupSigmaMotorDrives(coreCondorSigma),
                new SetupSigmaReferenceAxes(coreCondorSigma),
                new SetupSigmaJoystick(coreCondorSigma),
            };
        }
        #endregion
    }
}
