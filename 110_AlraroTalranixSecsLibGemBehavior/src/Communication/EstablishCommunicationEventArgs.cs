/*
 * Carries the MDLN and SOFTREV strings that event handlers fill in. CommunicationStateModel raises
 * its establish-communication event with this object and then builds S1,F13 requests and S1,F14
 * replies from these values.
 */
using System;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Communication
{
    #region EstablishCommunicationEventArgs
    public class EstablishCommunicationEventArgs : EventArgs
    {
        #region Properties
        public string MDLN
        {
            get { return mdln; }
            set { mdln = value; }
        }

        public string SOFTREV
        {
            get { return softrev; }
            set { softrev = value; }
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Both start as empty strings, so if no handler sets them the messages carry empty values
        /// rather than null.
        /// </summary>
        private string mdln = String.Empty;
        private string softrev = String.Empty;
        #endregion

        /// <summary>
        /// Create a new EstablishCommunicationsEventArgs object.
        /// </summary>
        public EstablishCommunicationEventArgs()
            : base()
        { }
    }
    #endregion
}
