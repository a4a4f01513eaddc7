namespace WELRORA.NuGet.CameraService.Common.ServiceUI
{
    /// <summary>
    /// The camera API a camera is opened with: Generic is the simulated camera, IdsUEye the IDS
    /// uEye driver, IdsPeak the IDS peak (GenICam) driver.
    /// </summary>
    public enum CameraManagementApiType
    {
        Generic,
        IdsUEye,
        IdsPeak,
    }
}
