using System;
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.Mock.SmemaSimpleInlineMachine.ServiceUI
{
    /// <summary>
    /// A simulated SMEMA line: the upline machine offers boards, this machine (Sigma) signals that
    /// it is ready or has a (failed) board, the downline machine takes boards when it is ready.
    /// A board moves as soon as both sides of a hand-over signal it.
    /// </summary>
    public interface IMockSmemaSimpleInlineMachineServiceUi
    {
        IMockSmemaUplineMachine UplineMachine { get; }

        IMockSmemaDownlineMachine DownlineMachine { get; }

        bool SigmaIsReady { get; }

        bool SigmaHasBoardAvailable { get; }

        bool SigmaHasFailedBoardAvailable { get; }

        void Initialize(MockSmemaInlineMachineSettings settings, IMainLoggerInterceptor logger);

        void SetSigmaIsReady(bool isReady);

        void SetSigmaHasBoardAvailable(bool hasBoardAvailable);

        void SetSigmaHasFailedBoardAvailable(bool hasFailedBoardAvailable);

        void AddOnSigmaIsReadyChangedHandler(EventHandler handler);

        void RemoveOnSigmaIsReadyChangedHandler(EventHandler handler);

        void AddOnSigmaHasBoardAvailableChangedHandler(EventHandler handler);

        void RemoveOnSigmaHasBoardAvailableChangedHandler(EventHandler handler);

        void AddOnSigmaHasFailedBoardAvailableChangedHandler(EventHandler handler);

        void RemoveOnSigmaHasFailedBoardAvailableChangedHandler(EventHandler handler);
    }

    /// <summary>
    /// The machine before this one: it has a board available and sees whether Sigma is ready.
    /// </summary>
    public interface IMockSmemaUplineMachine
    {
        bool IsBoardAvailable();

        bool IsSigmaReady();

        void SetBoardAvailable(bool isBoardAvailable);

        void AddOnBoardAvailableChangedHandler(EventHandler handler);

        void RemoveOnBoardAvailableChangedHandler(EventHandler handler);

        void AddOnSigmaReadyChangedHandler(EventHandler handler);

        void RemoveOnSigmaReadyChangedHandler(EventHandler handler);
    }

    /// <summary>
    /// The machine after this one: it is ready for a board and holds the (failed) board it took.
    /// </summary>
    public interface IMockSmemaDownlineMachine
    {
        bool IsReady();

        bool HasBoardAvailable();

        bool HasFailedBoardAvailable();

        void SetIsReady(bool isReady);

        void AddOnMachineIsReadyChangedHandler(EventHandler handler);

        void RemoveOnMachineIsReadyChangedHandler(EventHandler handler);

        void AddOnHasBoardAvailableChangedHandler(EventHandler handler);

        void RemoveOnHasBoardAvailableChangedHandler(EventHandler handler);

        void AddOnHasFailedBoardAvailableChangedHandler(EventHandler handler);

        void RemoveOnHasFailedBoardAvailableChangedHandler(EventHandler handler);
    }
}
