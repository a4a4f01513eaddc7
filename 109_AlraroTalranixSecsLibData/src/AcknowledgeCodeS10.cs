/*
 * Display acknowledge codes 0 to 2, where NotAccepted is an alias for the value 1 of
 * MessageWillNotBeDisplayed.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum AcknowledgeCodeS10
    {
        AcceptForDisplay=0,
        MessageWillNotBeDisplayed=1,
        TerminalNotAvailable=2,
        NotAccepted = MessageWillNotBeDisplayed
    }
}
