using System.IO;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// As <see cref="mkValidFileName(string)"/>, with the dots replaced by '_' too, so the
        /// name holds no extension.
        /// </summary>
        public static string mkValidFileNameWithoutDots(string name)
        {
            return mkValidFileName(name).Replace('.', '_');
        }

        /// <summary>
        /// The file name with all its extensions replaced by extension, e.g.
        /// ("C:\d\SA_1.sensorassembly.xml", ".fe.xml") gives "C:\d\SA_1.fe.xml".
        /// </summary>
        public static string ChangeMultipleExtensions(string fileName, string extension)
        {
            string name = Path.GetFileName(fileName);
            int dot = name.IndexOf('.');
            if (dot >= 0)
                name = name.Substring(0, dot);
            return Path.Combine(Path.GetDirectoryName(fileName) ?? string.Empty, name + extension);
        }

        /// <summary>
        /// The angle (°) brought into [0, 360), e.g. -20 gives 340.
        /// </summary>
        public static double NormateBetween0InclusiveAnd360(this double angle)
        {
            double result = angle % 360.0;
            return result < 0 ? result + 360.0 : result;
        }

        /// <summary>
        /// The angle (°) brought into [-180, 180), e.g. 270 gives -90.
        /// </summary>
        public static double NormateBetweenMinus180InclusiveAnd180(this double angle)
        {
            return NormateBetween0InclusiveAnd360(angle + 180.0) - 180.0;
        }
    }
}
