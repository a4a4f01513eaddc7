/*
 * Event data that passes the given IMUsAndMethodsCollection to listeners through a read-only
 * field, without copying it.
 */
using System;

namespace WELRORA.Lib
{
    public class MuAndOrMethodsChangedEventArgs : EventArgs
    {
        public readonly IMUsAndMethodsCollection MusAndMethodsCollection;

        public MuAndOrMethodsChangedEventArgs(IMUsAndMethodsCollection musAndMethodsCollection)
        {
            MusAndMethodsCollection = musAndMethodsCollection;
        }
    }
}
