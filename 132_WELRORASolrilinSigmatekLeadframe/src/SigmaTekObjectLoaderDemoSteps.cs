/*
 * Holds a loader demo step received as a raw 32-bit value. Update casts the number to the step,
 * and the Value setter writes a trace line and raises a change notification.
 */
using System;
using System.Diagnostics;
using WELRORA.SigmaTek.Base;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
	public enum tLoaderDemoSteps : uint
	{
		Lds_Undefined = 0,
		Lds_EjectLeadframe = 1,
		Lds_RetractLeadframe = 2,
		Lds_MagToNextSlot = 3,
		Lds_WaitMagToNextSlot = 4,
		Lds_RemoveMagazine = 5,
		Lds_WaitRemoveMagazine = 6,
	}

	public class SigmaTekObjectLoaderDemoSteps : SigmaTekObject
	{
		private tLoaderDemoSteps _value;
		public tLoaderDemoSteps Value
		{
			get { return _value; }
			set
			{
				// Setting the same step again writes no trace line and raises no notification.
				if (_value != value)
				{
					_value = value;
					Trace.WriteLine(string.Format("LoaderDemoStep = {0}", Value));
					OnPropertyChanged("Value");
				}
			}
		}

		public SigmaTekObjectLoaderDemoSteps()
			: base()
		{
			Type = typeof (tLoaderCommands);
		}
		public override void Update(UInt32 uiData)
		{
			Value = (tLoaderDemoSteps) uiData;
		}

		public override string ToString()
		{
			// For example, step 3 formats as "0x00000003 (= Lds_MagToNextSlot)".
			return string.Format("0x{0:X08} (= {1})", (UInt32) Value, Value);
		}
	}
}
