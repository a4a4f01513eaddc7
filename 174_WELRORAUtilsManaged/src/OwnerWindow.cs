using System;

namespace WELRORA.UtilsManaged {
    /// <summary>
    /// IntPtr itself must be treated as a class that has to provide real Dispose/Finalize behavior.
    /// http://www.codeproject.com/Articles/6840/Providing-an-ownership-wrapper-for-the-IntPtr-clas
    /// defines classes OwnedIntPtr which must be freed when it gets out of scope. In the following we only want a wrapper
    /// that can be passed as owner when showing a Dialog.
    /// </summary>
    public class OwnerWindow : System.Windows.Forms.IWin32Window {
        /// <summary>
        /// Only holds the handle; it neither owns nor releases it, so the window must outlive the
        /// dialog.
        /// </summary>
        public IntPtr Handle { get; set; }
    }
}
