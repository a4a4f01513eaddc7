/*
 * Sets up the SR-750's pointer commands as AMON and AMOFF, each with templates for the reply it
 * expects.
 */
namespace WELRORA.Keyence.ScannerIII
{
    /// <summary>The SR-750: the aiming pointer is switched as on the SR-700 (AMON/AMOFF).</summary>
    public class ScannerType750 : GenericScannerType
    {
        public ScannerType750()
        {
            // The counts are the number of comma-separated fields: "ER,AMON,ErrorCode" has 3 and
            // "OK,AMON" has 2.
            LaserPointerOn = new GenericKeyenceCommand
            {
                KeyenceCommandEnum = KeyenceCommandEnum.AMON,
                ErrorTemplate = "ER,AMON,ErrorCode",
                ErrorTemplateParameterCount = 3,
                SuccessTemplateCommand = "OK,AMON",
                SuccessTemplateCommandParameterCount = 2
            };

            // Same shape as the on command, with AMOFF in every template.
            LaserPointerOff = new GenericKeyenceCommand
            {
                KeyenceCommandEnum = KeyenceCommandEnum.AMOFF,
                ErrorTemplate = "ER,AMOFF,ErrorCode",
                ErrorTemplateParameterCount = 3,
                SuccessTemplateCommand = "OK,AMOFF",
                SuccessTemplateCommandParameterCount = 2
            };
        }
    }
}
