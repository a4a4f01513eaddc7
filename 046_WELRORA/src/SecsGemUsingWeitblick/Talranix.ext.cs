/*
 * Helpers for building and unpacking SECS items. SingleEntryArrayToOneElement unwraps a value that
 * must arrive as a one-element array and reports a map data error otherwise.
 * GetAttrRequestItemForStripMap builds an attribute request as a list of the object spec, the
 * type, the id in its own list, two qualifier triples and the requested attribute names, which
 * StringsToItemList turns into ASCII items.
 */
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;

namespace WELRORA.SecsGemUsingWeitblick
{
	public static class TalranixExtension
	{
		public static T SingleEntryArrayToOneElement<T>(T[] a)
		{
			if (a == null)
			{
				throw new SecsGemUsingTalranixException("Error while receiving map data, array = null", ApplicationErrors.ErrorInMapData)
				{
					SecsGemErrorClassification = UtilsManaged.SecsGemErrorClassification.MapDataError
				};
			}
			// An empty array and a two-element one both land here, and the message carries the
			// length.
			if (a.Length != 1)
			{
				throw new SecsGemUsingTalranixException(string.Format("Error while receiving map data, array.length = {0}", a.Length), ApplicationErrors.ErrorInMapData)
				{
					SecsGemErrorClassification = UtilsManaged.SecsGemErrorClassification.MapDataError
				};
			}
			return a[0];
		}

		public static Item GetAttrRequestItemForStripMap(string objSpec, string objType, string objId, string substrateType, string originLocation, IEnumerable<string> requestedAttributes)
		{
			var list = new List<Item>();

			list.Add(new AsciiItem(objSpec));
			list.Add(new AsciiItem(objType));

			list.Add(new ListItem(new Item[]
				{
					new AsciiItem(objId)
				}));

			// Each qualifier is a name, its value and a UInt1 zero, with SubStrateType ahead of
			// OriginLocation.
			list.Add(new ListItem(new List<Item>{
				new ListItem(new List<Item> {
					new AsciiItem("SubStrateType"),
					new AsciiItem(substrateType),
					new UInt1Item(0),
				}),
				new ListItem(new List<Item> {
					new AsciiItem("OriginLocation"),
					new AsciiItem(originLocation),
					new UInt1Item(0),
				}),
			}));

			list.Add(new ListItem(StringsToItemList(requestedAttributes)));

			return new ListItem(list);
		}
		private static List<Item> StringsToItemList(IEnumerable<string> strings)
		{
			var items = new List<Item>();
			foreach (var one in strings)
			{
				items.Add(new AsciiItem(one));
			}
			return items;
		}
	}
}
