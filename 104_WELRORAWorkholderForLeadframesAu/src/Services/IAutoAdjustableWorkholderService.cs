/*
 * Internal contract for the workholder's actions, registered in the container as a single instance
 * behind an interface interceptor; it receives its collaborators through Initialize rather than
 * through a constructor.
 */
namespace WELRORA.WorkholderForLeadframesAutoAdjustable.Services
{
    using System.Threading;
    using WELRORA.ApplicationService.Models;
    using WELRORA.MoveApi;
    using WELRORA.NuGet.SerializationService.ServiceUI;

    /// <summary>
    /// The workholder's actions: its cylinders, grippers and vacuum, adjusting to a strip size,
    /// and loading and unloading a strip.
    /// </summary>
    internal interface IAutoAdjustableWorkholderService
    {
        /// <summary>
        /// The serializer and the digital I/O service match the two other single instances that the
        /// container registers.
        /// </summary>
        void Initialize(ISerializationServiceUi serializer, IAutoAdjustableWorkholderDigitalIoService digitalIoService, ISimpleMoveApi simpleMoveApi, AutoAdjustableWorkholderSettings settings);
        void SaveConfiguration(string filePath);
        /// <summary>
        /// ClampGrippers, AdjustToStripSize, CheckStripSize and UnclampLeadframeFromWorkholder
        /// exist only here, not on the public service interface.
        /// </summary>
        void ClampGrippers(bool clamp, CancellationToken cancellationToken);
        void MoveAdjustingCylinder(bool down, CancellationToken cancellationToken);
        void PositionCylinder(bool open, CancellationToken cancellationToken);
        void FoilHomeCylinder(bool on, CancellationToken cancellationToken);
        void XCylinder(bool @out, CancellationToken cancellationToken);
        void VacuumFoil(bool on, CancellationToken cancellationToken);
        void VacuumStrip(bool on, CancellationToken cancellationToken);
        void AdjustToStripSize(double length, double width, CancellationToken cancellationToken);
        /// <summary>
        /// Answers only through the out flag and, unlike AdjustToStripSize, takes no cancellation
        /// token.
        /// </summary>
        void CheckStripSize(double length, double width, out bool mustBeChanged);
        void UnclampLeadframeFromWorkholder(CancellationToken cancellationToken);
        void PrepareToLoad(CancellationToken cancellationToken);
        void PrepareToUnload(CancellationToken cancellationToken);
        void MoveToLoadPosition(CancellationToken cancellationToken);
        void MoveToUnloadPosition(CancellationToken cancellationToken);
        void LoadStrip(CancellationToken cancellationToken);
        void UnloadStrip(CancellationToken cancellationToken);
        /// <summary>
        /// Builds settings from raw bytes; the same signature is repeated on the public interface.
        /// </summary>
        AutoAdjustableWorkholderSettings GetSettings(byte[] bytes);
    }
}
