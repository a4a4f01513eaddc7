/*
 * Declares, inside CoreCondorSigma, a bit-flag set of two options about moving up or blocking
 * downward moves when a tweezer or sensor is too hot, plus command objects for the external motion
 * platform. Each command implements a single Pass method that receives the platform and the
 * CoreCondorSigma instance. A command captures its arguments when it is built and applies them
 * only when Pass is called, so building and running it are separate steps. Of the three commands
 * shown, one sets work-area limits on an axis, one tells the platform to exit, and one only writes
 * a trace line.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

using WELRORA.EasyJoysticks;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.Lights.Common;
using WELRORA.SigmaInterfaces;

using Utils = WELRORA.UtilsManaged.Utils;
using Utils45 = WELRORA.UtilsManaged45.Utils45;
using XmlUtils = WELRORA.UtilsManaged.XmlUtils;
using WELRORA.SharedClasses;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
	/// <summary>
	/// The main class of Condor-Sigma.<br></br>
	/// </summary>
	public sealed partial class CoreCondorSigma : Motherboard, ITester, IServicesForAutomation, IMoveApi, ITesterSupportForFindingFiducial,
		ICameraControl, ICameraControlBasic, IMoveXY, IMove, IPerformActionAroundJoystick, IResetRelativePositions, IAbortable, IMoveZ,
		ILinearMoveApi, ISimpleMoveApi, ISimplePositionApi, IWrapAroundJoystick, IRotationalMoveApi, IMoveZWithTDDetection, IMoveApiWaferMap,
		ITesterSupportForEditingMethods, IFindFiducialApi, IForceMeasurements, IForceReaderExtended, IForceReader, IRawForceCountReader,
		IGeneralControlApi, IWrapAroundMachineBusy, IRemotelyControllableBondTester, ISensorController, INotifyPropertyChanged, IWaferTableHost,
		ITouchdownExecution, IAtomicStepsApi, ITesterSupportForWaferLoader, ITesterEvents, IAbortRequestProvider, ISupportsReportConfiguration,
		ISupportsSanityCheck, ISupportsGetOverView, ISystemStateManager, IAnalogOutputProvider, IProgressIndicator, ISafetyOverrideWithSlowSpeedMode,
		IStageMover, IHasRightEdgeLeadframePositions, IBarcodeHost, IHasMaintenanceTasks, IApplyLoadProvider, IJoystickPropertyProvider,
		ILightController, IMasterLightProvider, IFiducialSink, IEquatable<CoreCondorSigma>, IVirtualAxesProvider, IExternalMotionPlatformEventHandler,
		ITouchdownDetectedEventHandler, IJoystickEventHandler, IPositionEventHandler, IPositionEventHandler2, ISafetyIssuesEventHandler,
		IExceptionEventHandler, IGetStagePosition, IDigitalIOProvider, IIOProvider
	{
		#region Configuration flags
		/// <summary>
		/// The values are distinct bits, so both options can be held at once; combining them gives
		/// 3, and each option is tested separately with a bitwise and or HasFlag.
		/// </summary>
		[Flags]
		private enum ConfigFlags
		{
			MoveUpAutomaticallyWhenTweezerOrSensorTooHot = 1,
			BlockMovingDownWhenTweezerOrSensorTooHot = 2,
		}
		#endregion

		#region External motion platform
		/// <summary>
		/// Contract for deferred platform commands: everything a command needs is stored in the
		/// object itself, and Pass carries it out against the given platform.
		/// </summary>
		private interface IExternalMotionPlatformCommand
		{
			void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma);
		}

		/// <summary>
		/// The fields are readonly, so the axis and limits are fixed when the command is built.
		/// Pass hands min and max to SetAxisWorkAreaLimits unchanged and in that order.
		/// </summary>
		private class SetWorkAreaLimitsInPosition : IExternalMotionPlatformCommand
		{
			private readonly ExternalMotionPlatformMotionAxes motionAxis;
			private readonly double workAreaMin;
			private readonly double workAreaMax;

			public SetWorkAreaLimitsInPosition(ExternalMotionPlatformMotionAxes motionAxis, double workAreaMin, double workAreaMax)
			{
				this.motionAxis = motionAxis;
				this.workAreaMin = workAreaMin;
				this.workAreaMax = workAreaMax;
			}

			public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma)
			{
				externalMotionPlatform.SetAxisWorkAreaLimits(motionAxis, workAreaMin, workAreaMax);
			}
		}

		/// <summary>
		/// Carries no state; Pass only calls Exit on the platform.
		/// </summary>
		private class ExitCommand : IExternalMotionPlatformCommand
		{
			public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma)
			{
				externalMotionPlatform.Exit();
			}
		}

		/// <summary>
		/// Pass touches neither the platform nor the core and only writes a trace message, so
		/// sending this command moves nothing.
		/// </summary>
		private class InitialiseCommand : IExternalMotionPlatformCommand
		{
			public void Pass(IExternalMotionPlatform externalMotionPlatform, CoreCondorSigma coreCondorSigma)
			{
				Trace.WriteLine("  InitialiseCommand Used as first cmd, no further implementation.");
			}
		}
		#endregion
	}
}
