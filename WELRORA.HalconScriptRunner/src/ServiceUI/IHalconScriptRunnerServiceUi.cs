using System.Threading.Tasks;
using WELRORA.CameraManagementService.ServiceUI;
using WELRORA.HalconScriptRunner.Models;

namespace WELRORA.HalconScriptRunner.ServiceUI
{
    /// <summary>
    /// Runs a procedure of a Halcon script for the automation and appends its output control
    /// parameters to a result file (one line per run).
    /// </summary>
    public interface IHalconScriptRunnerServiceUi
    {
        /// <summary>Takes the tester, whose cameras a script opens itself.</summary>
        void Initialize(IHalconScriptRunnerHost host);

        Task RunScriptAsync(HalconScriptSettings settings, string resultFilePath);
    }

    /// <summary>What the script runner needs of the tester: its cameras.</summary>
    public interface IHalconScriptRunnerHost
    {
        ICameraManagementServiceUi CameraManagementService { get; }
    }
}
