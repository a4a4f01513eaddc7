/*
 * Builds the file names and search patterns for result code pictures: 'RCOD_', the group and code
 * numbers each padded to six digits, and an extension, with '?' wildcards used for searching. For
 * example, group 12, code 3 and extension png give RCOD_000012_000003.png. The group pattern
 * matches every picture of one group.
 */
using System;
using System.Windows;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Drawing.Drawing2D;
using WELRORA.SPCModel.Services;

namespace WELRORA.SPCModel.ViewModels
{
    public static class ResultcodeUtilities
    {
        public static String GetResultcodePicture(int groupnr, byte codenr)
        {
            return GetResultcodePicture(groupnr, codenr, "???");
        }

        public static String GetResultcodePicture(int groupnr, byte codenr, String extension)
        {
            return String.Format("RCOD_{0:D6}_{1:D6}.{2}", groupnr,codenr, extension);
        }

        public static String GetResultcodeGroupPicture(int groupnr)
        {
            return String.Format("RCOD_{0:D6}_??????.???", groupnr);
        }

        public static String ChangeGroupNumberInFilename(String filename, int fromgroupnr, int togroupnr)
        {
            if (String.IsNullOrEmpty(filename))
            {
                return null;
            }
            // Replaces every occurrence of the padded old group prefix; for example, group 5 to
            // group 8 turns RCOD_000005 into RCOD_000008.
            return filename.Replace(String.Format("RCOD_{0:D6}", fromgroupnr), String.Format("RCOD_{0:D6}", togroupnr));
        }
    }
}
