/*
 * Builds licence files in a fresh temporary directory for each test and initialises an
 * AuthorizationServiceUi from them. The tests check that, without a verified signature, it reports
 * no authorized services. They also check that, used as a Castle DynamicProxy interceptor, it
 * keeps a wrapped call from reaching its target. Each constructor replaces NLog's process-wide
 * configuration, and the assembly attribute makes tests in this assembly run one after another.
 */
using System;
using System.IO;
using System.Linq;
using Castle.DynamicProxy;
using NLog;
using NLog.Config;
using WELRORA.AuthorizationService.ServiceUI;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WELRORA.Exports.Tests
{
    public interface IGatedService
    {
        void Run();
    }

    public class GatedService : IGatedService
    {
        /// <summary>
        /// Matches the feature id that the test configuration enables.
        /// </summary>
        public string ServiceId => "TableMap";

        public bool HasRun { get; private set; }

        public void Run() => HasRun = true;
    }

    /// <summary>
    /// The licence files are made as the program reads them: a configuration that enables the
    /// service for this DSP, and a signature that does not verify against the embedded key.
    /// </summary>
    public class AuthorizationServiceTests : IDisposable
    {
        private const string Dsp = "DSP-0042";
        /// <summary>
        /// xunit makes a new instance for each test, so each test gets its own directory; Dispose
        /// deletes it with its contents.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "welrora-auth-" + Guid.NewGuid().ToString("N"));
        private readonly AuthorizationServiceUi _authorization = new AuthorizationServiceUi();

        public AuthorizationServiceTests()
        {
            // An empty configuration gives NLog no targets, so whatever the service logs is
            // discarded.
            LogManager.Configuration = new LoggingConfiguration();
            Directory.CreateDirectory(_dir);
            var serializer = new SerializationServiceUi();
            serializer.Initialize(SerializationType.Binary);
            byte[] model = serializer.Serialize(new ConfigurationModel
            {
                DspSerialNumber = Dsp,
                SoftwareFeatures = { new SoftwareFeatureModel { Id = "TableMap", IsEnabled = true } }
            });
            // No swaps: the 4-byte swap count 0, then the configuration as it is.
            File.WriteAllBytes(Path.Combine(_dir, "config.bin"), BitConverter.GetBytes(0).Concat(model).ToArray());
            File.WriteAllBytes(Path.Combine(_dir, "config.sig"), new byte[256]);
            // The DSP passed here is the same serial the configuration was written for.
            _authorization.Initialize(Path.Combine(_dir, "config.bin"), Path.Combine(_dir, "config.sig"), Dsp);
        }

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void An_unverified_licence_authorizes_no_service()
        {
            Assert.Empty(_authorization.GetAuthorizedServiceIds());
            Assert.False(_authorization.IsServiceAuthorized("TableMap"));
            Assert.Empty(_authorization.GetAllAuthorizationRequiringServices());
        }

        [Fact]
        public void A_licence_gated_call_does_not_run_without_a_verified_licence()
        {
            var service = new GatedService();
            // The authorization service is passed as the proxy's interceptor, so every call
            // through gated goes to it before the target.
            var gated = new ProxyGenerator().CreateInterfaceProxyWithTarget<IGatedService>(service, _authorization);

            gated.Run();

            // Run returned without an exception, yet the target's flag stayed false: the call was
            // stopped rather than failed.
            Assert.False(service.HasRun);
        }
    }
}
