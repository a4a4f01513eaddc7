/*
 * Forwards static calls such as Trigger, Open, Close and GetState to a separate application over a
 * duplex WCF named-pipe channel. Most entry points share one cached static proxy. When it is null,
 * they build a new one through InitProxy, which tries to connect, launches the application if
 * nothing answers, then polls until a connection succeeds or a minute passes. A fault or
 * communication error clears the cached proxy, and the call retries once more over a fresh
 * connection. The data directory setters must run before the launch for their paths to reach the
 * command line, and callbacks from the application land in CallbackHandler.
 */
using System;
using System.ServiceModel;
using WELRORA.Interfaces;
using System.Threading;
using System.Diagnostics;
using WELRORA.UtilsManaged;

namespace c
{
    // needed for instantiating duplex client
    class CallbackHandler : IApplicationClosed
    {
        /// <summary>
        /// Invoked by the application over the duplex channel; it only logs and flushes, and
        /// changes no connection state in HolderForGlobals.
        /// </summary>
        public virtual void ApplicationClosed()
        {
            Debug.WriteLine("CallbackHandler::ApplicationClosed()");
            Debug.Flush();
        }

        public virtual void ReportProgress(string message)
        {
            // The message is logged inside quotes, so a message of 50% produces
            // Reportprogress('50%').
            Debug.WriteLine(string.Format("Reportprogress('{0}')", message));
            Debug.Flush();
        }

    }

    // Implement dynamic globals in javascript.
    class HolderForGlobals
    {
        /// <summary>
        /// Number of attempts each forwarding call makes; with 2, a failure on the first attempt
        /// drops the proxy and the second attempt reconnects, launching the application if needed.
        /// </summary>
        static int maxNrTries = 2;
        static string application = "solbenix.exe";
        /// <summary>
        /// Cached channel shared by every entry point; null means the next call must connect
        /// through InitProxy.
        /// </summary>
        static ITweezer2 proxy = null;
        static string variantDataDirectory = null;
        static string invariantDataDirectory = null;

        static bool IsApplicationRunning()
        {
            if (System.Diagnostics.Process.GetProcessesByName(application) == null)
            {
                Debug.WriteLine("Application not running");
                Debug.Flush();
                proxy = null;
                return false;
            }
            else
            {
                Debug.WriteLine("Application already running");
                Debug.Flush();
                return true;
            }
        }

        static ITweezer2 InitProxy()
        {
            ITweezer2 result = null;
            EndpointNotFoundException exception = null;

            ApplicationPipename pipe = ApplicationPipenames.Tweezer;

            // debug point
            Trace.WriteLine(string.Format("{0} Opening channel to '{1}'", Utils.Timestamp, pipe.FullNameIncludingEndPoint));

            // The CallbackHandler instance receives calls coming back from the application, and
            // this one factory serves the first attempt and every polling attempt below.
            DuplexChannelFactory<ITweezer2> factory = new DuplexChannelFactory<ITweezer2>(
                new CallbackHandler(),
                new NetNamedPipeBinding(),
                pipe.FullNameIncludingEndPoint
                );

            // First attempt to make a connection
            try
            {
                result = factory.CreateChannel();
                // Creating a WCF channel does not by itself reach the service, so TestIsAlive
                // makes a real call; a missing endpoint then surfaces here as
                // EndpointNotFoundException.
                result.TestIsAlive();
                return result;
            }
            catch (EndpointNotFoundException ex)
            {
                exception = ex;
                // debug point
                Trace.WriteLine(Utils.DescribeExpectedException(exception));
                // Do not punch through to the generic exception handler.
            }

            // Failed to make a connection - Probably because application isn't running, 
            // so launch the application.
            LaunchApplication();

            // Waiting for the application to be launched. 
            // The time to do this will vary. 

            // Attempt to open a channel
            TimeSpan maxDelay = TimeSpan.FromSeconds(60);
            // Polling every half second until 60 seconds have passed gives about 120 connection
            // attempts after the launch, and the do-while makes at least one.
            DateTime giveupTime = DateTime.Now + maxDelay;
            do
            {
                // Sleeping before each try gives the newly launched process time to open its pipe.
                Thread.Sleep(TimeSpan.FromSeconds(0.5));
                try
                {
                    result = factory.CreateChannel();
                    result.TestIsAlive();
                    return result;
                }
                catch (EndpointNotFoundException ex)
                {
                    exception = ex;
                    // debug point
                    Trace.WriteLine(Utils.DescribeExpectedException(exception));
                    // Do not punch through to the generic exception handler.
                }
               
            } while (DateTime.Now < giveupTime);

            // The delay prints as 00:01:00; only EndpointNotFoundException is caught in the loop,
            // so any other error leaves InitProxy at once.
            throw new TimeoutException(string.Format("Unable to open a connection to the application within {0}", maxDelay));
        }

        /// <summary>
        /// Returns 0 on success and 1 after logging any launch exception; InitProxy does not look
        /// at the result and starts polling either way.
        /// </summary>
        static int LaunchApplication()
        {
            Exception exception = null;
            string arguments = null;
            
            // debug point
            Trace.WriteLine(string.Format("LaunchApplication()"));
            
            try
            {
                
                // Directories are passed only when both are set, so invariant A and variant B give
                // -invariantDataDirectory="A" -variantDataDirectory="B"; if either is empty, the
                // plain launch helper runs without arguments.
                if (!string.IsNullOrEmpty(invariantDataDirectory) && !string.IsNullOrEmpty(variantDataDirectory))
                {
                    arguments = string.Format("-invariantDataDirectory=\"{0}\" -variantDataDirectory=\"{1}\"", invariantDataDirectory, variantDataDirectory);
                    Utils.Launch(application, arguments, false,true);
                }
                else
                {
                    Utils.LaunchApplication(application, false);
                }
                return 0;
            }
            catch (Exception ex)
            {
                exception = ex;
                // debug point
                Trace.WriteLine(Utils.DescribeException(exception));
                return 1;
            }
        }


        //
        // Interface with the tweezer application
        //

        public static void Trigger()
        {
            // The latest exception of each kind is kept for the final rethrow; because
            // FaultException derives from CommunicationException, its handler has to come first to
            // catch it separately.
            CommunicationException communicationException = null;
            FaultException faultException = null;

            // Try twice at most.
            for (int nrTries = 0; nrTries < maxNrTries; nrTries++)
            {
                // Each failed attempt clears proxy, so the next iteration reconnects through
                // InitProxy, which may launch the application again.
                try
                {
                    if (proxy == null)
                    {
                        proxy = InitProxy();
                    }
                    proxy.Trigger();
                    return;
                }
                catch (FaultException ex)
                {
                    faultException = ex;
                    Trace.WriteLine(Utils.DescribeException(faultException));
                    proxy = null;
                }
                catch (CommunicationException ex)
                {
                    communicationException = ex;
                    Trace.WriteLine(Utils.DescribeException(communicationException));
                    proxy = null;
                }
            }
            // When both attempts fail, the communication error wins; for example, a fault followed
            // by a communication failure rethrows the communication one, and two faults rethrow
            // the second fault. A TimeoutException from InitProxy is not caught and escapes
            // directly.
            throw communicationException ?? faultException;
        }


        /// <summary>
        /// Same two-attempt pattern as Trigger, forwarding Open instead.
        /// </summary>
        public static void Open()
        {
            CommunicationException communicationException = null;
            FaultException faultException = null;

            // Try twice at most.
            for (int nrTries = 0; nrTries < maxNrTries; nrTries++)
            {
                try
                {
                    if (proxy == null)
                    {
                         proxy = InitProxy();
                    }
                    proxy.Open();
                    return;
                }
                catch (FaultException ex)
                {
                    faultException = ex;
                    Trace.WriteLine(Utils.DescribeException(faultException));
                    proxy = null;
                }
                catch (CommunicationException ex)
                {
                    communicationException = ex;
                    Trace.WriteLine(Utils.DescribeException(communicationException));
                    proxy = null;
                }
            }
            throw communicationException ?? faultException;
        }

        /// <summary>
        /// Same two-attempt pattern as Trigger, forwarding Close instead.
        /// </summary>
        public static void Close()
        {
            CommunicationException communicationException = null;
            FaultException faultException = null;

            // Try twice at most.
            for (int nrTries = 0; nrTries < maxNrTries; nrTries++)
            {
                try
                {
                    if (proxy == null)
                    {
                        proxy = InitProxy();
                    }
                    proxy.Close();
                    return;
                }
                catch (FaultException ex)
                {
                    faultException = ex;
                    Trace.WriteLine(Utils.DescribeException(faultException));
                    proxy = null;
                }
                catch (CommunicationException ex)
                {
                    communicationException = ex;
                    Trace.WriteLine(Utils.DescribeException(communicationException));
                    proxy = null;
                }
            }
            throw communicationException ?? faultException;
        }

        public static TweezerState GetState()
        {
            CommunicationException communicationException = null;
            FaultException faultException = null;

            // Try twice at most.
            for (int nrTries = 0; nrTries < maxNrTries; nrTries++)
            {
                try
                {
                    if (proxy == null)
                    {
                        proxy = InitProxy();
                    }
                    return proxy.GetState();
                }
                catch (FaultException ex)
                {
                    faultException = ex;
                    Trace.WriteLine(Utils.DescribeException(faultException));
                    proxy = null;
                }
                catch (CommunicationException ex)
                {
                    communicationException = ex;
                    Trace.WriteLine(Utils.DescribeException(communicationException));
                    proxy = null;
                }
            }
            // Unlike the other forwarding calls, using up both attempts reports eDisconnected
            // instead of throwing.
            return TweezerState.eDisconnected;
        }

        public static void OpenApplication()
        {
            CommunicationException communicationException = null;
            FaultException faultException = null;

            // Try twice at most.
            for (int nrTries = 0; nrTries < maxNrTries; nrTries++)
            {
                try
                {
                    if (proxy == null)
                    {
                        proxy = InitProxy();
                    }
                    // No remote call is made: an existing proxy is accepted as is, and a null one
                    // is replaced through InitProxy, which launches the application when no
                    // endpoint answers.
                    return;
                }
                catch (FaultException ex)
                {
                    faultException = ex;
                    Trace.WriteLine(Utils.DescribeException(faultException));
                    proxy = null;
                }
                catch (CommunicationException ex)
                {
                    communicationException = ex;
                    Trace.WriteLine(Utils.DescribeException(communicationException));
                    proxy = null;
                }
            }
            throw communicationException ?? faultException;
        }

        public static void CloseApplication()
        {
            Exception exception = null;
            try
            {
               // Acts only on an existing proxy, so it never connects or launches; the proxy is
               // cleared on success and on failure, so the next call reconnects.
               if (proxy != null)
               {
                    proxy.CloseApplication();
                    proxy = null;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                Trace.WriteLine(Utils.DescribeException(exception));
                proxy = null;
                throw;
            }
        }

        //
        // Connection with the JS wrapper
        //
        
        //Takes in the filepaths from a javascript and sets it in its the relevant variables. Then when you 
        //start the launch application it launches with these.
        public static void SetInvariantDataDirectory(string path)
        {
            // Stored only for the next launch in LaunchApplication; an application that is already
            // running keeps the directories it was started with.
            invariantDataDirectory = path;
        }

        public static void SetVariantDataDirectory(string path)
        {
            // Used only when the invariant directory is also set; otherwise the launch passes no
            // directory arguments.
            variantDataDirectory = path;
        }
    }

}
