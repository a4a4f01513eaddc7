using System;
using System.ComponentModel.Composition;
using System.Threading;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The tester side the wafer table (and the air valves) report to.
    /// </summary>
    public interface IWaferTableHost
    {
        /// <summary>
        /// Switches aborting of motions on a lost-vacuum signal on or off.
        /// </summary>
        void EnableAbortOnVacuumDetectFailure(bool enable);
    }

    /// <summary>
    /// The work holder for wafers: vacuum on the table and on the lifting pins, the pins
    /// themselves, and the checks a wafer loader needs before it hands a wafer over. The main
    /// window imports the configured wafer table through MEF.
    /// </summary>
    [InheritedExport(typeof(IWaferTable))]
    public interface IWaferTable
    {
        event EventHandler IOStatusChanged;

        bool AnyWaferOnWorkholder { get; }
        bool BypassAnyWaferOnWorkholder { get; }
        bool ByPassVacuum1Detection { get; }
        bool Vacuum1Detected { get; }
        bool SkipVacuumDetectionLiftingPins { get; }
        bool CleanWaferTableBeforeLoad { get; }
        bool WaferPinsUp { get; }
        bool WaferPinsDown { get; }

        void RegisterVacuumDetectSwitchActionProvider(IWaferTableHost vacuumDetectSwitchActionProvider);

        /// <summary>
        /// Vacuum on the table itself; with check set, it is verified that the state was reached.
        /// </summary>
        void HoldWaferToWorkholder(bool hold = true, bool check = true, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Vacuum on the lifting pins.
        /// </summary>
        void HoldWaferToPins(bool hold = true, bool check = true, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Moves the lifting pins up (eject) or down.
        /// </summary>
        void EjectWaferPins(bool eject = true, bool check = true, CancellationToken cancellationToken = default(CancellationToken));

        void PrepareToReleaseWafer(bool liftWafer, CancellationToken cancellationToken = default(CancellationToken));
        void ConfigureForAutomaticOperation(bool automatic);
        void PerformLoadpositionVerification();
        void WaferHasBeenRemoved();

        void CheckConditionsForPreparingToAcceptAWaferBeforeMovingToWaferLoadPosition(CancellationToken cancellationToken);
        void CheckConditionsForPreparingToAcceptAWaferWhenAlreadyAtWaferLoadPosition();
        void CheckConditionsForAcceptingAWafer();
        void CheckConditionsForGiveControlToWaferLoader(bool ignoreWaferPresent);
        void PreCheckConditionsForUnloadingAWafer();
        void CheckConditionsForUnloadingAWafer();
        void CheckConditionsForExecuteRecipe();
    }

    /// <summary>
    /// A work holder that clamps a leadframe (vacuum, mask, grippers).
    /// </summary>
    public interface IWorkholder
    {
        void ClampLeadframeWithVacuum(bool clamp, CancellationToken cancellationToken = default(CancellationToken));
        void UnclampLeadframeFromWorkholder(CancellationToken cancellationToken);
    }
}
