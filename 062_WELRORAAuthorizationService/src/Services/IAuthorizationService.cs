/*
 * Internal contract the public wrapper forwards to. Initialize receives the paths, the expected
 * serial number and the signing and serialization services that the queries use, and IInterceptor
 * lets the same object gate intercepted calls.
 */
using Castle.DynamicProxy;
using System.Collections.Generic;
using WELRORA.NuGet.DataSigningService.ServiceUI;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.AuthorizationService.Services
{
    internal interface IAuthorizationService: IInterceptor
    {
        void Initialize(string configurationFile, string signatureFile, string dspSerialNumber,
            IDataSigningServiceUi dataSigningService, ISerializationServiceUi serializationService);
        bool IsServiceAuthorized(string serviceId);
        List<string> GetAuthorizedServiceIds();
        List<SoftwareFeatureModel> GetAllAuthorizationRequiringServices();
    }
}
