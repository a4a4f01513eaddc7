/*
 * Event data that carries a single object reference for handlers of object-related events.
 */
using System;

namespace Alraro.Talranix.SecsLib.ObjectServices
{
    public class OssObjectEventArgs : EventArgs
    {
        public OssObject Object { get; private set; }

        public OssObjectEventArgs(OssObject obj)
        {
            Object = obj;
        }
    }
}
