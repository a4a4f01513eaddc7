/*
 * Adds an error list to ResponseBase, which internal code fills by copying the code and text of
 * each error from a received reply.
 */
using System.Collections.Generic;
using PRIDALIN.FabLink.API.Internal.Messages;

namespace PRIDALIN.FabLink.API.GEM300.Common
{
    /// <summary>
    /// Base class for response message containing a list of <see cref="ReplyError"/>
    /// </summary>    
    public class ResponseWithErrorBase<T> : ResponseBase<T> where T : struct
    {
        private protected ResponseWithErrorBase(T acknowledge)
            : base(acknowledge)
        {
        }

        public IList<ReplyError> ErrorList { get; } = new List<ReplyError>();

        internal void AddErrors(ReplyWithErrorListBase responseWithErrorList)
        {
            // A null reply list adds nothing; calls append, so the same reply passed twice lists
            // each error twice.
            responseWithErrorList.ErrorList?.ForEach(error => ErrorList.Add(new ReplyError(error.Code, error.Text)));
        }
    }
}
