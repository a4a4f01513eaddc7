namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Marks a launchable component that constructs measurement methods itself (e.g. the SPC
    /// database, which rebuilds the stored methods): the launcher then adds the method directories
    /// to its MEF catalog before composing it.
    /// </summary>
    public interface IComponentNeedsToConstructMethods
    {
    }
}
