/*
 * Holds an address, a size and a description, and formats all three as name = value pairs with the
 * description quoted.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    internal class MemoryArea
    {
        public int address;

        public int size;
 
        public string description;

        public override string ToString()
        {
            return string.Format("{0} = {1}, {2} = {3}, {4} = '{5}'", nameof(address), address, nameof(size), size, nameof(description), description);
        }
    }
}
