/*
 * Base for the serializable filters. Each filter carries a Name and filters a sample array in one
 * of two ways: Apply takes a cutoff in Hz plus a sample rate, and ApplyByFk takes the normalized
 * cutoff fk. Each filter also writes and reads its settings as XML child elements. Subclasses
 * extend WriteXml by calling it first and pass elements they do not recognize to ReadXMLElement.
 * They build Equals and GetHashCode on the Name-only versions here.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using WELRORA.UtilsManaged;

namespace WELRORA.Dsp
{
    /// <summary>
    /// BaseDigitalFilter
    /// </summary>
    [Serializable()]
    [System.Xml.Serialization.XmlInclude(typeof(NoFilter))]
    [System.Xml.Serialization.XmlInclude(typeof(MovingAverageFilter))]
    [System.Xml.Serialization.XmlInclude(typeof(LowPassFilterFirstOrder))]
    [System.Xml.Serialization.XmlInclude(typeof(LowPassButterworthFilter))]
    [System.Xml.Serialization.XmlInclude(typeof(LowPassButterworthDirectForm2FilterImpl2))]
    [System.Xml.Serialization.XmlInclude(typeof(LowPassButterworthDirectForm2FiltFilt))]
    public abstract class BaseDigitalFilter : WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation, WELRORA.Interfaces.IDigitalFilter, ICloneable
    {
        /// <summary>
        /// Null means no name was set; the getter then fills in the runtime type name.
        /// </summary>
        private string _name;

        /// <summary>
        /// Name
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                // Lazy default: an unnamed LowPassFilterFirstOrder reports
                // "LowPassFilterFirstOrder", and ToString, XML output and equality all see that
                // value.
                if (_name == null)
                {
                    _name = GetType().Name;
                }
                return _name;
            }
            set
            {
                // PropertyChanged fires only on a real change; assigning the current name raises
                // nothing.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        protected BaseDigitalFilter()
        {
        }

        /// <summary>
        /// Reading source.Name fills in the source's default name if it is unset, so the copy takes
        /// that string; a null source leaves the name unset.
        /// </summary>
        protected BaseDigitalFilter(BaseDigitalFilter source)
        {
            if (source != null)
            {
                if (source.Name != null)
                {
                    Name = source.Name.Clone() as string;
                }
            }
        }

        /// <summary>
        /// Returns true only for a Name element, whose text becomes the name. Any other element
        /// goes to XmlUtils.HandleUnhandledElement with this runtime type, and false is returned.
        /// </summary>
        protected bool ReadXMLElement(string elementName, System.Xml.XmlReader reader)
        {
            if (elementName == "Name")
            {
                Name = reader.ReadString();
                return true;
            }
            else
            {
                XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
                return false;
            }
        }

        public abstract double[] Apply(double[] source, double sampleFrequency);

        public abstract double[] ApplyByFk(double[] source, double fk);

        public XmlSchema GetSchema()
        {
            return null;
        }

        public abstract void ReadXml(System.Xml.XmlReader reader);

        public virtual void WriteXml(XmlWriter writer)
        {
            if (Name != null)
            {
                writer.WriteElementString("Name", Name);
            }
        }

        public abstract object Clone();

        public bool Equals(BaseDigitalFilter other)
        {
            if ((object)other == null)
            {
                return false;
            }
            if (Name != other.Name)
            {
                return false;
            }
            return true;
        }

        public override bool Equals(object other)
        {
            if (!(other is BaseDigitalFilter))
            {
                return false;
            }
            return Equals((BaseDigitalFilter)other);
        }

        public override int GetHashCode()
        {
            int result = 0;
            if (Name != null)
            {
                result = result ^ Name.GetHashCode();
            }
            return result;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
