using System;

namespace Syvelia
{
    public static class AssemblyInfo
    {
        /// <summary>
        /// Revision number of the build.
        /// </summary>
        public static String Revision { get { return "53"; } }

        public static String RevisionDate { get { return "2020/02/10 11:27:01"; } }   

        public static String BuildDate { get { return "2020/03/03 13:56:55"; } }

        public static String WCState { get { return "Unmodified"; } }

    }

}
