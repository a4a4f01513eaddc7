/*
 * Decides whether another program already holds control, using named mutexes as cross-process
 * markers. Each check tries to create and own a named mutex. If the mutex already existed, it is
 * closed and the method reports true; otherwise the owned mutex goes back to the caller. Both
 * overloads also report true when a separate configuration mutex can be opened.
 */
using System;
using System.Security.AccessControl;
using System.Threading;
using System.Runtime.InteropServices;

namespace WELRORA.Lib {
	[ComVisible(false)]
	public static class LibUtils {
		const string V3xName = "CondorSoftware";
		/// <summary>
		/// When true, the two-mutex overload skips the session-local check and relies on the global
		/// mutex only.
		/// </summary>
		public static bool service = false;

		/// <summary>
		/// Returns false only when the configuration mutex is absent and the local mutex was newly
		/// created. m then holds that owned mutex, and the caller must keep it for as long as
		/// control is held.
		/// </summary>
		public static bool OtherWelroraApplicationControllingCondor(out Mutex m) {
            if (ConfigurationSoftwareRunning())
            {
                m = null;
                return true;
            }
            bool creatednew;
            m = TestAndSetControlToCondor(V3xName, out creatednew);
            if (!creatednew)
            {
                System.Diagnostics.Trace.WriteLine("Globally scoped mutex has already been claimed by V4.x application or service");
                if (m != null)
                {
                    m.Close();
                    m = null;
                }
                return true;
            }
            return false;
        }

		public static bool OtherWelroraApplicationControllingCondor(out Mutex m1, out Mutex m2) {
			System.Diagnostics.Trace.WriteLine("OtherWelroraApplicationControllingCondor");
			const string GlobalV3xName = "Global\\CondorSoftware";
			m1 = m2 = null;

			bool creatednew2;
			// The Global\ prefixed name is shared across sessions. It is checked first, and on a
			// clash nothing else is tried and both out parameters come back null.
			m2 = TestAndSetControlToCondor(GlobalV3xName, out creatednew2);
			System.Diagnostics.Trace.WriteLine("creatednew2 = " + creatednew2);
			// If global mutex was already owned
			if (!creatednew2) {
				// Somewhere else a condor control application is running
				System.Diagnostics.Trace.WriteLine("Globally scoped mutex has already been claimed by V4.x application or service");
				if (m2 != null) {
					m2.Close();
					m2 = null;
				}
				return true;
			}
            // The local check runs only on OS major version 6 or later, and only outside service
            // mode.
            if (Environment.OSVersion.Version.Major >= 6 && !service)
            {
			    bool creatednew1;
			    m1 = TestAndSetControlToCondor(V3xName, out creatednew1);
			    System.Diagnostics.Trace.WriteLine("creatednew1 = " + creatednew1);
			    if (!creatednew1) {
				    System.Diagnostics.Trace.WriteLine("Locally scoped mutex has already been claimed by V3.x application");
				    if (m1 != null) {
					    m1.Close();
					    m1 = null;
				    }
				    if (m2 != null) {
					    // The global mutex was created owned by this thread, so ownership is
					    // released before closing to free it for other processes.
					    m2.ReleaseMutex();
					    m2.Close();
					    m2 = null;
				    }
				    return true;
			    }
            }

			// If V3 config utility is running, it has the mutex locked and condor may not run
		    if (!ConfigurationSoftwareRunning()) {
			    return false;
		    }
            System.Diagnostics.Trace.WriteLine("Locally scoped mutex has already been claimed by V3.x config application");
			if (m1 != null) {
				m1.Close();
				m1 = null;
			}
			if (m2 != null) {
				m2.Close();
				m2 = null;
			}
			return true;
		}

		// Return mutex owned by me
		private static Mutex TestAndSetControlToCondor(string name, out bool creatednew) {
			// The constructor gives the calling thread ownership only when creatednew is true.
			// Both caught failures return null with creatednew false, which callers treat as
			// already taken.
			System.Diagnostics.Trace.WriteLine("About to create mutex named '" + name + "'");
			try {
				return new Mutex(true, name, out creatednew);
			} catch (WaitHandleCannotBeOpenedException) {
				System.Diagnostics.Trace.WriteLine("WaitHandleCannotBeOpenedException");
				creatednew = false;
				return null;
			} catch (UnauthorizedAccessException) {
				System.Diagnostics.Trace.WriteLine("UnauthorizedAccessException");
				creatednew = false;
				return null;
			}
		}

		private static bool ConfigurationSoftwareRunning() {
			// Check if the V3 configuration utility running
			try {
				// Only tests whether the mutex exists, and ReadPermissions is enough to open it.
				// An access-denied result counts as not running.
				Mutex.OpenExisting("CondorConfiguration", MutexRights.ReadPermissions);
				return true;
			} catch (WaitHandleCannotBeOpenedException) {
				System.Diagnostics.Trace.WriteLine("WaitHandleCannotBeOpenedException");
				return false;
			} catch (UnauthorizedAccessException) {
				System.Diagnostics.Trace.WriteLine("UnauthorizedAccessException");
				return false;
			}
		}
	}
}
