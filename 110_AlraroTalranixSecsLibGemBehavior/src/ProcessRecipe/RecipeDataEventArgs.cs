/*
 * Event data passed between ProcessRecipeManagement and external recipe storage: the recipe ID and
 * body, an acknowledge code a handler fills in, the IDs to delete, and the list of recipe names a
 * handler returns.
 */
using System;
using System.Collections.Generic;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.ProcessRecipe
{
    public class RecipeDataEventArgs : EventArgs
    {
        public string PPID { get; protected set; }
        /// <summary>
        /// A LoadRecipeDataEvent handler sets this; if it stays null, null is what the S7F6 reply
        /// or ProcessProgramSend receives.
        /// </summary>
        public byte[] PPBODY { get; set; }

        public RecipeDataEventArgs()
        {

        }

        public RecipeDataEventArgs(string ppid)
        {
            PPID = ppid;
        }

        public RecipeDataEventArgs(string ppid, byte[] ppbody)
        {
            PPID = ppid;
            PPBODY = ppbody;
        }
    }

    public class RecipeDataAckEventArgs : RecipeDataEventArgs
    {
        /// <summary>
        /// Left at the enum default unless a handler sets it, and that value becomes the S7F4
        /// reply.
        /// </summary>
        public Data.AcknowledgeCodeS7 Ack { get; set; }

        public RecipeDataAckEventArgs(string ppid) : base(ppid)
        {

        }

        public RecipeDataAckEventArgs(string ppid, byte[] ppbody) : base(ppid, ppbody)
        {

        }
    }

    public class DeletePPEventArgs : EventArgs
    {
        public List<string> PPList { get; protected set; }

        public Data.AcknowledgeCodeS7 Ack { get; set; }

        public DeletePPEventArgs(System.Collections.Generic.IEnumerable<string> list)
        {
            // The IDs are copied into a new list, and Ack starts as Acknowledge, so a delete
            // succeeds unless a handler sets another code.
            PPList = new List<string>(list);
            Ack = Data.AcknowledgeCodeS7.Acknowledge;
        }
    }

    public class EPPDEventArgs : EventArgs
    {
        public List<string> PPList { get; set; }

        public EPPDEventArgs()
        {
            // Starts empty, so GetRecipeNames returns an empty list when no handler adds names.
            PPList = new List<string>();
        }
    }
}
