/*
 * Event payload whose PPList starts empty so handlers can append process program names to it.
 */
using System;
using System.Collections.Generic;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.ProcessRecipe
{
    public class ProcessProgramsRequestEventArgs : EventArgs
    {
        public List<String> PPList
        {
            get;
            set;
        }

        public ProcessProgramsRequestEventArgs()
        {
            PPList = new List<String>();
        }
    }
}
