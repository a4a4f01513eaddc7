using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;

namespace WELRORA.WaferMapImportInf
{
    /// <summary>
    /// A named colour offered when editing bin code colours.
    /// </summary>
    public class MediaColorHelper
    {
        public string Name { get; set; }

        public Color Color { get; set; }

        /// <summary>
        /// The named colours of WPF (the X11/Unix colour names), sorted by name.
        /// </summary>
        public static List<MediaColorHelper> GetAllUnixX11NamedColorValues()
        {
            return typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => new MediaColorHelper { Name = p.Name, Color = (Color)p.GetValue(null, null) })
                .OrderBy(c => c.Name)
                .ToList();
        }

        public override string ToString() => Name;
    }
}
