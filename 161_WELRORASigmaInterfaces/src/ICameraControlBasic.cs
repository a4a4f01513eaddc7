/*
 * Basic camera-station control: a settable machine-busy flag, offset fine-tuning in a dialog under
 * a parent window, and two asynchronous focus searches.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.AutoFocus.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;

namespace WELRORA.SigmaInterfaces
{
    public interface ICameraControlBasic
    {
        bool MachineBusy { get; set; }
        void FinetuneOffset(Window parent);
        /// <summary>
        /// Both focus methods take a token to cancel the search and an optional FocusFindingModel
        /// that defaults to null.
        /// </summary>
        Task FindFocusIfConfiguredAsync(ICameraServiceUi camera, CancellationToken cancelationToken, FocusFindingModel focusFindingModel = null);
        Task FindFocusUnconditionallyAsync(ICameraServiceUi camera, CancellationToken cancelationToken, FocusFindingModel focusFindingModel = null);
    }
}
