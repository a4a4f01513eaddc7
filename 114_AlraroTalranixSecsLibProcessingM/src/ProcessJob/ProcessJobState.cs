/*
 * Flags enum of process job states, one bit each, plus composite masks that group them;
 * AttributeItemValue carries a separate sequential number used as the attribute value, which is
 * not the bit value.
 */
using System;
using System.ComponentModel;

using Alraro.Common;
using Alraro.Talranix.SecsLib.Common.Utils;

namespace Alraro.Talranix.SecsLib.ProcessingManagement.ProcessJob
{
	[Flags]
	public enum ProcessJobState
	{
        /// <summary>
        /// Zero has no bit, so a bit test against Null is always false.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [AttributeItemValue(-1)]
		[EnumValueStringRepresentation("Null")] // -> internal use only
		Null	= 0x000,
		
        [AttributeItemValue(0)]
		[EnumValueStringRepresentation("Queued")]
		Queued	= 0x001,
		
        [AttributeItemValue(1)]
		[EnumValueStringRepresentation("SettingUp")]
		SettingUp = 0x002,
        
        [AttributeItemValue(2)]
        [EnumValueStringRepresentation("Waiting For Start")]
        WaitingForStart = 0x004,
		
        [AttributeItemValue(3)]
		[EnumValueStringRepresentation("Processing")]
		Processing = 0x008,
		
        [AttributeItemValue(4)]
		[EnumValueStringRepresentation("Processed")]
		ProcessComplete = 0x010,
		
        /// <summary>
        /// The attribute numbering goes from 4 to 6 here; 5 is not assigned.
        /// </summary>
        [AttributeItemValue(6)]
        [EnumValueStringRepresentation("Pausing")]
        Pausing = 0x020,

		[AttributeItemValue(7)]
		[EnumValueStringRepresentation("Paused")]		
        Paused = 0x040,
		
        [AttributeItemValue(8)]
        [EnumValueStringRepresentation("Stopping")]
		Stopping = 0x080,
		
        [AttributeItemValue(9)]
        [EnumValueStringRepresentation("Aborting")]
        Aborting = 0x100,

		[AttributeItemValue(10)]
		[EnumValueStringRepresentation("Stopped")]
		Stopped = 0x200,

		[AttributeItemValue(11)]
		[EnumValueStringRepresentation("Aborted")]
		Aborted	= 0x400,

		/// <summary>
		/// Composite masks: Executing = 0x00E, Pause = 0x060, Active = 0x1EE, PostActive = 0x610,
		/// so Queued (0x001) belongs to none of them and a test such as (state &amp; Active) &gt; 0
		/// separates running jobs from finished ones.
		/// </summary>
		Executing = SettingUp | WaitingForStart | Processing,
		Pause = Pausing | Paused,
		Active = Executing | Pause | Stopping | Aborting,
		PostActive = ProcessComplete | Stopped | Aborted
	}
}
