using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma;
using System.Collections.Generic;

namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// the interface for a special user control
    /// used by all different operation modes
    /// </summary>
    public interface IAutomationControl
    {
        /// <summary>
        /// save a measurement made during automation
        /// </summary>
        /// <param name="corrFactor"></param>
        /// <param name="methodNr"></param>
        /// <param name="formNr"></param>
        /// <param name="storage"></param>
        void AutomationMeasurementSave(IMeasurement measurement, double corrFactor, int methodNr, int? formNr, RunAutomationStorage storage, bool export);

        /// <summary>
        /// Close the current sample
        /// </summary>
        void CloseCurrentSample();

        /// <summary>
        /// Provide a field for a new sample number
        /// </summary>
        int? NewCurrentSample(IMethod method, int? formNr, bool autoscanBarcode, bool externalScanner, List<FormFieldItemValues> formfielditems, string remark = "");

        /// <summary>
        /// Gets the base control.
        /// </summary>
        /// <returns></returns>
        UIElement GetBaseControl();

        /// <summary>
        /// Picture Run
        /// </summary>
        void PictureRun(int sampleNr, StagePosition stagePos);

        /// <summary>
        /// Grading Run
        /// </summary>
        void PerformGradingRun(int sampleNr, GradingRunSettings gradingRunSettings);
    }
}
