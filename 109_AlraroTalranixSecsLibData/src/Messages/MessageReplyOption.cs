/*
 * Reply options 0 to 2, and WITHREPLY is an alias for Required.
 */
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    public enum MessageReplyOption
    {
        Never=0,
        Optional,
        Required,
        WITHREPLY = Required     
    }
}
