namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Marks a launchable component that constructs force measurements itself: the launcher then
    /// adds the measurement directories to its MEF catalog before composing it.
    /// </summary>
    public interface IComponentNeedsToConstructMeasurementForce
    {
    }
}
