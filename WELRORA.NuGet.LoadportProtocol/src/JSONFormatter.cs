using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WELRORA.NuGet.LoadportProtocol
{
    /// <summary>
    /// Builds the JSON messages of the load port: the names are the path from the group to the
    /// part, the last argument is the value, e.g. MkMessage("Cycle", "Load", "Start") gives
    /// {"Cycle":{"Load":"Start"}} and MkMessage("Belt", "MagazinePresent", true) gives
    /// {"Belt":{"MagazinePresent":true}}.
    /// </summary>
    public static class JSONFormatter
    {
        public static readonly Encoding Encoding = Encoding.UTF8;

        public static string MkMessage(string group, object value)
        {
            return Nest(value, group);
        }

        public static string MkMessage(string group, string part, object value)
        {
            return Nest(value, group, part);
        }

        public static string MkMessage(string group, string part, string item, object value)
        {
            return Nest(value, group, part, item);
        }

        private static string Nest(object value, params string[] path)
        {
            JToken token = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            for (int i = path.Length - 1; i >= 0; i--)
            {
                token = new JObject { { path[i], token } };
            }
            return token.ToString(Formatting.None);
        }
    }
}
