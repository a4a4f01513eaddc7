/*
 * Maps a SetAttributesResponse onto its reply message, with the caller's data ID and AckCode 0
 * when acknowledged or 1 otherwise. Every error is copied as a code and text pair into an array
 * that is empty when there are none.
 */
using System.Linq;
using PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
    internal static class SetAttributesResponseExtensions
    {
        public static ObjectManager_SetAttribute_OmToTool_Reply ToXml(
            this SetAttributesResponse response,
            uint dataId)
        {
            return new ObjectManager_SetAttribute_OmToTool_Reply
            {
                DATAID = dataId,
                AckCode = response.Acknowledge ? (byte)0 : (byte)1,
                ErrorList = response.ErrorList
                    .Select(x => new ReplyErrorListError { Code = x.Code, Text = x.Text })
                    .ToArray()
            };
        }
    }
}
