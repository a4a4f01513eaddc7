using System;
using System.Diagnostics.CodeAnalysis;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    /// <summary>
    /// Wraps the PLC output word as tSystemOutputs; it is used both for the output states and for
    /// the ignore mask.
    /// </summary>
    public class SigmaTekObjectSystemOutputs : SigmaTekObject
    {
        #region properties

        private tSystemOutputs _value;

        public tSystemOutputs Value
        {
            get { return _value; }
            // Notifies only when the value differs, so unchanged polls don't refresh bindings.
            set { if (_value != value) { _value = value; OnPropertyChanged(nameof(Value)); } }
        }
        #endregion
        #region ctor
        public SigmaTekObjectSystemOutputs() 
        {
            this.Type = typeof(tSystemOutputs);
        }
        #endregion

        public override void Update(uint value)
        {
            this.Value = (tSystemOutputs)value;
        }
        #region overrides

        /// <summary>
        /// Returns the value of the underlying SigmaTek system variable as a string that
        /// the SigmaTek library will use to write it to the PLC.
        /// </summary>
        /// <returns>the value</returns>
        public override string ToString()
        {
            return String.Format("0x{0:X08} (= {1})", (uint)Value, Value);
        }
        #endregion

    }
}
