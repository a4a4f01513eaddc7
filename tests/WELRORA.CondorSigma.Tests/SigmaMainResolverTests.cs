/*
 * Registers the resolver's part of the main module in a small container, then checks the resolver:
 * a module resolved by id wraps the same service instance as its interface, keyed communicators
 * are built from a parameter dictionary, resolving before loading throws, and the configuration
 * service round-trips a services file. LoadResolver builds the container, resolves the resolver
 * from it and hands that same container back through LoadSigmaMainResolver; every test except the
 * failing one calls it afresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using WELRORA.MainContainer.Bootstrap;
using WELRORA.MainContainer.Resolver;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.NuGet.Communication;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.InfrastructureModels;
using Xunit;

namespace WELRORA.CondorSigma.Tests
{
    /// <summary>
    /// The main resolver as the application loads it: services by interface, software modules by
    /// id, communicators by key, and the service configuration file. The main module's container
    /// also holds service UIs whose types need WPF, which Mono lacks, so these tests register the
    /// resolver's part of the module the way <see cref="SigmaMainModule"/> does, with one service UI.
    /// </summary>
    public class SigmaMainResolverTests
    {
        private static ISigmaMainResolver LoadResolver()
        {
            var container = new GenericContainerBuilder();
            // All registrations must come before Build; the resolver is then resolved from the
            // very container it is loaded with.
            container.RegisterSingleInstanceService<SigmaMainResolver, ISigmaMainResolver>();
            container.RegisterSingleInstanceService<ApplicationConfigurationServiceUI, IApplicationConfigurationServiceUI>();
            // Keyed by communication type; the communicator test resolves this key with a
            // parameter dictionary.
            container.RegisterKeyedService<SocketClientCommunicationServiceAsync, ICommunicationServiceAsync>(CommunicationType.Socket_Client);
            container.RegisterSingleInstanceService<MapVariableNameToFieldNameServiceUI, IMapVariableNameToFieldNameServiceUI>();
            // The map service UI is registered both as its own interface and, wrapped as an
            // application service UI, under its service id, so the tests can check that both paths
            // reach one instance.
            container.RegisterKeyedService<ApplicationServiceUi<IMapVariableNameToFieldNameServiceUI>, IApplicationServiceUi>(ServiceIds.MapVariablesToFieldNames);
            container.Build();
            var resolver = container.Resolve<ISigmaMainResolver>();
            // Until this call the resolver has no container, and resolving throws
            // InvalidOperationException.
            resolver.LoadSigmaMainResolver(container);
            return resolver;
        }

        [Fact]
        public void ResolvesTheSoftwareModuleOfAnIdAsTheServiceOfItsInterface()
        {
            var resolver = LoadResolver();

            // MapVariableNamesToFieldNames is another name of MapVariablesToFieldNames.
            var module = resolver.ResolveService(ServiceIds.MapVariableNamesToFieldNames);

            // Assert.Same proves the module wraps the singleton service, not a second instance.
            var service = Assert.IsType<ApplicationServiceUi<IMapVariableNameToFieldNameServiceUI>>(module).Service;
            Assert.Same(resolver.ResolveService<IMapVariableNameToFieldNameServiceUI>(), service);
            // Loading the shared classes must complete within one second.
            Assert.True(module.LoadSharedClassesAsync(this).Wait(1000));
        }

        [Fact]
        public void GivesTheCommunicatorOfAKeyMadeFromTheParameters()
        {
            // The dictionary keys name the parameters the communicator is built with.
            var communicator = LoadResolver().ResolveServiceKeyed<ICommunicationServiceAsync>(CommunicationType.Socket_Client,
                new Dictionary<string, object>
                {
                    { "hostName", "127.0.0.1" }, { "port", 1 }, { "inBufferSize", 64 }, { "numberOfSendsForManualFlush", 5 },
                });

            Assert.IsType<SocketClientCommunicationServiceAsync>(communicator);
        }

        [Fact]
        public void ResolvingBeforeTheContainerIsLoadedFails()
        {
            // A resolver that never had a container loaded.
            Assert.Throws<InvalidOperationException>(() => new SigmaMainResolver().ResolveService<ISigmaMainResolver>());
        }

        [Fact]
        public void ConfigurationFileKeepsTheServicesAndTheirSettings()
        {
            var resolver = LoadResolver();
            resolver.ResolveApplicationConfigurationModule();
            var configuration = resolver.ApplicationConfigurationServiceUI;
            // A fresh folder per run keeps runs from sharing a file; the finally block removes it.
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                var defaults = new ApplicationServiceConfigurationModel();
                // With no file yet, the read returns the very defaults object it was given.
                Assert.Same(defaults, configuration.ReadConfigurationFile(defaults, directory, "Application", "ApplicationConfiguration.json"));

                // Without a model, an empty configuration is written only while there is no file.
                configuration.SaveConfigurationFile(null, directory, "Application", "ApplicationConfiguration.json");
                // Saving null with no file present writes a configuration with no services.
                Assert.Empty(configuration.ReadConfigurationFile(defaults, directory, "Application", "ApplicationConfiguration.json").ApplicationServices);

                defaults.ApplicationServices["TableMap"] = new ApplicationServiceBaseModel
                {
                    ServiceId = "TableMap", IsEnabled = true, Settings = new JObject { ["Rows"] = 3 },
                };
                configuration.SaveConfigurationFile(defaults, directory, "Application", "ApplicationConfiguration.json");
                // With a file now present, saving null leaves it unchanged, so the read below
                // still finds TableMap.
                configuration.SaveConfigurationFile(null, directory, "Application", "ApplicationConfiguration.json");

                // Even with null defaults, the stored services and their JSON settings come back
                // from the file.
                var read = configuration.ReadConfigurationFile(null, directory, "Application", "ApplicationConfiguration.json");
                var tableMap = read.ApplicationServices["TableMap"];
                Assert.True(tableMap.IsEnabled);
                Assert.Equal(3, (int)tableMap.Settings["Rows"]);
                Assert.True(File.Exists(Path.Combine(directory, "Application", "ApplicationConfiguration.json")));
            }
            finally
            {
                // Guards the delete for the case where the test fails before anything was written.
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
        }
    }
}
