using System;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// One shared generator for noise and random picks, so values drawn in quick succession
        /// do not repeat (new Random() instances made in the same tick share their seed).
        /// </summary>
        public static readonly Random Random = new Random();
    }
}
