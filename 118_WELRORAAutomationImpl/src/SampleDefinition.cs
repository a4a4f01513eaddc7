/*
 * Plain settings holder for one sample definition in automation, with no logic of its own.
 */
using WELRORA.CondorSigma;

namespace WELRORA.AutomationImpl
{
    public class SampleDefinition
    {
        public int DefinitionNr { get; set; }

        public IMethod Method { get; set; }

        /// <summary>
        /// ForceRange, FormNr and DefaultResultCodeNr are nullable, so a definition can leave them
        /// unset instead of storing zero.
        /// </summary>
        public double? ForceRange { get; set; }

        public int? FormNr { get; set; }

        public int SampleNr { get; set; }

        public int LastSequenceNr { get; set; }

        public bool AutoscanBarcode { get; set; }

        public bool ExternalBarcodeScanner { get; set; }

        public bool IsUsed { get; set; }

        public bool UseGrading { get; set; }

        public long? DefaultResultCodeNr { get; set; }

        public bool FixedSampleSize { get; set; }

        public int SampleSize { get; set; }

        public bool PerformPictureRunWhenClosed { get; set; }

        public bool PerformAutoGradingWhenClosed { get; set; }

        public GradingRunSettings GradingRunForAutomation { get; set; }
    }
}
