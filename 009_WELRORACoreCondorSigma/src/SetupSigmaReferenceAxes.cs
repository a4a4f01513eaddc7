/*
 * Task that starts a calibration run of all Sigma axes and counts as done once CoreCondorSigma
 * reports no axis left unreferenced.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;
using static WELRORA.UtilsManaged.Utils;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    public class SetupSigmaReferenceAxes : BaseAssemblySetupSigma, WELRORA.BaseClasses.IProductionTask
    {
        public SetupSigmaReferenceAxes(CoreCondorSigma coreCondorSigma) : base(coreCondorSigma)
        {
            Description = "Calibration run all axes";
            ExecuteAutomatically = true;
        }

        #region IProductionTask
        /// <summary>
        /// Done when every axis has been referenced.
        /// </summary>
        public override void Initialize()
        {
            IsDone = !coreCondorSigma.OneOrMoreAxesNotReferenced;
        }

        public override void Execute(Window parentWindow)
        {
            Utils45.LogFunctionCall(this, "Execute");
            // The calibration run goes through WpfControlExtensions.Invoke with the parent window,
            // and its exceptions are handled inside the lambda.
            WpfControlExtensions.Invoke(() =>
            {
                try
                {
                    coreCondorSigma.CalibrationRunAllAxes(parentWindow);
                }
                catch (Exception exception)
                {
                    Utils.HandleException(exception);
                }
            });

            // Outside the try, so IsDone is recomputed from the axes' reference state even when
            // the calibration run threw.
            Initialize();
        }
        #endregion

    }
}
