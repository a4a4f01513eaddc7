using System;
using System.Runtime.InteropServices;
using WELRORA.Interfaces;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public class MuAndOrMethodsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Contains all currently available MUs en Methods.
        /// This is only those MUs that have an Head and are followed by at least one method.
        /// </summary>
        public readonly IMUsAndMethodsCollection MusAndMethodsCollection;

        /// <summary>
        /// Keeps the given reference, so later changes to that collection are visible through it.
        /// </summary>
        public MuAndOrMethodsChangedEventArgs(IMUsAndMethodsCollection musAndMethodsCollection)
        {
            this.MusAndMethodsCollection = musAndMethodsCollection;
        }
    }
}
