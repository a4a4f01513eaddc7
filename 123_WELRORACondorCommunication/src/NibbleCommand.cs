/*
 * Command codes stored as bytes. Each member has an explicit value, so reordering the members does
 * not change what they cast to.
 */
namespace WELRORA.CondorCommunication
{
    internal enum NibbleCommand : byte
    {
        NODE_NA = 1,
        NODE_NS = 3,
        NODE_NF = 5,
        NODE_FILL = 7,
        NODE_BUS0 = 25,
        NODE_BUS1 = 26,
        NODE_BUS2 = 27,
        NODE_READ = 30,
        NODE_ERR = 46,
        NODE_CHK = 120,
        NODE_CLR = 127,
    }
}
