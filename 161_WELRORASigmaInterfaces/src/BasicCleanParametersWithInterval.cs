/*
 * Extends the basic clean parameters with a repeat Interval and a flag for running at the start of
 * a test method, and gives them their own editor control. Its ReadXMLElement handles the two new
 * element names and passes every other name down to the base, so the inherited ReadXml loop reads
 * all three values. WriteXml appends the new elements after the base ones. Equality, hashing and
 * ToString likewise build on the base results.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    public class BasicCleanParametersWithInterval : BasicCleanParameters, IEquatable<BasicCleanParametersWithInterval>
    {
        #region Serialization

        public bool PerformAtStartOfTestMethod { get; set; }

        public int Interval { get; set; }

        private UserControl _userControl;

        /// <summary>
        /// Replaces the base editor with one bound to this object, created on first access and
        /// cached. The base UserControlBasicCleanParameters property still yields its own separate
        /// control.
        /// </summary>
        public override UserControl UserControl
        {
            get
            {
                return _userControl ?? (_userControl = new UserControlBasicCleanParametersWithInterval {DataContext = this});
            }
        }

        #endregion

        #region Constructors
        public BasicCleanParametersWithInterval()
        {
        }
        /// <summary>
        /// Converts a basic instance by copying only Duration, which leaves Interval at 0 and
        /// PerformAtStartOfTestMethod false.
        /// </summary>
        public BasicCleanParametersWithInterval(BasicCleanParameters other) : base(other)
        {
        }
        public BasicCleanParametersWithInterval(BasicCleanParametersWithInterval other) : base(other)
        {
            PerformAtStartOfTestMethod = other.PerformAtStartOfTestMethod;
            Interval = other.Interval;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Hides the base FromXml so that calls through this type produce the derived class, whose
        /// ReadXMLElement override knows the extra elements.
        /// </summary>
        public static new BasicCleanParametersWithInterval FromXml(XmlReader reader)
        {
            BasicCleanParametersWithInterval result = new BasicCleanParametersWithInterval();
            result.ReadXml(reader);
            return result;
        }
        #endregion

        #region IXmlSerializable
        public override bool ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case "Interval": Interval = Int32.Parse(reader.ReadString(), CultureInfo.InvariantCulture); return true;
                // Boolean.Parse accepts the "True"/"False" text that WriteXml produces, in any
                // letter case.
                case "PerformAtStartOfTestMethod": PerformAtStartOfTestMethod = Boolean.Parse(reader.ReadString()); return true;
                default: return base.ReadXMLElement(elementName, reader);
            }
        }
        public override void WriteXml(XmlWriter writer)
        {
            // Base elements come first, but reading matches elements by name, so element order is
            // not relied on.
            base.WriteXml(writer);
            writer.WriteElementString("Interval", Interval.ToString());
            writer.WriteElementString("PerformAtStartOfTestMethod", PerformAtStartOfTestMethod.ToString());
        }
        #endregion

        #region Equality
        public bool Equals(BasicCleanParametersWithInterval other)
        {
            // The base check compares Duration.
            if (!base.Equals(other))
            {
                return false;
            }
            if (Interval != other.Interval)
            {
                return false;
            }
            if (PerformAtStartOfTestMethod != other.PerformAtStartOfTestMethod)
            {
                return false;
            }
            return true;
        }
        public override bool Equals(object other)
        {
            if (!(other is BasicCleanParametersWithInterval))
            {
                return false;
            }
            return Equals((BasicCleanParametersWithInterval)other);
        }
        public override int GetHashCode()
        {
            // Combines the parts with XOR; Interval hashes to itself and the flag to 1 or 0. So
            // Interval 2 with true and Interval 3 with false both contribute 3, which is allowed
            // because equal hashes need not mean equal objects.
            return base.GetHashCode() ^ Interval.GetHashCode() ^ PerformAtStartOfTestMethod.GetHashCode();
        }
        #endregion

        #region Misc
        public override string ToString()
        {
            // Starts from the base text, giving for example "Duration: 2.5;Interval:
            // 3;PerformAtStartOfTestMethod: True;".
            StringBuilder descriptionBuilder = new StringBuilder(base.ToString());
            descriptionBuilder.AppendFormat("{0}: {1};", "Interval", Interval);
            descriptionBuilder.AppendFormat("{0}: {1};", "PerformAtStartOfTestMethod", PerformAtStartOfTestMethod);
            return descriptionBuilder.ToString();
        }
        #endregion
    }
}
