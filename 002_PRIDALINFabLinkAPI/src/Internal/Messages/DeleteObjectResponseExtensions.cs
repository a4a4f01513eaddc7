/*
 * Converts a DeleteObjectResponse into its reply message. The data ID comes from the caller,
 * Acknowledge true gives AckCode 0 and false gives 1, and each error becomes a code and text pair.
 */
using System.Linq;
using PRIDALIN.FabLink.API.GEM300.ObjectManagement.Requests;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
	internal static class DeleteObjectResponseExtensions
	{
		public static ObjectManager_DeleteObject_Reply ToXml(
			this DeleteObjectResponse response,
			uint dataId)
		{
			return new ObjectManager_DeleteObject_Reply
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
