/*
 * Event argument that carries a single ApplicationException in a public field set by the
 * constructor.
 */
using System;

namespace WELRORA.UtilsManaged
{
    #region Event
    public class ApplicationExceptionEventArgs : EventArgs
    {
        public ApplicationException ex;
        public ApplicationExceptionEventArgs(ApplicationException ex)
        {
            this.ex = ex;
        }
    }
    #endregion
}
