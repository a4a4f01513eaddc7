/*
 * Describes a formatted process program by its PPID, MDLN and SOFTREV, plus a string-keyed map of
 * string lists in ProcessCommands.
 */
using Alraro.Talranix.SecsLib.Items;
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Data;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.ProcessRecipe
{
    public class FormattedPPEventArgs : EventArgs
    {
        public String PPID
        {
            get;
            protected set;
        }

        public String MDLN
        {
            get;
            protected set;
        }

        public String SOFTREV
        {
            get;
            protected set;
        }

        public Dictionary<String, List<String>> ProcessCommands
        {
            get;
            set;
        }

        /// <summary>
        /// Only PPID is set here; MDLN, SOFTREV and ProcessCommands stay null.
        /// </summary>
        public FormattedPPEventArgs(String ppid)
        {
            this.PPID = ppid;
        }

        public FormattedPPEventArgs(String ppid, String mdln, String softrev, IDictionary<String, List<String>> processCommands)
            : this(ppid)
        {
            this.MDLN = mdln;
            this.SOFTREV = softrev;
            // The map is copied into a new Dictionary, so later changes to the caller's map are
            // not seen here, but the List values are still shared; a null map throws
            // ArgumentNullException.
            this.ProcessCommands = new Dictionary<String, List<String>>(processCommands);
        }




    }
}
