/*
 * Grant results run from 0, permission granted, up to 4, an equipment-specific error.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum GrantCode
    {
        PermissionGranted=0,
        BusyTryAgain=1,
        NoSpaceAvailable=2,
        DuplicateDATAID=3,
        EquipmentSpecificError=4
    }
}
