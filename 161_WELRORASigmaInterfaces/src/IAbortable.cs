/*
 * Contract for objects that can be told to abort, with userAbort defaulting to false.
 */
namespace WELRORA.SigmaInterfaces
{
    using System.ComponentModel.Composition;

    public interface IAbortable
    {
        void Abort(bool userAbort = false);
    }
}
