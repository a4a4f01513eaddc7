namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement
{
    using System.Collections;
    using System.Linq;

    /// <summary>
    /// Contains extension methods for the <see cref="object"/> type.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Checks whether the object is a valid GEM300 attribute value.
        /// </summary>
        /// <param name="o">The object to check.</param>
        /// <returns>True if the object is a valid GEM300 attribute value. Otherwise false.</returns>
        public static bool IsValidAttributeValue(this object o)
        {
            // Type patterns never match null, so a null value falls to the default branch and
            // returns false.
            switch (o)
            {
                case bool _:
                case byte _:
                case ushort _:
                case uint _:
                case ulong _:
                case sbyte _:
                case short _:
                case int _:
                case long _:
                case float _:
                case double _:
                case string _:
                // This branch comes before the IEnumerable case, so strings and byte arrays are
                // accepted whole rather than item by item.
                case byte[] _:
                    return true;
                // Nested collections are checked recursively. An empty collection is valid, and a
                // null item makes the whole collection invalid.
                case IEnumerable enumerable:
                    return enumerable.Cast<object>().All(item => IsValidAttributeValue(item));
                default:
                    return false;
            }
        }
    }
}
