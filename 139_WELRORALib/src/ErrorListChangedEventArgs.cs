/*
 * Event data carrying an ErrorMsgContainer, held in a public readonly field that the constructor
 * sets once.
 */
using System;
using System.Runtime.InteropServices;
using WELRORA.Interfaces;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public class ErrorListChangedEventArgs : EventArgs
    {
        public readonly ErrorMsgContainer ErrorMsgContainer;

        public ErrorListChangedEventArgs(ErrorMsgContainer errorMsgContainer)
        {
            this.ErrorMsgContainer = errorMsgContainer;
        }
    }
}
