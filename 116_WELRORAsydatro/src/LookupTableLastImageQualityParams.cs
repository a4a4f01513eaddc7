/*
 * A dictionary keyed by string holding ImageQualityParams values, serializable, with an explicit
 * public parameterless constructor.
 */
using System;
using WPFMediaKit.DirectShow.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;
using WELRORA.UtilsManaged;


namespace WELRORA.sydatro
{
	[Serializable]
	public class LookupTableLastImageQualityParams : SerializableDictionary<string, ImageQualityParams>
	{
		public LookupTableLastImageQualityParams()
		{
		}
	}
}
