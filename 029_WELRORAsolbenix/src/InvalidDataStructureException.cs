/*
 * Exception that carries only a message, passed unchanged to System.Exception.
 */
namespace WELRORA.solbenix
{
    public class InvalidDataStructureException : System.Exception
    {
        public InvalidDataStructureException(string msg) : base(msg) { }
    }
}
