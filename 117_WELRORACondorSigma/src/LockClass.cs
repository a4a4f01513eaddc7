/*
 * Declares one class in the CondorSigma namespace with no fields, methods or state of its own, so
 * it adds no behavior and no order of calls to follow.
 */
using DialogServiceProvider;
using System.Windows;
using System.Windows.Threading;
using WELRORA.AutoClamper;
using WELRORA.BarCodeDataCodeService;
using WELRORA.BaseClasses;
using WELRORA.CameraService;
using WELRORA.CameraService.uEyeIds;
using WELRORA.CameraService.VideoRecorder;
using WELRORA.CondorSigma;
using WELRORA.CoreCondorSigma;
using WELRORA.LeadframeLoadingAlgorithmService;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.Lights.Common;
using WELRORA.PluggableDeviceFactory;
using WELRORA.QueryModel;
using WELRORA.RecipeExecutionEngine;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// With no access modifier this class is internal, so only code in the same assembly can name
    /// it; having no members, its instances carry nothing beyond what every object has.
    /// </summary>
    class LockClass
    {
    }
}
