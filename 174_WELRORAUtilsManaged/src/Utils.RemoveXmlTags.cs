using System.Text.RegularExpressions;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>The text of an XML fragment without its tags (markup between '&lt;' and '&gt;' is dropped).</summary>
        public static string RemoveXMLTagsFromString(string xml)
        {
            if (xml == null)
                return null;
            return Regex.Replace(xml, "<[^>]*>", string.Empty);
        }
    }
}
