/*
 * Chooses the port I/O driver; Automatic defers to OS detection.
 */
namespace WELRORA.CondorCommunication
{
    public enum EnCondorCommunicationOptions
    {
        Automatic,
        Port95NT,
        TVicPort
    }
}
