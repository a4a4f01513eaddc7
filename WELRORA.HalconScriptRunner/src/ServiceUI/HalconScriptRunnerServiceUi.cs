/*
 * Runs one procedure of an HDevelop script on a worker thread and appends its output control
 * parameters to a semicolon-separated result file. RunScriptAsync hands off to RunScript.
 * RunScript closes any camera the host still holds that is listed in ClosedCameraIds, then loads
 * the program and sets the inputs through ToTuple. It then executes the procedure and passes the
 * joined output tuples to AppendResult. Initialize must set the host before a run, or no camera is
 * closed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HalconDotNet;
using WELRORA.HalconScriptRunner.Models;

namespace WELRORA.HalconScriptRunner.ServiceUI
{
    /// <summary>
    /// Loads the script with Halcon's HDevEngine, calls the procedure with the input control
    /// parameters (numbers as numbers, other text as strings) and appends the output control parameters to a CSV file that
    /// starts with a header line of their names.
    /// </summary>
    public class HalconScriptRunnerServiceUi : IHalconScriptRunnerServiceUi
    {
        private IHalconScriptRunnerHost _host;

        public void Initialize(IHalconScriptRunnerHost host)
        {
            _host = host;
        }

        public Task RunScriptAsync(HalconScriptSettings settings, string resultFilePath)
        {
            return Task.Run(() => RunScript(settings, resultFilePath));
        }

        private void RunScript(HalconScriptSettings settings, string resultFilePath)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            if (!File.Exists(settings.ScriptFilePath))
                throw new FileNotFoundException("Halcon script not found", settings.ScriptFilePath);

            // The script opens its cameras itself: one the program still holds is closed first.
            var opened = _host?.CameraManagementService?.GetOpenedCameras().Select(c => c.GetCameraHandleId()).ToList();
            // opened is null when there is no host or no camera service, and then no id passes the
            // filter; listed ids that are not open at the moment are skipped.
            foreach (var id in settings.ClosedCameraIds.Where(id => opened != null && opened.Contains(id)))
                _host.CameraManagementService.CloseCamera(id);

            var program = new HDevProgram(settings.ScriptFilePath);
            var procedure = new HDevProcedure(program, settings.ProcedureName);
            var call = new HDevProcedureCall(procedure);

            // Parameters with a null or empty name are skipped, so blank rows from the editor
            // never reach the procedure call.
            foreach (var parameter in settings.InputParameters.Where(p => !string.IsNullOrEmpty(p.Name)))
                call.SetInputCtrlParamTuple(parameter.Name, ToTuple(parameter.Value));

            call.Execute();

            // Each output tuple becomes its elements as strings joined by spaces, e.g. a tuple of
            // 3 and 7 gives "3 7"; the order follows OutputParameters, so it matches the header.
            var values = settings.OutputParameters.Select(name => string.Join(" ", call.GetOutputCtrlParamTuple(name).ToSArr()));
            AppendResult(resultFilePath, settings, values.ToArray());
        }

        internal static HTuple ToTuple(string value)
        {
            // Integers are tried before doubles, so "42" stays a Halcon integer. With the
            // invariant culture, "0.5" and "1e3" become doubles, while "0,5" matches neither and
            // goes in as a string. Null becomes an empty string.
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l))
                return new HTuple(l);
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                return new HTuple(d);
            return new HTuple(value ?? string.Empty);
        }

        internal static void AppendResult(string resultFilePath, HalconScriptSettings settings, string[] values)
        {
            var directory = Path.GetDirectoryName(resultFilePath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            // The header is written only when the file is new, so an existing file keeps its first
            // header even after OutputParameters has changed.
            if (!File.Exists(resultFilePath))
                File.AppendAllText(resultFilePath, string.Join(";", settings.OutputParameters) + Environment.NewLine);
            File.AppendAllText(resultFilePath, string.Join(";", values) + Environment.NewLine);
        }
    }
}
