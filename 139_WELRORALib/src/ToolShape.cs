/*
 * Flags for tool shape. Undefined is zero and Straight is the only bit defined.
 */
using System;
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [Flags]
    [ComVisible(false)]
    public enum ToolShape
    {
       Undefined = 0,
       Straight = 1,
    }
}
