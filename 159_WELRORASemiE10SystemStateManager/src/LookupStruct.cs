/*
 * Holds lookup entries made of a lookup string and a sub-state stored as an integer, and reads
 * lists of them from XML. FromStrings is a factory that maps a class name to one of five concrete
 * subclasses, and each subclass parses the sub-state name into its own enum. ReadLookupStruct
 * walks the child elements of a parent the reader has already entered, builds one entry per
 * element from its attributes and stops at the first end tag. Equality and hashing use only the
 * string and the integer, while the generic base also requires the other object to be of its own
 * type when compared as an object.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.SigmaInterfaces;


namespace WELRORA.SemiE10SystemStateManager
{
    public abstract class LookupStruct : IEquatable<LookupStruct>
    {
        /// <summary>
        /// Underlying integer of whichever sub-state enum the subclass uses; each subclass casts it
        /// back in its typed SubState property.
        /// </summary>
        public int SubStateAsInt;

        /// <summary>
        /// Each subclass parses subState into its own enum here and then stores both values through
        /// Initialize.
        /// </summary>
        public abstract void InitializeFromStrings(string lookupString, string subState);

        protected LookupStruct()
        {
        }

        protected LookupStruct(int subStateAsInt)
        {
            SubStateAsInt = subStateAsInt;
        }

        /// <summary>
        /// Copies both values, so the new instance compares equal to p.
        /// </summary>
        protected LookupStruct(LookupStruct p)
        {
            this.LookupString   = p.LookupString;
            this.SubStateAsInt = p.SubStateAsInt;
        }

        public string LookupString 
        {
            get;
            set;
        }

        protected void Initialize(string lookupString, int subState)
        {
            SubStateAsInt = subState;
            LookupString = lookupString;
        }

        /// <summary>
        /// className must match one of the five subclass names exactly, case included; any other
        /// name throws with ClassNameNotFound. Errors from parsing the sub-state come from the
        /// subclass's Enum.Parse and pass through unchanged.
        /// </summary>
        internal static LookupStruct FromStrings(string className, string lookupString, string subStateString)
        {
            switch (className)
            {
                case "LookupStructUnscheduledDownTime":
                    {
                        var on = new LookupStructUnscheduledDownTime();
                        on.InitializeFromStrings(lookupString, subStateString);
                        return on;
                    }
                case "LookupStructScheduledDownTime":
                    {
                        var on = new LookupStructScheduledDownTime();
                        on.InitializeFromStrings(lookupString, subStateString);
                        return on;
                    }
                case "LookupStructEngineeringTime":
                    {
                        var on = new LookupStructEngineeringTime();
                        on.InitializeFromStrings(lookupString, subStateString);
                        return on;
                    }
                case "LookupStructStandbyTime":
                    {
                        var on = new LookupStructStandbyTime();
                        on.InitializeFromStrings(lookupString, subStateString);
                        return on;
                    }
                case "LookupStructProductiveTime":
                    {
                        var on = new LookupStructProductiveTime();
                        on.InitializeFromStrings(lookupString, subStateString);
                        return on;
                    }
                default:
                    throw new SemiE10ToStacklightStateMapperException("className '" + className + "' not expected", SemiE10ToStacklightStateMapperErrors.ClassNameNotFound);
            }
        }

        /// <summary>
        /// The reader must already be inside the parent element, and every child element must be
        /// named nameOfClass, or it throws XmlElementNotFound. The first end tag of any kind ends
        /// the list, so children are expected to be empty elements. For example, a parent holding
        /// two empty LookupStructStandbyTime elements yields two entries, and the parent's end tag
        /// is consumed. If the input ends before any end tag, it throws UnExpectedSituation.
        /// </summary>
        internal static List<T> ReadLookupStruct<T>(XmlReader reader, string nameOfClass) where T : LookupStruct
        {
            List<T> theList = new List<T>();

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string currentElementName = reader.Name;
                        if (currentElementName != nameOfClass)
                            throw new SemiE10ToStacklightStateMapperException("elementName '" + currentElementName + "' not expected", SemiE10ToStacklightStateMapperErrors.XmlElementNotFound);

                        // Missing attributes stay null and are passed on as null, so a missing
                        // SubState fails in Enum.Parse.
                        string lookupString = null;
                        string subState     = null;
                        for (int i = 0; i < reader.AttributeCount; i++)
                        {
                            reader.MoveToAttribute(i);

                            switch (reader.Name)
                            {
                                case "LookupString":
                                    lookupString = reader.Value;
                                    break;
                                case "SubState":
                                    subState    = reader.Value;
                                    break;
                                // Any other attribute is ignored.
                                default:
                                    break;
                            }
                        }

                        // The cast works only when T is the subclass that FromStrings builds for
                        // nameOfClass; any other T throws InvalidCastException.
                        theList.Add((T)FromStrings(nameOfClass, lookupString, subState));
                        break;
                    case XmlNodeType.EndElement:
                        // Consumes the parent's end tag, so the caller's reader moves past this
                        // section.
                        reader.ReadEndElement();
                        return theList;
                    default:
                        break;
                }
            }                                                                                                        

            throw new SemiE10ToStacklightStateMapperException("Unexpected situation", SemiE10ToStacklightStateMapperErrors.UnExpectedSituation);
        }

        #region IEquatable
        /// <summary>
        /// Compares only the two values, not the runtime types, so entries of different subclasses
        /// with equal values count as equal here.
        /// </summary>
        public bool    Equals(LookupStruct other)
        {
            if (LookupString != other.LookupString)
                return false;
            if (SubStateAsInt != other.SubStateAsInt)
                return false;

            return true;
        }

        public override bool Equals(object other)
        {
            if (!(other is LookupStruct))
                return false;
            return Equals((LookupStruct)other);
        }

        /// <summary>
        /// XOR of the string's hash (skipped when it is null) and the integer's hash, so entries
        /// that Equals treats as equal get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;

            if (LookupString != null)
                hash ^= LookupString.GetHashCode() ;
            hash ^= SubStateAsInt.GetHashCode();

            return hash;
        }

        #endregion
    }

    /// <summary>
    /// Narrows Equals(object) so that only instances of T can be equal; Equals(T) and the hash
    /// reuse the base comparison of values.
    /// </summary>
    public abstract class LookupStruct<T>: LookupStruct, IEquatable<T> where T : LookupStruct
    {
        #region IEquatable
        public bool    Equals(T other) { return base.Equals(other); }

        public override bool Equals(object other)
        {
            if (!(other is T))
                return false;
            return Equals((T)other);
        }

        public override int GetHashCode() { return base.GetHashCode(); }
        #endregion

        public LookupStruct(): base()
        {
        }

        public LookupStruct(T p): base(p)
        {
        }
    }
}
