using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Exception class excusively used by the <see cref="SoftwareVersionMatcherForSimpleVersionNumber"/> objects.
    /// </summary>
    [Serializable]
#pragma warning disable CA1032 // Implement standard exception constructors, factory class should not worry about this.
    public class SoftwareVersionMatcherException
#pragma warning restore CA1032 // Implement standard exception constructors
        : UtilsManagedException
    {
        /// <summary>
        /// This constructor passes no message and no error code to the base class.
        /// </summary>
        public SoftwareVersionMatcherException()
        {
        }

        public SoftwareVersionMatcherException(String message)
            : base(message, UtilsManagedApplicationErrors.SoftwareVersionMatcherException)
        {
        }

        public SoftwareVersionMatcherException(String message, Exception inner)
            : base(message, UtilsManagedApplicationErrors.SoftwareVersionMatcherException, inner)
        {
        }

        /// <summary>
        /// Needed so the [Serializable] exception can be rebuilt on deserialization.
        /// </summary>
        protected SoftwareVersionMatcherException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Base class of classes to match a simple version number out of a file in a directory.
    /// </summary> 
    public abstract class SoftwareVersionMatcherForSimpleVersionNumber
    {
        /// <summary>
        /// Retrieve the version number from a file name in a structured way
        /// </summary>
        /// <param name="fileName">full filename of file</param>
        /// <returns>relevant integer version number</returns>
        public abstract int GetVersionFromFilename(string fileName);

        /// <summary>
        /// Returns the string that should be filled into the DirectoryInfo to search for all WELRORA DAQ files.
        /// </summary>
        /// <param name="baseFileName">formatted as 'WELRORA DAQ.exe'</param>
        private static void GetTemplates(string baseFileName, out string directorySearchMask)
        {
            // "WELRORA DAQ.exe" becomes "WELRORA DAQ*.exe", so any text between base name and
            // extension matches.
            var noExt = Path.GetFileNameWithoutExtension(baseFileName);
            var ext = Path.GetExtension(baseFileName);

            directorySearchMask = $"{noExt}*{ext}";
        }

        /// <summary>
        ///This routine retrieves from the passed <paramref name="directory"/> the file that matches the passed/expected <paramref name="baseFileName"/> and the highest
        /// version number following or included after <paramref name="baseFileName"/>
        /// <para>The version number of the file will be returned.</para>
        /// When no file matching the template can be found a <see cref="SoftwareVersionMatcherException"/> will be thrown.
        /// </summary>
        /// <param name="directory">where ms are stationed</param>
        /// <param name="baseFileName">base name template of the to be searched file</param>
        /// <param name="newestFile">found newest file</param>
        /// <returns>Found newest highest version number</returns>
        public int GetNewestVersion(string directory, string baseFileName, out string newestFile)
        {
            GetTemplates(baseFileName, out var directorySearchMask);

            var dinfo = new DirectoryInfo(directory);

            // Starting at 0 means only versions above 0 are taken. If none is, the exception below
            // is thrown.
            var highestVersion = 0;
            newestFile = null;
            // Only the top directory is searched. A missing directory makes GetFiles throw.
            foreach (var f in dinfo.GetFiles(directorySearchMask, SearchOption.TopDirectoryOnly))
            {
                // The unversioned base file also matches the mask and carries no version.
                if (string.Equals(f.Name, baseFileName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // Exceptions from the derived parser are not caught here, so one badly named
                // matching file ends the whole search.
                var foundVersion = GetVersionFromFilename(f.Name);
                // The strict comparison keeps the first file found when two share the highest
                // version.
                if (highestVersion < foundVersion)
                {
                    highestVersion = foundVersion;
                    newestFile = f.Name;
                }
            }

            if (newestFile != null)
            {
                return highestVersion;
            }

            throw new SoftwareVersionMatcherException(
                $"Cannot find a '{baseFileName}' file in '{directory}'");
        }
    }

    /// <summary>
    /// Version matcher object to handle files that have a version number directly after the expected base file name.
    /// </summary>
    public class SoftwareVersionMatcherForVersionNumberOnFixedLocation :
        SoftwareVersionMatcherForSimpleVersionNumber
    {
        private readonly int startIndex;
        private readonly int length;

        /// <summary>
        /// Construct a version matcher object to handle files that have a version number directly after the expected base file name.
        /// </summary>
        /// <param name="startIndex">where the version number starts</param>
        /// <param name="length">number of characters of version number</param>
        public SoftwareVersionMatcherForVersionNumberOnFixedLocation(int startIndex, int length)
        {
            this.startIndex = startIndex;
            this.length = length;
        }

        /// <inheritdoc />
        public override int GetVersionFromFilename(string fileName)
        {
            // For example, startIndex 12 and length 3 read "105" from "WELRORA DAQ105.exe". A
            // shorter name makes Substring throw, and non-digits make int.Parse throw.
            return int.Parse(fileName.Substring(this.startIndex, this.length));
        }
    }

    public static class SoftwareVersionMatcher_Major_Minor_Build_Revision
    {
        private static Version GetVersionFromFilename(string regex, string fileName)
        {
            // The pattern comes from GetTemplates, for example "WELRORA DAQ_(.*).exe". Group 1
            // takes the text between the underscore and the extension.
            Match m = Regex.Match(fileName, regex,
                                  RegexOptions.IgnoreCase);

            // A failed match still reports its groups, with an empty group 1. That splits into one
            // part and ends in the exception below.
            if (m.Groups.Count >= 2)
            {
                // "1_2_3" gives major 1, minor 2 and build 3. A fourth part becomes the revision,
                // and further parts are ignored.
                string[] vparts = m.Groups[1].Value.Split('_');
                if (vparts.Length >= 3)
                {
                    //version according to formating!
                    int major = int.Parse(vparts[0]);
                    int minor = int.Parse(vparts[1]);
                    int build = int.Parse(vparts[2]);
                    if (vparts.Length == 3)
                    {
                        // A three-part Version has revision -1, which compares below the same
                        // version with revision 0.
                        return new Version(major, minor, build);
                    }
                    int revision = int.Parse(vparts[3]);
                    return new Version(major, minor, build, revision);
                }
            }

            throw new SoftwareVersionMatcherException($"Cannot retrieve Version from '{fileName}'");
        }

        /// <summary>
        /// Returns the strings that should be filled into the DirectoryInfo to search for all WELRORA DAQ files and to match its name.
        /// </summary>
        /// <param name="baseFileName">formatted as 'WELRORA DAQ.exe'</param>
        private static void GetTemplates(string baseFileName, out string directorySearchMask, out string regex)
        {
            var noExt = Path.GetFileNameWithoutExtension(baseFileName);
            var ext = Path.GetExtension(baseFileName);

            // "WELRORA DAQ.exe" becomes "WELRORA DAQ_*.exe", which requires an underscore after
            // the base name.
            directorySearchMask = $"{noExt}_*{ext}";
            regex = $@"{noExt}_(.*){ext}";
        }

        /// <summary>
        /// This routine retrieves from the passed <paramref name="directory"/> the file that matches the passed/expected <paramref name="baseFileName"/> and the highest
        /// version number following or included after <paramref name="baseFileName"/>
        /// <para>When during execution any file is found to not be formatted as expected, a <see cref="ConfigurationException"/> is reported.</para>
        /// <para>When any file is found in a different formatting an error will be thrown to indicate that this algoritme has not
        /// been implemented correctly for the type of files returned by the search masks defined in <see cref="GetTemplates"/>.</para>
        /// <para>The <see cref="Version"/> number of the file will be returned.</para>
        /// When no file matching the template can be found a <see cref="SoftwareVersionMatcherException"/> will be thrown.
        /// </summary>
        /// <param name="directory">where ms are stationed</param>
        /// <param name="baseFileName">base name template of the to be searched file</param>
        /// <param name="newestFile">found newest file</param>
        /// <returns>Found newest highest version number</returns>
        public static Version GetNewestVersion(string directory, string baseFileName, out string newestFile)
        {
            GetTemplates(baseFileName, out var directorySearchMask, out var regex);

            var dinfo = new DirectoryInfo(directory);

            // Because of revision -1, a file named with 0_0_0 stays below this start value and is
            // never chosen.
            var highestVersion = new Version(0, 0, 0, 0);
            newestFile = null;
            foreach (var f in dinfo.GetFiles(directorySearchMask, SearchOption.TopDirectoryOnly))
            {
                // Each file is parsed on its own, so a malformed name is reported and skipped
                // instead of ending the search.
                try
                {
                    var foundVersion = GetVersionFromFilename(regex, f.Name);
                    if (highestVersion < foundVersion)
                    {
                        highestVersion = foundVersion;
                        newestFile = f.Name;
                    }
                }
                catch (SoftwareVersionMatcherException ex)
                {
                    Utils.ReportError(
                        new ConfigurationException($"The filename '{f.Name}' is not formatted as expected",
                                                   UtilsManagedApplicationErrors.FileNameFormattingError, ex));
                }
                catch (FormatException ex)
                {
                    Utils.ReportError(
                        new ConfigurationException($"The filename '{f.Name}' is not formatted as expected",
                                                   UtilsManagedApplicationErrors.FileNameFormattingError, ex));
                }
                catch (Exception ex)
                {
                    // Any other failure, such as an int.Parse overflow, is handed on and the loop
                    // continues with the next file.
                    Utils.HandleException(ex);
                }
            }

            if (newestFile != null)
            {
                return highestVersion;
            }

            // ReSharper disable once IdentifierTypo
            var baseNoExt = Path.GetFileNameWithoutExtension(baseFileName);
            // ReSharper disable once IdentifierTypo
            var baseExt = Path.GetExtension(baseFileName);

            // The message names the expected naming pattern.
            throw new SoftwareVersionMatcherException(
                $"Cannot find a '{baseNoExt}_<major>_<minor>_<build>{baseExt}' file in '{directory}'");
        }
    }
}
