/*
 * Sets the command templates for the SR700 model on top of the shared defaults: it gives CANCEL an
 * error template, marks EMAC unsupported, maps the laser pointer to AMON and AMOFF, expects a bare
 * OK from RESET and one barcode field from timing on.
 */
namespace WELRORA.Keyence.ScannerIII
{
    public class ScannerType700 : GenericScannerType
    {
        #region Constructors

        public ScannerType700()
        {
            Cancel.ErrorTemplate = "ER,CANCEL,ErrorCode";
            Cancel.ErrorTemplateParameterCount = 3;

            EMAC.Supported = false;

            // The base class leaves LaserPointerOn and LaserPointerOff null; setting them here is
            // what gives ScannerSR700Family.LaserPointerOn a command to send for this type.
            LaserPointerOn = new GenericKeyenceCommand
            {
                KeyenceCommandEnum = KeyenceCommandEnum.AMON,
                ErrorTemplate = "ER,AMON,ErrorCode",
                ErrorTemplateParameterCount = 3,
                SuccessTemplateCommand = "OK,AMON",
                SuccessTemplateCommandParameterCount = 2
            };

            LaserPointerOff = new GenericKeyenceCommand
            {
                KeyenceCommandEnum = KeyenceCommandEnum.AMOFF,
                ErrorTemplate = "ER,AMOFF,ErrorCode",
                ErrorTemplateParameterCount = 3,
                SuccessTemplateCommand = "OK,AMOFF",
                SuccessTemplateCommandParameterCount = 2
            };

            RESET.SuccessTemplateCommand = "OK";
            RESET.SuccessTemplateCommandParameterCount = 1;

            TimingOn.SuccessTemplateData = "BarcodeNumber";
            TimingOn.SuccessTemplateDataParameterCount = 1;
        }

        #endregion Constructors
    }
}
