using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Every error code the program can report: the enums marked with <see cref="ErrorCategoryAttribute"/>,
    /// one line per value, "ccc.nnn: Enum.Name" (category number and error number right-aligned in three
    /// places, as the error clearing permissions key on them).
    /// </summary>
    public static class ApplicationErrorByCategory
    {
        public static List<string> GetListWithAllPossibleErrorCodes()
        {
            return GetListWithAllPossibleErrorCodes(AppDomain.CurrentDomain.GetAssemblies());
        }

        public static string GetStringWithAllPossibleErrorCodes(IEnumerable<Assembly> assemblies)
        {
            return string.Join(Environment.NewLine, GetListWithAllPossibleErrorCodes(assemblies));
        }

        private static List<string> GetListWithAllPossibleErrorCodes(IEnumerable<Assembly> assemblies)
        {
            var lines = new List<string>();
            foreach (Type enumType in assemblies.SelectMany(GetLoadableTypes).Where(t => t.IsEnum))
            {
                var attribute = enumType.GetCustomAttribute<ErrorCategoryAttribute>();
                if (attribute == null)
                {
                    continue;
                }
                // Aliases share a value: each error number is listed once, under its first name.
                foreach (var value in Enum.GetValues(enumType).Cast<Enum>().Distinct())
                {
                    lines.Add($"{(int)attribute.ErrorCategory,3}.{Convert.ToInt32(value),3}: {enumType.Name}.{Enum.GetName(enumType, value)}");
                }
            }
            lines.Sort(StringComparer.Ordinal);
            return lines;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
