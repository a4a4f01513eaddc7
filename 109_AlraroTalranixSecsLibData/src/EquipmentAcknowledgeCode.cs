/*
 * Equipment acknowledge codes 0 to 5, and the TDACK_ names are aliases that share those values.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum EquipmentAcknowledgeCode
    {
        OK=0,
        TooManySVIDs=1,
        NoMoreTracesAllowed=2,
        InvalidPeriod=3,
        UnknownSVID=4,
        InvalidREPSGZ=5,
        /// <summary>
        /// No TDACK_ alias exists for value 2.
        /// </summary>
        TDACK_NoError = OK,
        TDACK_InvalidPeriod = InvalidPeriod,
        TDACK_UnknownSVID = UnknownSVID,
        TDACK_InvalidREPSGZ = InvalidREPSGZ
    }
}
