/*
 * Declares serializable error records: a display action with a suggested solution, and a flattened
 * error message that stores its timestamp as ticks.
 */
using System.Collections.Generic;
using WELRORA.Interfaces;
using WELRORA.ResultCodesCore;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    #region Classes
    public enum EnAction
    {
        ShowToUser,
        HideFromUser,
    }
    [System.Serializable]
	public class ErrorMsgHandlingInfo
	{
		public string Solution { get; set; }
		public EnAction enAction { get; set; }

		/// <summary>
		/// Returns a new, empty dictionary on each call, so callers can fill it without sharing
		/// state.
		/// </summary>
		public static Dictionary<EnError, ErrorMsgHandlingInfo> GetDefaultErrorMsgHandlingInfo()
		{
			return new Dictionary<EnError, ErrorMsgHandlingInfo>();
		}
	}
    [System.Serializable]
	[ComVisible(true)]
	public class ErrorMsg
	{
		public long TimeStamp { get; set; }
		public EnError enError { get; set; }
		public string ErrorString { get; set; }
		public ErrorMsg(ErrorMsgExtended e)
		{
			// The DateTime is reduced to its Ticks count, so the serialized value is a plain long.
			TimeStamp = e.TimeStamp.Ticks;
			enError = e.enError;
			ErrorString = e.ErrorString;
		}
		public ErrorMsg() { }
	}
    #endregion
}
