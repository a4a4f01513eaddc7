/*
 * Describes an action with display text, an automatic flag and an Execute step.
 */
namespace WELRORA.CondorSigma
{
    public interface IAutomaticAction
    {
        string Text { get; }
        bool Automatically { get; }
        void Execute();
    }
}
