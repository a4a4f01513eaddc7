/*
 * Immutable event data naming an LED by index and whether it should be on.
 */
using System;

using WELRORA.SharedClasses;

namespace WELRORA.CoreCondorSigma
{
	#region Public Classes
	public class SetLedEventArgs : EventArgs
	{
		public readonly int Index;
		public readonly bool On;
		public SetLedEventArgs(int index, bool on)
		{
			Index = index;
			On = on;
		}
	}
	#endregion
}
