/*
 * Event data that hands listeners the methodsWithCurrentHead collection as given, without copying
 * it.
 */
using System;
using System.Collections.Generic;

namespace WELRORA.Lib
{
    public class AvailableMethodsChangedEventArgs : EventArgs
    {
        public readonly ICollection<BaseMethod> methodsWithCurrentHead;

        public AvailableMethodsChangedEventArgs(ICollection<BaseMethod> methodsWithCurrentHead)
        {
            this.methodsWithCurrentHead = methodsWithCurrentHead;
        }
    }
}
