/*
 * Public contract of the authorization component: one-time setup from file paths and a serial
 * number, three authorization queries, and call interception through IInterceptor.
 */
using System.Collections.Generic;
using Castle.DynamicProxy;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.AuthorizationService.ServiceUI
{
    public interface IAuthorizationServiceUi: IInterceptor
    {
        void Initialize(string configurationFile, string signatureFile, string dspSerialNumber);
        bool IsServiceAuthorized(string serviceId);
        List<string> GetAuthorizedServiceIds();
        List<SoftwareFeatureModel> GetAllAuthorizationRequiringServices();
    }
}
