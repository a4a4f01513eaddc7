using System;
using System.IO;
using System.Reflection;
using System.Windows.Resources;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Pack URI of the root of the WPF resources of the type's assembly, ending in a slash:
        /// "pack://application:,,,/AssemblyName;component/".
        /// </summary>
        public static string TypeToResourceDirectoryInPackNotation(this Type type)
        {
            return TypeToResourceDirectoryInPackNotation(type.Assembly);
        }

        public static string TypeToResourceDirectoryInPackNotation(Assembly assembly)
        {
            return "pack://application:,,,/" + assembly.GetName().Name + ";component/";
        }

        /// <summary>
        /// Writes the WPF resource at the URI into the directory, under the resource's file name.
        /// An existing file is kept unless overwrite is set. A resource that does not exist throws
        /// IOException.
        /// </summary>
        public static void ExtractResource(Uri resourceUri, string directory, bool overwrite = true)
        {
            string path = Path.Combine(directory, Path.GetFileName(resourceUri.OriginalString));
            if (!overwrite && File.Exists(path))
            {
                return;
            }
            StreamResourceInfo info = System.Windows.Application.GetResourceStream(resourceUri);
            using (Stream source = info.Stream)
            using (FileStream target = File.Create(path))
            {
                source.CopyTo(target);
            }
        }
    }
}
