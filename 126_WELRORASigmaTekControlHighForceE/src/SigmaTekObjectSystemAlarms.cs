/*
 * Holds the PLC system alarm word as a tSystemAlarms value. Update casts the raw uint to the enum,
 * and the setter traces and notifies only when the value changes, so repeated identical updates
 * stay silent.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    public class SigmaTekObjectSystemAlarms : SigmaTekObject
    {
        #region properties

        private tSystemAlarms _value;

        public tSystemAlarms Value
        {
            get { return _value; }
            set { if (_value != value) { _value = value; 
                    Trace.WriteLine(String.Format("SystemAlarms = {0}", Value));
                    OnPropertyChanged(nameof(Value)); } }
        }
        #endregion
        #region ctor
        public SigmaTekObjectSystemAlarms()
        {
            this.Type = typeof(tSystemAlarms);
        }
        #endregion

        public override void Update(uint uiData)
        {
            this.Value = (tSystemAlarms)uiData;
        }
        #region overrides
        public override string ToString()
        {
            // Formats the value as eight hex digits plus the enum's own text; for example, raw 26
            // becomes 0x0000001A followed by that text in parentheses.
            return String.Format("0x{0:X08} (= {1})", (uint)Value, Value);
        }
        #endregion

    }
}
