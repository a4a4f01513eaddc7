/*
 * Declares an empty internal class with no members.
 */
namespace WELRORA.CommonVisiosens
{
    internal class LockClass
    {
    }
}
