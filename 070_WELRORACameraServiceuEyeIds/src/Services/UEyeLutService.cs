/*
 * Loads LUT files into a camera and switches the LUT on or off, routing SDK statuses through the
 * error handler. The camera is passed into each call, not stored, while the load state kept in
 * fields is shared across all cameras used with this instance.
 */
using System.Threading.Tasks;
using uEye;
using uEye.Defines;

namespace WELRORA.CameraService.uEyeIds.Services;

internal class UEyeLutService : IUEyeLutService
{
    private IUEyeErrorHandlingService? _errorHandler;
    private bool _hasLutFileLoaded;
    private bool _isLoadingLutFile;
    private string? _lutFilePath;

    public void Initialize(
        IUEyeErrorHandlingService errorHandler
    )
    {
        _errorHandler = errorHandler;
    }

    /// <summary>
    /// Runs synchronously and returns an already completed task, so the loading flag is only true
    /// during this call.
    /// </summary>
    public Task LoadLutFileAsync(Camera camera, string filePath)
    {
        _isLoadingLutFile = true;
        var loadResult = _errorHandler!.CheckStatus(camera.Lut.Load, filePath);
        if (loadResult != Status.SUCCESS)
        {
            // On failure the loaded flag and the path keep the values from any earlier successful
            // load.
            _isLoadingLutFile = false;
            return Task.CompletedTask;
        }

        _hasLutFileLoaded = true;
        _isLoadingLutFile = false;
        _lutFilePath = filePath;
        return Task.CompletedTask;
    }

    public string? GetLutFilePath() => _lutFilePath;
    public bool IsLutFileLoaded() => _hasLutFileLoaded;
    /// <summary>
    /// Reads the camera property directly, without going through the error handler.
    /// </summary>
    public bool IsLutEnabled(Camera camera) => camera.Lut.Enabled;

    public void EnableLut(Camera camera)
    {
        var enableResult = _errorHandler!.CheckStatus(camera.Lut.SetEnable, true);
        if (enableResult != Status.SUCCESS)
        {
            return;
        }

        // Gamma mode is set only if enabling succeeded; its own failure is only logged.
        _errorHandler!.CheckStatus(camera.Lut.SetMode, LutMode.Gamma);
    }
    public void DisableLut(Camera camera) => _errorHandler!.CheckStatus(camera.Lut.SetEnable, false);
    public bool IsLoadingLutFile() => _isLoadingLutFile;
}
