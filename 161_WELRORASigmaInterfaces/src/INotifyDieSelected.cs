namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The window that shows a wafer map control: the control passes die selections, reference
    /// points and moves on to it.
    /// </summary>
    public interface INotifyDieSelected : IDieClickHandler1
    {
    }
}
