using System.Reflection;
using System.Xml;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The value limited to min..max; for example 1.5 clipped to 0..1 gives 1.
        /// </summary>
        public static double clip(this double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// <see cref="XmlUtils.HandleUnhandledElement"/> as an extension of the reader.
        /// </summary>
        public static void HandleUnhandledElement(this XmlReader reader, string elementName, MemberInfo type, bool throwException = false, bool logError = true)
        {
            XmlUtils.HandleUnhandledElement(reader, elementName, type, throwException, logError);
        }
    }
}
