/*
 * Lookup entry whose sub-state is a SystemStateSubStateProductiveTime value; the base class stores
 * it as an integer and SubState casts it back.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.SigmaInterfaces;


namespace WELRORA.SemiE10SystemStateManager
{
    public class LookupStructProductiveTime : LookupStruct<LookupStructProductiveTime>
    {
        #region public 
        public SystemStateSubStateProductiveTime SubState
        {
            get { return (SystemStateSubStateProductiveTime)SubStateAsInt; }
            // Writes only when the value changes; the enum round-trips through the base integer.
            set { if (SubState != value) SubStateAsInt = (int)value; }
        }

        public override void InitializeFromStrings(string lookupString, string subStateString)
        {
            // Enum.Parse is case-sensitive and also accepts numeric strings; an unknown name
            // throws ArgumentException and a null throws ArgumentNullException.
            var subState = (SystemStateSubStateProductiveTime)Enum.Parse(typeof(SystemStateSubStateProductiveTime), subStateString);
            Initialize(lookupString, (int)subState);
        }

        public LookupStructProductiveTime() 
        {
        }
        public LookupStructProductiveTime(LookupStructProductiveTime p) : base(p)
        {
        }

        public override string ToString()
        {
            // Shows the enum name, then a colon and the lookup string in single quotes.
            return string.Format("{0}: '{1}'", SubState, LookupString);
        }
        #endregion
    }
}
