namespace WELRORA.CameraService.UI.Helper
{
    /// <summary>
    /// A view that its view model can close.
    /// </summary>
    public interface IView
    {
        void Close();
    }
}
