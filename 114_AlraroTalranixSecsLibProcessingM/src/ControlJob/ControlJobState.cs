/*
 * Flags enum of control job states: each state is its own bit so IsInState can test a mask, while
 * AttributeItemValue gives the sequential number 0 to 5 used as the attribute value.
 */
using System;
using System.ComponentModel;

using Alraro.Common;
using Alraro.Talranix.SecsLib.Common.Utils;

namespace Alraro.Talranix.SecsLib.ProcessingManagement.ControlJob
{
	[Flags]
	public enum ControlJobState
	{
        [EditorBrowsable(EditorBrowsableState.Never)]
        [AttributeItemValue(-1)]
		[EnumValueStringRepresentation("Null")] // -> for internal use
		Null = 0,

		[AttributeItemValue(0)]
		[EnumValueStringRepresentation("Queued")]
		Queued = 1,

		[AttributeItemValue(1)]
		[EnumValueStringRepresentation("Selected")]
		Selected = 2,

		[AttributeItemValue(2)]
        [EnumValueStringRepresentation("Waiting for Start")]
		WaitingForStart = 4,

		[AttributeItemValue(3)]
		[EnumValueStringRepresentation("Executing")]
		Executing = 8,

		[AttributeItemValue(4)]
		[EnumValueStringRepresentation("Paused")]
		Paused = 16,

		[AttributeItemValue(5)]
		[EnumValueStringRepresentation("Completed")]
		Completed = 32,

		/// <summary>
		/// Composite mask 2|4|8|16 = 30; Queued and Completed fall outside it.
		/// </summary>
		Active = Selected | WaitingForStart | Executing | Paused
	}
}
