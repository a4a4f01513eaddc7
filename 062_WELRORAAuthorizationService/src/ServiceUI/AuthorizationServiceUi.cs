/*
 * Public entry point of the authorization component. Initialize builds the container, resolves the
 * signing, serialization and authorization services, switches serialization to binary, and hands
 * the file paths, serial number and both helper services to the internal authorization service.
 * Every other member forwards straight to that service, so Initialize must run before any query or
 * interception.
 */
using System.Collections.Generic;
using Castle.DynamicProxy;
using WELRORA.AuthorizationService.Bootstrapper;
using WELRORA.AuthorizationService.Services;
using WELRORA.NuGet.DataSigningService.ServiceUI;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.AuthorizationService.ServiceUI
{
    public class AuthorizationServiceUi : IAuthorizationServiceUi
    {
        /// <summary>
        /// Set only by Initialize; every forwarding member dereferences it.
        /// </summary>
        private IAuthorizationService _authorizationService;
        public void Initialize(string configurationFile, string signatureFile, string dspSerialNumber)
        {
            var bootstrapper = new AuthorizationServiceContainer().Bootstrap();
            bootstrapper.Build();

            //Resolve other services
            IDataSigningServiceUi dataSigningService = bootstrapper.Resolve<IDataSigningServiceUi>();
            ISerializationServiceUi serializationService = bootstrapper.Resolve<ISerializationServiceUi>();
            _authorizationService = bootstrapper.Resolve<IAuthorizationService>();

            // The authorization service deserializes the decoded configuration through this same
            // instance, so the configuration file must hold binary-serialized data.
            serializationService.Initialize(SerializationType.Binary);

            //Initialize services
            _authorizationService.Initialize(configurationFile, signatureFile, dspSerialNumber, dataSigningService, serializationService);

            //Ready to use
        }

        public bool IsServiceAuthorized(string serviceId) => _authorizationService.IsServiceAuthorized(serviceId);

        public List<string> GetAuthorizedServiceIds() => _authorizationService.GetAuthorizedServiceIds();

        public List<SoftwareFeatureModel> GetAllAuthorizationRequiringServices() => _authorizationService.GetAllAuthorizationRequiringServices();

        public void Intercept(IInvocation invocation) => _authorizationService.Intercept(invocation);
    }
}
