/*
 * Reads object attributes over FabLink in two ways. GetAttributesFromHostAsync asks the host for a
 * strip map's MapData through the object services, using the fixed request built by
 * GetStripMapTemplate. GetAttributesFromFabLinkAsync asks the object manager for one named
 * attribute of any object type. Initialization must run with a non-null host communication before
 * either reader is used, since it obtains both FabLink interfaces and registers the handler for
 * host-initiated attribute requests. Both readers use only the first returned object and its first
 * attribute value.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.ObjectManagement;
using PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests;
using PRIDALIN.FabLink.VFLCommunication;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.UtilsManaged45;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    public class SecsGemUsingFablinkObjectService : ISecsGemUsingFablinkObjectService
    {
        private IObjectServices _fabLinkObjectServices;

        private IObjectManager _fablinkObjectManager;

        private SecsGemImplUsingFabLink _secsGemImplUsingFabLink;

        public void InitializeSecsGemUsingFablinkObjectService(IHostInterfaceCommunication hostInterfaceCommunication, SecsGemImplUsingFabLink secsGemImplUsingFabLink)
        {
            // With a null communication nothing is assigned, so all three fields stay null.
            if (hostInterfaceCommunication != null)
            {
                _secsGemImplUsingFabLink = secsGemImplUsingFabLink;
                _fablinkObjectManager = hostInterfaceCommunication.GetObjectManager();
                _fabLinkObjectServices = hostInterfaceCommunication.GetObjectServices();
                // From here on, host-initiated GetAttributes requests are routed to
                // OnGetAttributesByHostAsync.
                _fabLinkObjectServices.RegisterGetAttributes(OnGetAttributesByHostAsync);
            }
        }

        private Task<GetAttributesResponse> OnGetAttributesByHostAsync(GetAttributesRequest getAttributesRequest, CancellationToken token)
        {
            return Task.Run(() => GetAttributesResponse.ForFailure(new[] { new ReplyError(123uL, "Something broken") }));
        }

        public async Task<string> GetAttributesFromHostAsync(string objId, CancellationToken cancellationToken)
        {
            // Stays empty when the host does not acknowledge, so a rejected request and empty map
            // data look the same to the caller.
            string substrateMapDataString = string.Empty;
            GetAttributesResponse getAttributesResponse = await _fabLinkObjectServices.GetAttributesFromHostAsync(GetStripMapTemplate(objId), cancellationToken).ConfigureAwait(false);
            if (getAttributesResponse.Acknowledge)
            {
                ObjectAttributeValues objectAttributeValues = getAttributesResponse.ObjectAttributeValues.FirstOrDefault();
                // An empty object list or a null value gives an empty string, using null-conditional
                // access as in GetAttributesFromFabLinkAsync.
                substrateMapDataString = objectAttributeValues?.AttributeValues?.FirstOrDefault().Value?.ToString() ?? string.Empty;
            }
            return substrateMapDataString;
        }

        private GetAttributesRequest GetStripMapTemplate(string objId)
        {
            string ownerSpecifier = "";
            string objectType = "StripMap";
            string attributeName = "MapData";
            Utils45.LogFunctionCall("ObjSpec: '" + ownerSpecifier + "', ObjectType: '" + objectType + "', objId: '" + objId + "'", GetType(), "GetStripMapTemplate");
            // Only objId varies: the request always asks for MapData of type StripMap with an
            // empty owner specifier, filtered to substrate type Strip and origin location
            // LowerLeft.
            return new GetAttributesRequest(objectType)
            {
                OwnerSpecifier = ownerSpecifier,
                ObjectIdentifiers = { objId },
                AttributeFilters =
                {
                    new AttributeFilter("SubStrateType", "Strip", ValueRelationship.Equal),
                    new AttributeFilter("OriginLocation", "LowerLeft", ValueRelationship.Equal)
                },
                AttributeNames = { attributeName }
            };
        }

        public async Task<string> GetAttributesFromFabLinkAsync(string objectType, string objId, string attributeName, CancellationToken cancellationToken)
        {
            // Names one object and one attribute, with no filters or owner specifier, unlike the
            // strip map template.
            GetAttributesRequest getAttributesRequest = new GetAttributesRequest(objectType);
            getAttributesRequest.ObjectIdentifiers.Add(objId);
            getAttributesRequest.AttributeNames.Add(attributeName);
            // Without ConfigureAwait(false), the continuation resumes on the caller's captured
            // context if there is one.
            GetAttributesResponse getAttributesResponse = await _fablinkObjectManager.GetAttributesAsync(getAttributesRequest, cancellationToken);
            // Remains empty on an unacknowledged reply; only the acknowledged path can turn it
            // into null.
            string result = string.Empty;
            if (getAttributesResponse.Acknowledge)
            {
                ObjectAttributeValues objectAttributeValues = getAttributesResponse.ObjectAttributeValues.FirstOrDefault();
                // No object or a null attribute value yields null instead of an empty string, so
                // callers can receive either one.
                result = objectAttributeValues?.AttributeValues?.FirstOrDefault().Value?.ToString();
            }
            return result;
        }
    }
}
