/*
 * Holds the upper slot bound that every slot check in SubstrateMovement's factories compares
 * against.
 */
namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement
{
    public static class Definitions
    {
        public static readonly int MaxSlotNumber = 99;
    }
}
