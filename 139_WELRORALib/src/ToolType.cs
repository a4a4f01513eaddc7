/*
 * Flag enum of tool kinds with one bit each, so ShearTool | Tweezer is 5.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [Flags]
    [ComVisible(false)]
    public enum ToolType
    {
       None = 0,
       ShearTool = 1,
       Pendulum = 2,
       Tweezer = 4,
    }
}
