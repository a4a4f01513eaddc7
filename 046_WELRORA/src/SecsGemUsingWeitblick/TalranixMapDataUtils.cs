/*
 * Pulls a single attribute value out of a received map-data reply. ParseMapData walks the nested
 * lists by position and checks the acknowledge code first, throwing a map data error unless it is
 * Ok. It then returns the object id through the out parameter and the attribute's value as the
 * result.
 */
using System.Diagnostics;
using Alraro.Talranix.SecsLib.Items;

namespace WELRORA.SecsGemUsingWeitblick
{
	static class TalranixMapDataUtils
	{
		private static readonly TraceSwitch tsTalranix = new TraceSwitch("logTalranix", "");

		public static string ParseMapData(Item item, out string objectId)
		{
			var jobResult = item as ListItem;
			var deviceIdObjId = jobResult[0] as ListItem;
			var ackDataResult = jobResult[1] as ListItem;
			CommAck ack;
			// A binary acknowledge takes its first byte; any other format must be a one-element
			// ushort array, which SingleEntryArrayToOneElement enforces.
			if (ackDataResult[0].Format == ItemFormat.Binary)
			{
                // For S12F1
				ack = (CommAck)((byte[])ackDataResult[0].Value)[0];
			}
			else
			{
                // For S12F17
				ack = (CommAck)TalranixExtension.SingleEntryArrayToOneElement((ushort[])ackDataResult[0].Value);
			}
			if (ack != CommAck.Ok)
			{
				throw new SecsGemUsingTalranixException(string.Format("Error while receiving map data, Ack = {0}", ack), ApplicationErrors.ErrorInMapData)
				{
					SecsGemErrorClassification = UtilsManaged.SecsGemErrorClassification.MapDataError
				};
			}

			var deviceId = deviceIdObjId[0] as ListItem;
			objectId = deviceId[0].Value as string;
			Trace.WriteLine("objectId = '" + objectId + "'");
			var mapdata = deviceId[1] as ListItem;
			var mapItem = mapdata[0] as ListItem; // there is only 1 attribute returned
			var id = mapItem[0].Value as string;
			var val = mapItem[1].Value as string;
			if (tsTalranix.TraceInfo)
				Trace.WriteLine(id + ": '" + val + "'");
			return val;
		}
	}
}
