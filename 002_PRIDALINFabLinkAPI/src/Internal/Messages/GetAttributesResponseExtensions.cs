/*
 * Builds the reply to a host's get-attributes request from a GetAttributesResponse. It fills
 * either the error list or the object results, never both.
 */
using System.Linq;
using PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
    internal static class GetAttributesResponseExtensions
    {
        public static ObjectManager_GetAttributesFromHost_Reply ToXml(
            this GetAttributesResponse response,
            uint dataId)
        {
            var result = new ObjectManager_GetAttributesFromHost_Reply
            {
                DATAID = dataId,
                AckCode = response.Acknowledge ? (byte)0 : (byte)1
            };

            // Any error suppresses the results. With errors, Objects is left unset; without them,
            // ErrorList is left unset rather than empty.
            if (response.ErrorList.Any())
            {
                result.ErrorList = response.ErrorList
                    .Select(x => new ReplyErrorListError { Code = x.Code, Text = x.Text })
                    .ToArray();
            }
            else
            {
                // Each object becomes an ID plus one node per attribute. The node's Name is the
                // key, and its Item is the value converted by ObjectManager.ToSecsItem.
                result.Objects = response.ObjectAttributeValues
                    .Select(x => new ObjectManager_ResultObject
                    {
                        ID = x.ObjectIdentifier,
                        AttributeValue = x.AttributeValues
                            .Select(y => new ObjectManager_AttributeNode
                            {
                                Name = y.Key,
                                Item = ObjectManager.ToSecsItem(y.Value)
                            })
                            .ToArray()
                    })
                    .ToArray();
            }

            return result;
        }
    }
}
