/*
 * Drives a separate camera application over a duplex WCF named-pipe channel, through static
 * methods that share one cached proxy. Each camera operation connects lazily through InitProxy.
 * InitProxy probes the service, launches the application when no endpoint answers, and then polls
 * for up to a minute. On a fault or communication error an operation traces it, drops the cached
 * proxy and tries again on a fresh connection, up to maxNrTries attempts. CallbackHandler receives
 * the application's callbacks and only writes them to debug output.
 */
using System;
using System.ServiceModel;
using System.Threading;
using WELRORA.UtilsManaged;
using WELRORA.Interfaces;
using System.Diagnostics;

namespace c
{
    /// <summary>
    /// An instance is handed to the duplex channel factory, so callbacks from the application
    /// arrive here. Both handlers write to debug output and flush at once, so the lines appear even
    /// if the process ends soon after.
    /// </summary>
    class CallbackHandler : IApplicationClosed
    {
        public virtual void ApplicationClosed()
        {
            Debug.WriteLine("CallbackHandler::ApplicationClosed()");
            Debug.Flush();
        }

        public virtual void ReportProgress(string message)
        {
            Debug.WriteLine(String.Format("Reportprogress('{0}')", message));
            Debug.Flush();
        }
    }

    class HolderForGlobals
    {
        /// <summary>
        /// Process name used for the process lookup and passed to the shared launcher in
        /// LaunchApplication.
        /// </summary>
        static string application = "sydatro.exe";
        /// <summary>
        /// Cached channel shared by every operation. Null means the next operation must reconnect
        /// through InitProxy, and every error path sets it back to null.
        /// </summary>
        static IControlCamera proxy = null;

        /// <summary>
        /// Written only by handleException and read by getLastError; it holds the message of the
        /// most recent recorded exception, which in this class comes from a failed launch.
        /// </summary>
        static string lastError;

        /// <summary>
        /// Attempts per operation: with 2, the first failure leads to one reconnect and the second
        /// failure ends the loop.
        /// </summary>
        static int maxNrTries = 2;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        static bool IsApplicationRunning()
        {
            if (Process.GetProcessesByName(application) == null)
            {
                Debug.WriteLine("Application not running");
                Debug.Flush();
                proxy = null;
                return false;
            }

            Debug.WriteLine("Application already running");
            Debug.Flush();
            return true;
        }

        /// <summary>
        /// Returns a proxy that has answered TestIsAlive, or throws. Only EndpointNotFoundException
        /// leads to the launch-and-poll path. Any other exception from the first probe goes
        /// straight to the calling operation, whose catch blocks treat CommunicationException
        /// subclasses as retryable.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        static IControlCamera InitProxy()
        {
            IControlCamera serviceProxy;
            IControlCamera pProxy;

            pProxy = null;
            EndpointNotFoundException pEx = null;

            ApplicationPipename pipename = ApplicationPipenames.Camera;
            System.Diagnostics.Trace.WriteLine(Utils.Timestamp + String.Format(" Opening channel to '{0}'", pipename.FullNameIncludingEndPoint));
            // The same factory and CallbackHandler serve the first probe and every poll below, so
            // callbacks from any of these channels reach one handler instance.
            ChannelFactory<IControlCamera> pf =
                new DuplexChannelFactory<IControlCamera>(new CallbackHandler(), new NetNamedPipeBinding(), pipename.FullNameIncludingEndPoint);
            try
            {
                pProxy = pf.CreateChannel();
                // CreateChannel does not contact the service, so this call is the real probe.
                // Without it, a missing endpoint would only show up at the first camera operation.
                pProxy.TestIsAlive();
                serviceProxy = pProxy;
                return serviceProxy;
            }
            catch (EndpointNotFoundException ex)
            {
                pEx = ex;
                System.Diagnostics.Trace.WriteLine(Utils.DescribeExpectedException( pEx));
            }

            // Launch failures are recorded in lastError but do not stop the polling. A failed
            // launch therefore still waits the full deadline before the TimeoutException.
            LaunchApplication();

            TimeSpan delay = TimeSpan.FromSeconds(60);
            // The deadline starts after LaunchApplication returns, and that call already slept 2
            // seconds. The total wait is therefore about 62 seconds plus the time spent in the
            // attempts, which allows roughly 120 polls at 0.5-second intervals.
            DateTime limit = DateTime.Now + delay;
            do
            {
                // Sleeping before each attempt gives the launched process time to open its pipe;
                // the first poll comes at least 0.5 seconds after the launch returns.
                Thread.Sleep(TimeSpan.FromSeconds(0.5));
                try
                {
                    pProxy = pf.CreateChannel();
                    pProxy.TestIsAlive();
                    serviceProxy = pProxy;
                    return serviceProxy;
                }
                catch (EndpointNotFoundException ex)
                {
                    pEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeExpectedException( pEx));
                }
            }
            while (DateTime.Now < limit);

            // TimeoutException is not a CommunicationException, so it is not caught by the retry
            // loops and reaches the caller of the public operation directly.
            throw new TimeoutException(String.Format("Unable to open a connection to the application within {0}", delay));
        }

        /// <summary>
        /// Starts the application through the shared launcher and then waits 2 seconds. It returns
        /// 0 on success, or 1 after passing the exception to handleException, so a launch error
        /// never escapes this method.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        static int LaunchApplication()
        {
            Exception pEx = null;
            System.Diagnostics.Trace.WriteLine("LaunchApplication()");
            try
            {
                WELRORA.UtilsManaged.Utils.LaunchApplication(application, false);
                Thread.Sleep(TimeSpan.FromSeconds(2));
                return 0;
            }
            catch (Exception ex)
            {
                pEx = ex;
                handleException(pEx);
                return 1;
            }
        }

        /// <summary>
        /// Traces the full description but keeps only the message; each call overwrites the
        /// previous one.
        /// </summary>
        public static void handleException(System.Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(Utils.DescribeException( ex));
            lastError = ex.Message;
        }

        public static string getLastError()
        {
            return lastError;
        }

        /**Hide the GUI
        */
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        public static void Hide()
        {
            FaultException pFaultEx = null;
            CommunicationException pCommEx = null;
            // Hide and Show never rethrow. After two failed attempts they simply return, and the
            // caller gets no sign of the failure except the trace output.
            for (int i = 0; i < maxNrTries; ++i)
            {
                try
                {
                    if (proxy == null)
                    {
                        proxy = InitProxy();
                    }

                    proxy.Hide();
                    return;
                }
                catch (FaultException ex)
                {
                    pFaultEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pFaultEx));
                    // Clearing the proxy makes the next pass build a new channel, because a WCF
                    // channel that has faulted cannot be used again.
                    proxy = null;
                }
                catch (CommunicationException ex)
                {
                    pCommEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pCommEx));
                    proxy = null;
                }
            }
        }

        /**Show the GUI
        */
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        public static void Show()
        {
            FaultException pFaultEx = null;
            CommunicationException pCommEx = null;
            for (int i = 0; i < maxNrTries; ++i)
            {
                try
                {
                    if (proxy == null)
                    {
                        proxy = InitProxy();
                    }

                    // FaultException is caught before CommunicationException because it derives
                    // from it. Both handlers act the same: trace the error, drop the proxy and
                    // retry.
                    proxy.Show();
                    return;
                }
                catch (FaultException ex)
                {
                    pFaultEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pFaultEx));
                    proxy = null;
                }
                catch (CommunicationException ex)
                {
                    pCommEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pCommEx));
                    proxy = null;
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        public static void TakePicture(string path)
        {
            FaultException pFaultEx = null;
            CommunicationException pCommEx = null;
            for (int i = 0; i < maxNrTries; ++i)
            {
                try
                {
                    if (proxy == null)
                    {
                        proxy = InitProxy();
                    }

                    proxy.TakePicture(path);
                    return;
                }
                catch (FaultException ex)
                {
                    pFaultEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pFaultEx));
                    proxy = null;
                    // Trace with maxNrTries 2: a failure at i = 0 gives 0 >= 1, which is false, so
                    // the loop reconnects. A failure at i = 1 gives 1 >= 1, which is true, so the
                    // exception is rethrown with its original stack trace.
                    if (i >= maxNrTries-1)
                        throw;
                }
                catch (CommunicationException ex)
                {
                    pCommEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pCommEx));
                    proxy = null;
                    if (i >= maxNrTries-1)
                        throw;
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        public static void Grab(string path, string file)
        {
            FaultException pFaultEx = null;
            CommunicationException pCommEx = null;
            for (int i = 0; i < maxNrTries; ++i)
            {
                try
                {
                    if (proxy == null)
                    {
                        // InitProxy may launch the application here and block for up to about a
                        // minute before the grab request is sent.
                        proxy = InitProxy();
                    }

                    proxy.Grab(path, file);
                    return;
                }
                catch (FaultException ex)
                {
                    pFaultEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pFaultEx));
                    proxy = null;
                    if (i >= maxNrTries-1)
                        throw;
                }
                catch (CommunicationException ex)
                {
                    pCommEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pCommEx));
                    proxy = null;
                    if (i >= maxNrTries-1)
                        throw;
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        public static void GrabVideo(string path, string file)
        {
            FaultException pFaultEx = null;
            CommunicationException pCommEx = null;
            for (int i = 0; i < maxNrTries; ++i)
            {
                try
                {
                    if (proxy == null)
                    {
                        proxy = InitProxy();
                    }

                    // Same connect, call, reset-and-retry sequence as TakePicture; the error from
                    // the last attempt reaches the caller.
                    proxy.GrabVideo(path, file);
                    return;
                }
                catch (FaultException ex)
                {
                    pFaultEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pFaultEx));
                    proxy = null;
                    if (i >= maxNrTries-1)
                        throw;
                }
                catch (CommunicationException ex)
                {
                    pCommEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pCommEx));
                    proxy = null;
                    if (i >= maxNrTries-1)
                        throw;
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        public static void StopGrabVideo()
        {
            Exception ex = null;
            try
            {
                // Never connects or launches: with no cached proxy the call does nothing. Any
                // exception is traced and swallowed, and the proxy is dropped so that the next
                // operation reconnects.
                if (proxy != null)
                    proxy.StopGrabVideo();
            }
            catch (Exception eex)
            {
                ex = eex;
                System.Diagnostics.Trace.WriteLine(Utils.DescribeException( ex));
                proxy = null;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        public static void PlayMediaFile(string path)
        {
            FaultException pFaultEx = null;
            CommunicationException pCommEx = null;
            for (int i = 0; i < maxNrTries; ++i)
            {
                try
                {
                    if (proxy == null)
                    {
                        proxy = InitProxy();
                    }

                    // A failure on the second attempt is rethrown, as in TakePicture, unlike Hide
                    // and Show.
                    proxy.PlayMediaFile(path);
                    return;
                }
                catch (FaultException ex)
                {
                    pFaultEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pFaultEx));
                    proxy = null;
                    if (i >= maxNrTries-1)
                        throw;
                }
                catch (CommunicationException ex)
                {
                    pCommEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pCommEx));
                    proxy = null;
                    if (i >= maxNrTries-1)
                        throw;
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        public static void OpenApplication()
        {
            FaultException pFaultEx = null;
            CommunicationException pCommEx = null;
            for (int i = 0; i < maxNrTries; ++i)
            {
                try
                {
                    // Only ensures a connection, launching the application if needed. An already
                    // cached proxy is kept without any probe, so the method returns at once.
                    if (proxy == null)
                    {
                        proxy = InitProxy();
                    }

                    return;
                }
                catch (FaultException ex)
                {
                    pFaultEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pFaultEx));
                    proxy = null;
                    if (i >= maxNrTries-1)
                        throw;
                }
                catch (CommunicationException ex)
                {
                    pCommEx = ex;
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException( pCommEx));
                    proxy = null;
                    if (i >= maxNrTries-1)
                        throw;
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        public static void CloseApplication()
        {
            Exception ex = null;
            try
            {
                // Does nothing when no proxy is cached. After a successful close the proxy is
                // cleared, so a later operation goes through InitProxy again and relaunches the
                // application.
                if (proxy != null)
                {
                    proxy.CloseApplication();
                    proxy = null;
                }
            }
            catch (Exception eex)
            {
                ex = eex;
                System.Diagnostics.Trace.WriteLine(Utils.DescribeException( ex));
                proxy = null;
                // Unlike StopGrabVideo, the error is passed on to the caller, after the proxy has
                // been cleared so the next call starts with a fresh connection.
                throw;
            }
        }
    }
}
