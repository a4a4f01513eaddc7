/*
 * A shared xUnit collection fixture that opens a VFLCommunicationServer on a free loopback port,
 * connects the module's services to it through a SecsGemImplUsingFabLink, and records everything
 * the tool sends. Server events fill Variables, Events, Acks and the ordered Log. AnswerTool
 * replies to GEM300 manager requests, using Replies or a default ack code 0, and keeps each
 * message in ToolRequests. The bond tester is a proxy whose interceptor records calls in
 * TesterCalls and serves recipes from TesterRecipes. Tests read these collections with Next and
 * poll with Eventually, both limited by MaxWait.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Castle.DynamicProxy;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.VFLCommunication;
using PRIDALIN.FabLink.VFLCommunication.ExtendedServices;
using WELRORA.ApplicationService.Models;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.SecsGemUsingFabLink.Bootstrap;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.SecsGemUsingFabLink.Services;
using WELRORA.SigmaInterfaces;
using Xunit;

namespace WELRORA.SecsGemUsingFabLink.Tests
{
    /// <summary>
    /// 003's server half on 127.0.0.1 stands in for the FabLink server and its fab host; the
    /// module's services come from its own container and are joined as SecsGemUsingFablinkService
    /// joins them (whose WPF collection binding does not run under Mono, so its settings step is
    /// done here). One connection for all tests: the GEM300 managers are cached per process.
    /// </summary>
    [CollectionDefinition(nameof(FabLinkLoopback))]
    public class FabLinkCollection : ICollectionFixture<FabLinkLoopback>
    {
    }

    public sealed class FabLinkLoopback : IDisposable
    {
        /// <summary>
        /// Limits both Next and Eventually, so a missing message fails a test after 15 seconds
        /// instead of blocking it.
        /// </summary>
        internal static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(15);

        public FabLinkLoopback()
        {
            Server = new VFLCommunicationServer();
            int port = FreePort();
            // The server must be open before the client is pointed at the port.
            Assert.True(Server.Open(port), "the server half did not open");
            // Each variable is stored as a (name, value) pair and logged as "name=value". A null
            // SemiValue gives a null value and "name=" in the log.
            Server.VariablesReceived += (s, e) => e.Variables.ForEach(v => { Variables.Add((v.Name, v.SemiValue?.Value)); Log.Enqueue(v.Name + "=" + v.SemiValue?.Value); });
            Server.CollectionEventReceived += (s, e) => { Events.Add(e.CENAME); Log.Enqueue(e.CENAME); };
            Server.RemoteCommandAckReceived += (s, e) => Acks.Add(Convert.ToByte(e.Acknowledge.Value));
            Server.ControlInformationReceived += (s, e) => Log.Enqueue(e.Info.RequestedControlState.ToString());
            // The four manager message types are answered from the start, before the tool
            // connects, so that no GEM300 request it sends goes unanswered.
            AnswerTool<ToolToCarrierManagerMessage, CarrierManagerToToolMessage>();
            AnswerTool<ToolToSubstrateManagerMessage, SubstrateManagerToToolMessage>();
            AnswerTool<ToolToJobManagerMessage, JobManagerToToolMessage>();
            AnswerTool<ToolToObjectManagerMessage, ObjectManagerToToolMessage>();

            // The port is passed as the host port, so the tool connects to this fixture's server.
            Impl = NewImpl(port);
            // The container must be built before anything is resolved from it.
            var container = new SecsGemUsingFablinkSetupContainer().Bootstrap();
            container.Build();
            Client = container.Resolve<ISecsGemUsingFablinkCommunicationClientService>();
            Carriers = container.Resolve<ISecsGemUsingFablinkCarrierManagementService>();
            ProcessJobs = container.Resolve<ISecsGemUsingFablinkProcessJobService>();
            Substrates = container.Resolve<ISecsGemUsingFablinkSubstrateTrackingService>();
            Objects = container.Resolve<ISecsGemUsingFablinkObjectService>();
            Terminal = container.Resolve<ISecsGemUsingFablinkTerminalService>();
            Recipes = container.Resolve<ISecsGemUsingFablinkProcessProgramManagementService>();

            // The client is initialised first; its HostInterfaceCommunication is read afterwards
            // and handed to each of the other services.
            Client.InitializeSecsGemUsingFablinkCommunicationClientService(Impl);
            var host = Client.HostInterfaceCommunication;
            Recipes.InitializeSecsGemUsingFablinkProcessProgramManagementService(host, Impl);
            Terminal.InitializeSecsGemUsingFablinkProcessProgramManagementService(host, Impl);
            Objects.InitializeSecsGemUsingFablinkObjectService(host, Impl);
            Carriers.InitializeSecsGemUsingFablinkCarrierManagementService(host, null, Impl);
            // Process jobs also receive the carrier and client services resolved above.
            ProcessJobs.InitializeSecsGemUsingFablinkProcessJobService(host, Carriers, Client, Impl);
            Substrates.InitializeSecsGemUsingFablinkSubstrateTrackingService(host, Impl);
            var map = new MapVariableNameToFieldNameServiceUI();
            // The mapping service gets an empty set of mappings.
            map.InitializeConfiguration(new MapVariableNamesToFieldNamesSettings { MapVariableNameToFieldNamesConfigurationSettings = new ObservableCollection<MapVariableNameToFieldNamesSettings>() });
            Client.InjectMapVariableNameToFieldNameService(map);
        }

        public VFLCommunicationServer Server { get; }
        public SecsGemImplUsingFabLink Impl { get; }
        public ISecsGemUsingFablinkCommunicationClientService Client { get; }
        public ISecsGemUsingFablinkCarrierManagementService Carriers { get; }
        public ISecsGemUsingFablinkProcessJobService ProcessJobs { get; }
        public ISecsGemUsingFablinkSubstrateTrackingService Substrates { get; }
        public ISecsGemUsingFablinkObjectService Objects { get; }
        public ISecsGemUsingFablinkTerminalService Terminal { get; }
        public ISecsGemUsingFablinkProcessProgramManagementService Recipes { get; }

        /// <summary>The machine: every call the module makes on it, by method name.</summary>
        public BlockingCollection<(string Name, object[] Arguments)> TesterCalls { get; } = new BlockingCollection<(string, object[])>();
        public Dictionary<string, byte[]> TesterRecipes { get; } = new Dictionary<string, byte[]>();

        public BlockingCollection<(string Name, object Value)> Variables { get; } = new BlockingCollection<(string, object)>();
        public BlockingCollection<string> Events { get; } = new BlockingCollection<string>();
        public BlockingCollection<byte> Acks { get; } = new BlockingCollection<byte>();
        /// <summary>Everything the tool sent, in order: variables as name=value, events, requested control states.</summary>
        public ConcurrentQueue<string> Log { get; } = new ConcurrentQueue<string>();
        /// <summary>The GEM300 requests the tool sent to FabLink, by request name.</summary>
        public BlockingCollection<XElement> ToolRequests { get; } = new BlockingCollection<XElement>();
        /// <summary>The host's answer to a request, by request name; otherwise an acknowledge.</summary>
        public ConcurrentDictionary<string, string> Replies { get; } = new ConcurrentDictionary<string, string>();

        internal SecsGemImplUsingFabLink NewImpl(int port)
        {
            // Errors starts as an empty collection.
            var impl = new SecsGemImplUsingFabLink { Errors = new ObservableCollection<SecsGemReportableError>() };
            // A proxy without a target sends every member call on the tester to the Tester
            // interceptor.
            impl._bondTester = new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IRemotelyControllableBondTester>(new Tester(this));
            impl._ipAddress = "127.0.0.1";
            impl._hostPortNumber = port;
            impl._portNumber = 5000;
            // The persistence folder name includes the server port, and Dispose deletes it.
            impl._persistentStorageFolderPath = Path.Combine(Path.GetTempPath(), "SecsGemPersistence" + Server.Port);
            return impl;
        }

        /// <summary>
        /// Listening on port 0 makes the operating system pick an unused port, which is read back
        /// and released for the server to open.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Takes items in arrival order and returns the first one that matches. Items that do not
        /// match are taken out and lost to later calls. The remaining time is clamped at zero
        /// because TryTake rejects negative timeouts other than -1; for example, with 3 seconds
        /// left it waits at most 3 seconds for the next item.
        /// </summary>
        internal static T Next<T>(BlockingCollection<T> items, Func<T, bool> match)
        {
            var end = DateTime.UtcNow + MaxWait;
            while (items.TryTake(out var item, end - DateTime.UtcNow < TimeSpan.Zero ? TimeSpan.Zero : end - DateTime.UtcNow))
            {
                if (match(item))
                {
                    return item;
                }
            }
            throw new System.TimeoutException("nothing matching arrived in time");
        }

        /// <summary>
        /// Checks the condition every 20 ms until it holds or MaxWait passes. The final assertion
        /// checks it once more, so a condition met at the very end still passes.
        /// </summary>
        internal static void Eventually(Func<bool> condition)
        {
            var end = DateTime.UtcNow + MaxWait;
            while (!condition() && DateTime.UtcNow < end)
            {
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(condition(), "not reached in time");
        }

        private void AnswerTool<TFromTool, TToTool>()
            where TFromTool : ManagerMessageBase, new()
            where TToTool : ManagerMessageBase, new()
        {
            Server.MessageProvider.Register<TFromTool>(received =>
            {
                // The message text is parsed as XML, and only a Request element gets a reply.
                var xml = XElement.Parse(received.Message.Message);
                if (xml.Name == "Request")
                {
                    // A request with no Name attribute is looked up under the empty string.
                    string name = (string)xml.Attribute("Name") ?? string.Empty;
                    string reply = Replies.TryGetValue(name, out var r) ? r : "<Reply AckCode=\"0\" />";
                    // The reply is sent without awaiting it.
                    Server.MessageProvider.SendReplyAsync(received, new TToTool { Message = reply });
                }
                // Every parsed message, request or not, is recorded after any reply has been sent.
                ToolRequests.Add(xml);
            });
        }

        /// <summary>
        /// Closes the client's host communication, then aborts the server, then deletes the
        /// persistence folder and its contents.
        /// </summary>
        public void Dispose()
        {
            (Client.HostInterfaceCommunication as IDisposable)?.Dispose();
            Server.Abort();
            if (Directory.Exists(Impl._persistentStorageFolderPath))
            {
                Directory.Delete(Impl._persistentStorageFolderPath, true);
            }
        }

        /// <summary>The machine's recipe store and remote control, recording every call.</summary>
        private sealed class Tester : IInterceptor
        {
            private readonly FabLinkLoopback loopback;

            public Tester(FabLinkLoopback loopback) => this.loopback = loopback;

            /// <summary>
            /// Every call is recorded first. Only the three members handled below set a return
            /// value.
            /// </summary>
            public void Intercept(IInvocation invocation)
            {
                var args = invocation.Arguments;
                loopback.TesterCalls.Add((invocation.Method.Name, args));
                switch (invocation.Method.Name)
                {
                    case nameof(IRemotelyControllableBondTester.GetRecipeByName):
                        // An unknown recipe name returns null.
                        invocation.ReturnValue = loopback.TesterRecipes.TryGetValue((string)args[0], out var recipe) ? recipe : null;
                        break;
                    case nameof(IRemotelyControllableBondTester.UploadRecipeToImport):
                        // Uploading stores the bytes under the recipe name, replacing any earlier
                        // upload with that name, and returns a completed task with result true.
                        loopback.TesterRecipes[(string)args[0]] = (byte[])args[1];
                        invocation.ReturnValue = System.Threading.Tasks.Task.FromResult(true);
                        break;
                    // The property getter is named get_OnlineRemote; it always reports the machine
                    // as online for remote control.
                    case "get_" + nameof(IRemotelyControllableBondTester.OnlineRemote):
                        invocation.ReturnValue = true;
                        break;
                }
            }
        }
    }
}
