/*
 * Declares one method that takes a raw byte array and returns a bool.
 */
namespace WELRORA.CoreCondorSigmaSimulator
{
    internal interface ICommandParser
    {
        bool Parse(byte[] data);
    }
}
