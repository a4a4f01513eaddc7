/*
 * Gives ResultBase, with its plain bool acknowledge, the same error-list handling as the generic
 * response base.
 */
using System.Collections.Generic;
using PRIDALIN.FabLink.API.Internal.Messages;

namespace PRIDALIN.FabLink.API.GEM300.Common
{
    /// <summary>
    /// Base class for response message containing a list of <see cref="ReplyError"/>
    /// </summary>   
    public class ResultWithErrorBase : ResultBase
    {
        private protected ResultWithErrorBase(bool acknowledge)
            : base(acknowledge)
        {
            
        }

        public IList<ReplyError> ErrorList { get; } = new List<ReplyError>();

        internal void AddErrors(ReplyWithErrorListBase replyWithErrorList)
        {
            // A null reply list adds nothing; each error is appended as a new ReplyError copy and
            // never replaces earlier entries.
            replyWithErrorList.ErrorList?.ForEach(error => ErrorList.Add(new ReplyError(error.Code, error.Text)));
        }
    }
}
