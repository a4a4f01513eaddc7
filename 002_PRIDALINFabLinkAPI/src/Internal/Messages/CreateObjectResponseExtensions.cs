/*
 * Turns a CreateObjectResponse into its reply message. It copies the caller's data ID, maps the
 * acknowledgement to an ack code and maps each error to a code and text entry.
 */
using System.Linq;
using PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
    internal static class CreateObjectResponseExtensions
    {
        public static ObjectManager_CreateObject_OmToTool_Reply ToXml(
            this CreateObjectResponse response,
            uint dataId)
        {
            return new ObjectManager_CreateObject_OmToTool_Reply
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
