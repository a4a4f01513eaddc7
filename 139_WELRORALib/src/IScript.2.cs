/*
 * Runs a script that is passed in as plain text.
 */
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [ComVisible(false)]
    public interface IScript
    {
        void InvokeScript(string scripttext);
    }
}
