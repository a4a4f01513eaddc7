/*
 * Event data that passes the given ErrorMsgContainer to listeners through a read-only field.
 */
using System;

namespace WELRORA.Lib
{
    public class ErrorListChangedEventArgs : EventArgs
    {
        public readonly ErrorMsgContainer ErrorMsgContainer;

        public ErrorListChangedEventArgs(ErrorMsgContainer errorMsgContainer)
        {
            ErrorMsgContainer = errorMsgContainer;
        }
    }
}
