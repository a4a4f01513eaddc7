using System;
using Alraro.Talranix.SecsLib.Communication;

namespace Alraro.Talranix.SecsLib.Communication.Secs1
{
	/// <summary>
	/// Used to count the duration of a Secs connection process since last activities
	/// </summary>
	internal class Timers
	{
		/// <summary>
		/// Reply timer is per instance while the inter-block timer below is static and shared by
		/// every Timers object.
		/// </summary>
		private uint m_replyTimer = (uint)Environment.TickCount;
		public bool replyTimerSet;
		public static bool interBlockTimerSet = false;
		private static uint m_interBlockTimer = (uint)Environment.TickCount;

		public static void ResetInterBlockTimer()
		{
			m_interBlockTimer = (uint)System.Environment.TickCount;
		}

		public void ResetReplyTimer()
		{
			m_replyTimer = (uint)System.Environment.TickCount;
		}

		#region Properties

		/// <summary>
		/// Returns the number of milliseconds passed since the last executed ResetInterBlockTimer command
		/// </summary>
		public static uint InterBlockTimer
		{
			// Unsigned subtraction wraps, so elapsed time stays correct across the TickCount
			// rollover as long as it is under about 49.7 days.
			get { return (uint)System.Environment.TickCount - m_interBlockTimer; }
		}

		/// <summary>
		/// Returns the number of milliseconds passed since the last executed ResetReplyTimer command
		/// </summary>
		public uint ReplyTimer
		{
			get { return (uint)System.Environment.TickCount - m_replyTimer; }
		}

		#endregion

	}
}
