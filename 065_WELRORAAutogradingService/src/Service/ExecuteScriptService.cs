/*
 * Runs HDevelop procedures through HALCON's HDevEngine and maps their integer outputs onto a
 * ClassificationScriptOutputModel. ExecuteScript picks either the pull path or the
 * single-procedure path. It builds each input dictionary with Parameters, adds the picture paths
 * and hands the dictionary to Run. Run loads the program, sets every input as a string control
 * tuple, executes the procedure and reads the named outputs back as integers. Nothing is kept
 * between calls, because each ExecuteScript creates and disposes its own engine.
 */
using System.Collections.Generic;
using System.Linq;
using HalconDotNet;
using WELRORA.Autograding.Models;
using WELRORA.SharedClasses.AutogradingSettings;

namespace WELRORA.Autograding.Service
{
    /// <summary>
    /// Runs a classification script: an HDevelop procedure (ProcedureName in the program file
    /// ScriptLocationPath) called through the HDevelop engine. The procedure gets its file and
    /// folder parameters under their keys and the pictures under the input model's names, and
    /// gives one output per configured result (under the result's name). A pull method runs a
    /// second procedure on the wedge side; the first gives BallBondPreset and BallWirePreset,
    /// the second WedgeBondPresent and WedgeWirePresent (each 1 or 0).
    /// </summary>
    public class ExecuteScriptService
    {
        public ClassificationScriptOutputModel ExecuteScript(ClassificationScriptInputModel input)
        {
            var output = new ClassificationScriptOutputModel();
            // The engine lives for the whole call, so in the pull case both procedures run inside
            // it before it is disposed.
            using (var engine = new HDevEngine())
            {
                if (input.IsPullMethod)
                {
                    // Both pull runs share FolderParameters but get different file parameter
                    // lists: FileParameters for the first and FileParametersTwo for the second.
                    var inputsOne = Parameters(input.FileParameters, input.FolderParameters);
                    inputsOne["SubstrateImageLocationPath"] = input.SubstrateImageLocationPath;
                    inputsOne["BondImageLocationPath"] = input.BondImageLocationPath;
                    inputsOne["WireImageLocationPath"] = input.WireImageLocationPath;
                    inputsOne["PicOnePath"] = input.PicOnePath;
                    var resultsOne = Run(input.ScriptLocationPath, input.ProcedureName, inputsOne, new[] { "BallBondPreset", "BallWirePreset" });
                    // Any nonzero integer counts as present: an output of 2 gives true and 0 gives
                    // false.
                    output.BallBondPreset = resultsOne["BallBondPreset"] != 0;
                    output.BallWirePreset = resultsOne["BallWirePreset"] != 0;

                    var inputsTwo = Parameters(input.FileParametersTwo, input.FolderParameters);
                    inputsTwo["WedgeSubstrateImageLocationPath"] = input.WedgeSubstrateImageLocationPath;
                    inputsTwo["WedgeBondImageLocationPath"] = input.WedgeBondImageLocationPath;
                    inputsTwo["WireImageLocationPath"] = input.WireImageLocationPath;
                    inputsTwo["PicTwoPath"] = input.PicTwoPath;
                    var resultsTwo = Run(input.ScriptLocationPathTwo, input.ProcedureNameTwo, inputsTwo, new[] { "WedgeBondPresent", "WedgeWirePresent" });
                    output.WedgeBondPresent = resultsTwo["WedgeBondPresent"] != 0;
                    output.WedgeWirePresent = resultsTwo["WedgeWirePresent"] != 0;
                }
                else
                {
                    var inputs = Parameters(input.FileParameters, input.FolderParameters);
                    inputs["ImageLocationPath"] = input.ImageLocationPath;
                    inputs["PicOnePath"] = input.PicOnePath;
                    inputs["PicTwoPath"] = input.PicTwoPath;
                    // A null AutogradingResults list means no outputs are requested and the output
                    // list stays empty; every named result must exist as an integer output of the
                    // procedure.
                    var names = (input.AutogradingResults ?? new List<AutogradingResult>()).Select(r => r.Name).ToArray();
                    var results = Run(input.ScriptLocationPath, input.ProcedureName, inputs, names);
                    foreach (AutogradingResult result in input.AutogradingResults ?? new List<AutogradingResult>())
                    {
                        // The output keeps the input's order, Name and Discription, and only
                        // Result comes from the script. Two results with the same name both
                        // receive the single value stored under that name.
                        output.AutogradingResults.Add(new AutogradingResult { Name = result.Name, Discription = result.Discription, Result = results[result.Name] });
                    }
                }
            }
            return output;
        }

        private static Dictionary<string, string> Parameters(IEnumerable<FileParameter> files, IEnumerable<FolderParameter> folders)
        {
            var parameters = new Dictionary<string, string>();
            foreach (FileParameter file in files ?? Enumerable.Empty<FileParameter>())
            {
                parameters[file.Key] = file.Value;
            }
            // Folder values are written after file values, so on a shared key the folder wins:
            // file Model=a and folder Model=b give Model=b. A null list is treated as empty.
            foreach (FolderParameter folder in folders ?? Enumerable.Empty<FolderParameter>())
            {
                parameters[folder.Key] = folder.Value;
            }
            return parameters;
        }

        private static Dictionary<string, int> Run(string scriptPath, string procedureName, Dictionary<string, string> inputs, IEnumerable<string> outputNames)
        {
            var results = new Dictionary<string, int>();
            using (var program = new HDevProgram(scriptPath))
            using (var procedure = new HDevProcedure(program, procedureName))
            using (var call = new HDevProcedureCall(procedure))
            {
                foreach (KeyValuePair<string, string> parameter in inputs)
                {
                    // A null value becomes an empty string, and each key must be the name of an
                    // input control parameter of the procedure.
                    call.SetInputCtrlParamTuple(parameter.Key, new HTuple(parameter.Value ?? string.Empty));
                }
                call.Execute();
                foreach (string name in outputNames)
                {
                    results[name] = call.GetOutputCtrlParamTuple(name).I;
                }
            }
            return results;
        }
    }
}
