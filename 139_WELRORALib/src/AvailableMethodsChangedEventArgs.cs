/*
 * Event data carrying a collection of methods, held by reference in a public readonly field that
 * the constructor sets once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public class AvailableMethodsChangedEventArgs : EventArgs
    {
        public readonly ICollection<BaseMethod> methodsWithCurrentHead;
        public AvailableMethodsChangedEventArgs(ICollection<BaseMethod> methodsWithCurrentHead)
        {
            this.methodsWithCurrentHead = methodsWithCurrentHead;
        }
    }
}
