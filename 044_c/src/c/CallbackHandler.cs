/*
 * Implements the IApplicationClosed callbacks by writing each notification, either the close event
 * or a progress message, to the debug output and flushing it at once.
 */
using System.Diagnostics;
using WELRORA.Interfaces;

namespace c
{
    class CallbackHandler : IApplicationClosed
	{
		// IApplicationClosed Members:
        public virtual void ApplicationClosed()
		{
            System.Diagnostics.Debug.WriteLine("CallbackHandler::ApplicationClosed()");
			System.Diagnostics.Debug.Flush();
		}

        public virtual void ReportProgress(string message)
		{
            System.Diagnostics.Debug.WriteLine(string.Format("Reportprogress('{0}')", message));
			System.Diagnostics.Debug.Flush();
		}
	};
}
