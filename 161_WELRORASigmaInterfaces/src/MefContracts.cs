using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    // Contracts of the device plug-ins the main window imports through MEF; [InheritedExport]
    // makes every implementing class an export under the contract, so the plug-in is found.

    /// <summary>
    /// A plug-in assembly the main window and the assembly launcher start and show.
    /// </summary>
    [InheritedExport(typeof(ILaunchableAssembly))]
    public interface ILaunchableAssembly : ILaunchableAssemblyBase
    {
    }

    /// <summary>
    /// A robot that loads wafers onto the wafer table and unloads them.
    /// </summary>
    [InheritedExport(typeof(IWaferLoader))]
    public interface IWaferLoader : IRemoteOnline
    {
        /// <summary>
        /// Load and unload even when the table reports a wafer.
        /// </summary>
        bool IgnoreWaferPresent { get; set; }
        bool MoveToUnloadAutomatically { get; }

        /// <summary>
        /// The tester the loader works with (it takes the tester as object).
        /// </summary>
        void InjectBondtester(object bondTester);
        void InjectMapVariableNamesToFieldNamesService(object mapVariableNamesToFieldNamesObject);

        void GetReadyToUnload(bool recovery, bool explicitCommandToRecoverFromWaferLoader);
        void WaferloaderMayMoveInWithAnotherWafer();
        void ReportIOStatusWaferTable();
        void SolveAnyIssues(Window parent);
        string GetLastMessageAndClear();
        UIElement GetUIElementManualControl(IUserRightsEvaluator userRightsEvaluator);
    }

    /// <summary>
    /// Pushers that center a wafer on the table (one set per wafer size).
    /// </summary>
    [InheritedExport(typeof(IWaferPusher))]
    public interface IWaferPusher
    {
        bool PushersUp { get; }
        void MovePushersUp();
        void MovePusherDown(int waferSize);

        IDigitalInput WaferPusherUp { get; }
        IDigitalInput WaferPusherDown { get; }
        IDigitalOutput MoveWaferPusherDown { get; }
        IDigitalInput WaferPusher08InchUp { get; }
        IDigitalInput WaferPusher08InchDown { get; }
        IDigitalOutput MoveWaferPusher08InchDown { get; }
    }

    /// <summary>
    /// The cleaner that wipes the wafer table.
    /// </summary>
    [InheritedExport(typeof(IWaferTableCleaner))]
    public interface IWaferTableCleaner
    {
        bool CleanerUp { get; }
        /// <summary>
        /// Treat the cleaner as up without checking its sensor.
        /// </summary>
        bool ByPassCleanerUp { get; }
        void MoveCleanerDown(bool down);
    }

    /// <summary>
    /// The work holder for leadframes: grippers, mask and vacuum.
    /// </summary>
    [InheritedExport(typeof(IWorkholderForLeadframes))]
    public partial interface IWorkholderForLeadframes : IWorkholder
    {
        bool IsVacuumOn { get; }
        void ClampGrippers(bool clamp, CancellationToken cancellationToken = default(CancellationToken));
        void ClampMask(bool clamp, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// A leadframe work holder that adjusts itself to the strip size.
    /// </summary>
    public interface IWorkholderForLeadframesAdjustable : IWorkholderForLeadframes
    {
        void AdjustToStripSize(double length, double width, CancellationToken cancellationToken);
        void CheckStripSize(double length, double width, out bool mustBeChanged);
    }

    /// <summary>
    /// A tweezer tool that pinches a wire for a pull test.
    /// </summary>
    public partial interface ITweezer : ISupportsSanityCheck
    {
        string SerialNumber { get; }
        bool IsClosed { get; }
        double DefaultOpeningDistance { get; }

        /// <summary>
        /// Raised when the tweezer allows or forbids moving the sensor down.
        /// </summary>
        event EventHandler<SensorMayMoveDownEventArgs> SensorMayMoveDownStateChanged;

        void Activate(CancellationToken cancellationToken);
        void DeActivate();

        void OpenTweezer();
        void OpenTweezer(bool openMaximally, double openingDistance);
        void CloseTweezer();
        void CloseTweezer(double closeForce);
        void CloseTweezer(bool closeMaximally, double force, double closingDistance);
        void ToggleTweezer();
        void ToggleTweezer(bool openMaximally, double openingDistance, bool closeMaximally, double force, double closingDistance);

        /// <summary>
        /// Also checks the tweezer's firmware against the firmware in the directory.
        /// </summary>
        void SanityCheck(string firmwareDir);

        UIElement GetUIElementControlTweezerInMethodEditor();
        UIElement GetUIElementTweezerInfoOperator();
    }

    /// <summary>
    /// Finds the tweezers connected to the machine.
    /// </summary>
    [InheritedExport(typeof(ITweezerContainer))]
    public interface ITweezerContainer
    {
        List<ITweezer> GetAll();
        ITweezer GetTweezerBySerialNumber(string serialNumber);
    }

    /// <summary>
    /// A machine in line with this one (SMEMA, Hermes) found through MEF.
    /// </summary>
    [InheritedExport(typeof(ISimpleInlineMachineMef))]
    public interface ISimpleInlineMachineMef : ISimpleInlineMachine
    {
    }

    /// <summary>
    /// A device outside the tester that shows the progress of a run.
    /// </summary>
    [InheritedExport(typeof(IExternalProgressIndicator))]
    public interface IExternalProgressIndicator : IProgressIndicator
    {
    }

    /// <summary>
    /// A touchdown detection outside the measurement unit (e.g. on a high-force engine).
    /// </summary>
    [InheritedExport(typeof(IExternalTouchdownProvider))]
    public interface IExternalTouchdownProvider : ITouchdownProvider
    {
    }
}
