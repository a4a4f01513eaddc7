using DialogServiceProvider;
using System.Windows;
using System.Windows.Threading;
using WELRORA.AutoClamper;
using WELRORA.AutograderService;
using WELRORA.AutoGradingService;
using WELRORA.AutoMapping;
using WELRORA.BarCodeDataCodeService;
using WELRORA.BaseClasses;
using WELRORA.CameraService;
using WELRORA.CameraService.Common;
using WELRORA.CameraService.Common.Media;
using WELRORA.CameraService.Common.Settings;
using WELRORA.CameraService.uEyeIds;
using WELRORA.CameraService.VideoRecorder;
using WELRORA.CondorSigma;
using WELRORA.CondorSigma.Algorithm;
using WELRORA.CoreCondorSigma;
using WELRORA.DataService;
using WELRORA.InfrastructureModels;
using WELRORA.IntellisenseAssist;
using WELRORA.IntellisenseAssist.UsingIntellisense;
using WELRORA.IntellisenseAssist.UsingNotepadPlusPlus;
using WELRORA.IntellisenseAssist.Utility;
using WELRORA.LeadframeLoadingAlgorithmService;
using WELRORA.LogService;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common;
using WELRORA.NuGet.DigitalIo.Common;
using WELRORA.NuGet.DigitalIo.Common.Messages;
using WELRORA.NuGet.ExceptionHandler;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.Lights.Common;
using WELRORA.NuGet.Serialization;
using WELRORA.PieceAlgorithm;
using WELRORA.PluggableDeviceFactory;
using WELRORA.QueryModel;
using WELRORA.RecipeExecutionEngine;
using WELRORA.Sigma.JigAutoClamping;
using WELRORA.SPCService;
using WELRORA.TOOLInspectionService;
using WELRORA.XmlSerialization;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Empty on purpose: it exists only to be instantiated as a lock object, so the class needs no
    /// members. Lock on a private instance of it rather than on this or a type, so unrelated code
    /// cannot take the same monitor and cause contention or deadlock. Threads that lock on
    /// different instances do not exclude each other.
    /// </summary>
    class LockClass
    {
    }
}
