/*
 * Sets up the SR-1000's pointer commands, together with the reply templates used to recognise
 * success or an error code.
 */
namespace WELRORA.Keyence.ScannerIII
{
    /// <summary>The SR-1000: the pointer is switched with LDON/LDOFF.</summary>
    public class ScannerType1000 : GenericScannerType
    {
        public ScannerType1000()
        {
            // The error template has three comma-separated fields, with ErrorCode as the slot for
            // the number, and the success reply has two fields, matching the counts given.
            LaserPointerOn = new GenericKeyenceCommand
            {
                KeyenceCommandEnum = KeyenceCommandEnum.LDON,
                ErrorTemplate = "ER,LDON,ErrorCode",
                ErrorTemplateParameterCount = 3,
                SuccessTemplateCommand = "OK,LDON",
                SuccessTemplateCommandParameterCount = 2
            };

            // Mirrors the on command: only the command name changes in the templates.
            LaserPointerOff = new GenericKeyenceCommand
            {
                KeyenceCommandEnum = KeyenceCommandEnum.LDOFF,
                ErrorTemplate = "ER,LDOFF,ErrorCode",
                ErrorTemplateParameterCount = 3,
                SuccessTemplateCommand = "OK,LDOFF",
                SuccessTemplateCommandParameterCount = 2
            };
        }
    }
}
