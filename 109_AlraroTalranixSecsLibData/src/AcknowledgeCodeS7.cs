/*
 * Acknowledge codes 0 to 7, followed by alias names that reuse those values and add no new ones.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum AcknowledgeCodeS7
    {
        Accepted=0,
        PermissionNotGranted=1,
        LengthError=2,
        MatrixOverflow=3,
        PPIDNotFound=4,
        ModeUnsupported=5,
        CommandPerformedLater=6,
        OtherError=7,
        /// <summary>
        /// Because aliases share a value, ToString may return either name for it, so compare values
        /// rather than names.
        /// </summary>
        Permitted = Accepted,
        Acknowledge = Accepted,
        PermissionDenied = PermissionNotGranted,
        RecipeDoesNotExit = PPIDNotFound,
        FileError = OtherError
    }
}
