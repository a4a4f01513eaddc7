/*
 * Event arguments that carry the ITool involved in a tool change, in a readonly field.
 */
using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public class ToolChangedEventArgs : EventArgs
    {
        public readonly ITool tool;

        public ToolChangedEventArgs(ITool tool)
        {
            this.tool = tool;
        }
    }
}
