/*
 * Grades one measurement by running a classification script and turning its output into stored
 * results and a result code. ExecuteClassificationScript drives the whole run: it checks the
 * method's settings, or only flags the measurement for offline grading, builds a
 * ClassificationScriptInputModel of image and script paths, validates it, and runs
 * ExecuteScriptService. It then picks a result code with the numeric evaluator or the pull
 * (presence-based) evaluator and appends results to the measurement. Every step after the settings
 * checks is called through the IAutogradingService passed in and kept in a field. Grading rules
 * are dash-separated strings parsed into LinqQuery rows, and numeric rows are evaluated with
 * System.Linq.Dynamic.Core.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using WELRORA.Autograding.Models;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.AutogradingSettings;
using WELRORA.UtilsManaged;




namespace WELRORA.Autograding.Service
{
    public class AutogradingService : IAutogradingService
    {
        /// <summary>
        /// Overwritten by every ExecuteClassificationScript call and only used inside it, so each
        /// step of a run goes through whichever service that call supplied, even when it is this
        /// same instance.
        /// </summary>
        private IAutogradingService AutogradingServiceInterface;


        /// <summary>
        /// Entry point for one measurement. The order matters: picture paths are stored before
        /// validation, validation runs before the script, and the result code is chosen before
        /// SaveMeasurementResults. That last method may replace the remark the converters wrote and
        /// also clears the offline-grading flag.
        /// </summary>
        public void ExecuteClassificationScript(ISPCMeasurement mes, IMethodWithAutoGrading method, IApplicationDirectories applicationDirectories, bool offline, IAutogradingService autogradingService)
        {
            AutogradingServiceInterface = autogradingService;
            AutogradingSettings autogradingSettings = method.AutoGradingSettings;

            // Missing settings or autograding switched off leave the measurement untouched: no
            // flag, no results, no result code.
            if(autogradingSettings == null || !autogradingSettings.EnableAutograding)
                return;

            // When the method asks for offline grading and this is a live run, the measurement is
            // only marked so a later call with offline set to true can grade it. That later call
            // passes this check and runs the script.
            if (autogradingSettings.OfflineGrading && !offline)
            {              
                AutogradingServiceInterface.SetMesurementToOfflineGrading(mes);
                return;
            }

            // Building the input also resolves the measurement's image paths from the picture
            // directory, so images missing on disk show up as null paths here rather than as an
            // exception.
            ClassificationScriptInputModel input = AutogradingServiceInterface.AutograddingSettingsToInputModel(autogradingSettings, applicationDirectories, mes);

            if(input != null)
            {
                // Runs before InputModelCheck, so the two output picture paths are set on the
                // input even when validation then rejects it.
                AutogradingServiceInterface.SaveGradedPicturePath(mes, applicationDirectories, input);

                ExecuteScriptService _executeService = new ExecuteScriptService();
                // A failed check ends the run without results, without a result code and without
                // clearing PerformAutograding.
                if (!InputModelCheck(input))
                {
                    Utils.ReportProgress(Utils.Timestamp + " Input not correct");
                    return;
                }
                
                ClassificationScriptOutputModel output = _executeService.ExecuteScript(input);

                // The two branches exclude each other. Pull settings match rows against the
                // script's presence flags, and all other settings compare numeric script results
                // against rule limits.
                if (!method.AutoGradingSettings.IsPullMethod)
                {
                    AutogradingServiceInterface.ConvertResultsToResultCode(output, method.AutoGradingSettings, mes);
                }
                if (method.AutoGradingSettings.IsPullMethod)
                {
                    AutogradingServiceInterface.ConvertResultsToResultCodePull(output, method.AutoGradingSettings, mes);
                }

                AutogradingServiceInterface.SaveMeasurementResults(mes, output, autogradingSettings);
            }
        }

        /// <summary>
        /// Appends result rows to the measurement's own result list and then hands that list back
        /// through SetSPCResults. Only classifications named in the settings produce rows. If the
        /// settings or their classification list are null, it returns before touching the remark,
        /// the results or PerformAutograding.
        /// </summary>
        public void SaveMeasurementResults(ISPCMeasurement mes, ClassificationScriptOutputModel outputModel, AutogradingSettings autoGradingSettings)
        {
            IList<ISPCMeasurementResult> mesResults = mes.SPCMeasurementResults;
            
            ObservableCollection<AutogradingClassification> autogradingClassifications = autoGradingSettings?.AvailableClassifications;
           
            if(autogradingClassifications == null) return;
            
            // Numbering for non-pull rows starts at 100 and rises by one per added row. With
            // classifications "A" and "B" each matched by one result, the rows get 100 and 101.
            // Past 255 the byte cast wraps in the default unchecked context.
            int _resultNr = 100;

            foreach (AutogradingClassification classification in autogradingClassifications)
            {
                if (!autoGradingSettings.IsPullMethod)
                {
                    // A result is written once for every configured result whose name equals the
                    // classification name. Duplicate names therefore add several rows with
                    // consecutive numbers.
                    foreach (AutogradingResult result in autoGradingSettings.AutogradingResults)
                    {
                        if (classification.Name == result.Name)
                        {
                            MeasurmentResult res = new MeasurmentResult
                            {
                                SampleNr = mes.SampleNr,
                                MeasurementNr = mes.MeasurementNr,
                                Correlation = 1,
                                Export = true,
                                LFL = 0,
                                LSL = double.MinValue,
                                ResultNr = (byte)_resultNr,
                                Result = result.Result,
                                UFL = double.MaxValue,
                                USL = double.MaxValue,
                            };
                            mesResults.Add(res);
                            _resultNr = _resultNr + 1;
                        }
                    }
                    continue;
                } 

                 // In pull mode the four known classification names map to fixed result numbers
                 // 102 to 105, and each stores 1 when the script reported that element present and
                 // 0 otherwise. Any other name adds nothing.
                 if (classification.Name == "Bond 1 Bond")
                 {
                     int pres = 0;
                     if (outputModel.BallBondPreset)
                        pres = 1;
                    MeasurmentResult res = new MeasurmentResult
                    {
                        SampleNr = mes.SampleNr,
                        MeasurementNr = mes.MeasurementNr,
                        Correlation = 1,
                        Export = true,
                        LFL = 0,
                        LSL = double.MinValue,
                        ResultNr = 102,
                        Result = pres,
                        UFL = double.MaxValue,
                        USL = double.MaxValue,
                    };
                    mesResults.Add(res);
                 }
                 if (classification.Name == "Bond 1 Wire")
                 {
                    int pres = 0; 
                    if (outputModel.BallWirePreset) 
                        pres = 1;
                    MeasurmentResult res = new MeasurmentResult
                    {
                        SampleNr = mes.SampleNr,
                        MeasurementNr = mes.MeasurementNr,
                        Correlation = 1,
                        Export = true,
                        LFL = 0,
                        LSL = double.MinValue,
                        ResultNr = 103,
                        Result = pres,
                        UFL = double.MaxValue,
                        USL = double.MaxValue,
                    };
                     mesResults.Add(res);
                 }
                 if (classification.Name == "Bond 2 Bond")
                 {
                    int pres = 0;
                    if (outputModel.WedgeBondPresent)
                        pres = 1;
                    MeasurmentResult res = new MeasurmentResult
                    {
                        SampleNr = mes.SampleNr,
                        MeasurementNr = mes.MeasurementNr,
                        Correlation = 1,
                        Export = true,
                        LFL = 0,
                        LSL = double.MinValue,
                        ResultNr = 104,
                        Result = pres,
                        UFL = double.MaxValue,
                        USL = double.MaxValue,
                    };
                    mesResults.Add(res);
                 }
                 if (classification.Name == "Bond 2 Wire")
                 {
                    int pres = 0;
                    if (outputModel.WedgeWirePresent) 
                        pres = 1;
                    MeasurmentResult res = new MeasurmentResult
                    {
                        SampleNr = mes.SampleNr,
                        MeasurementNr = mes.MeasurementNr,
                        Correlation = 1,
                        Export = true,
                        LFL = 0,
                        LSL = double.MinValue,
                        ResultNr = 105,
                        Result = pres,
                        UFL = double.MaxValue,
                        USL = double.MaxValue,
                    };
                    mesResults.Add(res);
                 }
            }

            // OperatorBool is also set by the converters when several result codes match, and in
            // that case a non-null OperatorMessage here replaces their "Multiple Resultcodes
            // apply" remark.
            if (outputModel.OperatorBool && outputModel.OperatorMessage != null)
            {
                mes.Remark = outputModel.OperatorMessage;

            }
            
            

            // Clears the flag that SetMesurementToOfflineGrading sets, so a graded measurement is
            // not picked up again for offline grading.
            mes.PerformAutograding = false;
            mes.SetSPCResults(mesResults);
            mes.SetSPCResults(true);
        }

        public void SetMesurementToOfflineGrading(ISPCMeasurement mes)
        {
            mes.PerformAutograding = true; 
        }

        /// <summary>
        /// Chooses a result code for pull grading. Result codes are tried in the dictionary's
        /// enumeration order, and each code's rule rows are parsed and then chained. Presence rows
        /// compare a script flag with a parsed True/False value, and ForcePeakValue rows compare
        /// the scaled force against integer limits.
        /// </summary>
        public void ConvertResultsToResultCodePull(ClassificationScriptOutputModel output, AutogradingSettings autogradingSettings, ISPCMeasurement mes)
        {
            List<GradingRule> tempResultcodes = new List<GradingRule>();

            Dictionary<int, GradingRule> resultcodeRules = autogradingSettings.ResultcodeRulesDictionary;

            MeasurementModel measurementView = new MeasurementModel();

            List<MeasurementModel> viewModels = new List<MeasurementModel>();

            viewModels.Add(measurementView);

            // The force is read from the measurement result with ResultNr 0 and scaled by 100,
            // then truncated to an int at comparison time. A result of 0.873 gives 87.3 and
            // compares as 87. Without such a result the force counts as 0.
            ISPCMeasurementResult forceResult = mes.SPCMeasurementResults.Where(p => p.ResultNr == 0).FirstOrDefault();
            double forcePeakValue = 0;
            if (forceResult != null) forcePeakValue = forceResult.Result * 100;


            foreach (KeyValuePair<int, GradingRule> resulcodeWithRules in resultcodeRules)
            {
                bool analyzeRules = true;


                GradingRule gradingRule = resulcodeWithRules.Value;
                Dictionary<int, string> rules = gradingRule.GradingRulesDictionary;

                Dictionary<int, LinqQuery> linqQueries = new Dictionary<int, LinqQuery>();


                foreach (KeyValuePair<int, string> rule in rules)
                {
                    var ruleCount = rule.Key;
                    // A value of "---", with or without an And/Or prefix, marks an unused rule line
                    // and is only reported; blank or whitespace values are skipped silently and
                    // produce no query.
                    if (rule.Value != "---" && rule.Value != "Or----" && rule.Value != "And----")
                    {
                        if (!string.IsNullOrWhiteSpace(rule.Value))
                        {
                            string[] ruleSplit = rule.Value.Split('-');
                            // ForcePeakValue rows go to the numeric parser whether or not they
                            // carry an And/Or prefix, which is why both the first and second
                            // fields are checked. Every other row is parsed as a name plus a
                            // boolean.
                            if (ruleSplit[0] == "ForcePeakValue" | ruleSplit[1] == "ForcePeakValue")
                            {
                                var linqQuery = GradingRuleStringToQuery(rule.Value);
                                linqQueries.Add(ruleCount, linqQuery);
                            }
                            else
                            {
                                var linqQuery = PullGradingRuleStringToQuery(rule.Value);
                                linqQueries.Add(ruleCount, linqQuery);
                            }
                        }
                        
                    }
                    else
                    {
                        Utils.ReportProgress(Utils.Timestamp + " Grading rule line empty");
                    }
                }

                // Rows chain like this: each row's match becomes analyzeRules, an "Or" row resets
                // it to true before being evaluated, and a false value stops the loop at the next
                // non-"Or" row. The code applies when the last evaluated row matched. For example,
                // [A false, Or B true] applies, [A true, And B false] does not, and [A false, And
                // B true] breaks before B.
                foreach (KeyValuePair<int, LinqQuery> dictRow in linqQueries)
                {

                    LinqQuery rowLinq = dictRow.Value;

                    bool shouldRuleApplyToResulcode = false;
                    if (rowLinq.AndOr == "Or") analyzeRules = true;
                    if (!analyzeRules) break;
                    // A row whose ResultType is none of the five handled names leaves
                    // shouldRuleApplyToResulcode false, so it counts as a failed row.
                    if (rowLinq.ResultType == "Bond 1 Bond")
                    {
                        if (output.BallBondPreset == rowLinq.BoolOne)
                        {
                            analyzeRules = true;
                            shouldRuleApplyToResulcode = true;
                        }
                            

                    }

                    if (rowLinq.ResultType == "Bond 2 Bond")
                    {
                        if (output.WedgeBondPresent == rowLinq.BoolOne)
                        {
                            analyzeRules = true;
                            shouldRuleApplyToResulcode = true;
                        }
                    }


                    if (rowLinq.ResultType == "Bond 1 Wire")
                    {
                        if (output.BallWirePreset == rowLinq.BoolOne)
                        {
                            analyzeRules = true;
                            shouldRuleApplyToResulcode = true;
                        }
                           
                    }

                    if (rowLinq.ResultType == "Bond 2 Wire")
                    {
                        if (output.WedgeWirePresent == rowLinq.BoolOne)
                        {
                            analyzeRules = true;
                            shouldRuleApplyToResulcode = true;
                        }
                    }

                    if(rowLinq.ResultType == "ForcePeakValue")
                    {
                        int intResult = 0;

                        string lambdaString = "";

                        intResult = (int)forcePeakValue;
                        


                        // With no second operator, or a second limit of 0, only the first
                        // comparison is built. A row of "ForcePeakValue->=-50-<=-120" with force
                        // 87 yields "87 >= rowLinq.ValueOne AND 87 <= rowLinq.ValueTwo", which is
                        // true.
                        if (string.IsNullOrEmpty(rowLinq.OperatorTwo) | rowLinq.ValueTwo == 0)
                        {
                            lambdaString = $"{intResult} {rowLinq.OperatorOne} rowLinq.ValueOne";
                        }
                        else
                        {
                            lambdaString = $"{intResult} {rowLinq.OperatorOne} rowLinq.ValueOne AND {intResult} {rowLinq.OperatorTwo} rowLinq.ValueTwo ";
                        }

                        // The parameter must be named rowLinq because the generated expression
                        // reads ValueOne and ValueTwo through that name from the LinqQuery passed
                        // to DynamicInvoke.
                        ParameterExpression pe = Expression.Parameter(typeof(LinqQuery), "rowLinq");

                        var lambda = DynamicExpressionParser.ParseLambda(new[] { pe }, null, lambdaString);


                        var compiledLambda = lambda.Compile();


                        var result = compiledLambda.DynamicInvoke(rowLinq);
                        bool resultBool = false;
                        // Anything other than a bool result is treated as false, which stops the
                        // chain for this result code.
                        if (result is bool)
                        {
                            resultBool = (bool)result;
                        }
                    
                        if (resultBool)
                        {
                            shouldRuleApplyToResulcode = true;
                            
                        }

                        if (!resultBool)
                        {
                            shouldRuleApplyToResulcode = false;
                            analyzeRules = false;
                            
                        }
                        
                        
                    }

                    if (shouldRuleApplyToResulcode) { analyzeRules=true; }
                    if (!shouldRuleApplyToResulcode) analyzeRules=false;


                }

                // With no usable rows, analyzeRules stays true, but a result code whose rules are
                // all empty never applies in the pull path.
                if (analyzeRules && linqQueries.Count > 0)
                {
                    GradingRule rule = resulcodeWithRules.Value;
                    tempResultcodes.Add(rule);
                    mes.ResultcodeIndex = rule.ResulcodeIndex;

                     // In pull mode the multiple-match check runs inside the loop. From the second
                     // match on, the index goes back to the first matching code and the remark is
                     // set, while a single match leaves that code's index in place.
                     if (tempResultcodes.Count >= 2)
                        {
                            mes.ResultcodeIndex = tempResultcodes[0].ResulcodeIndex;
                            output.OperatorBool = true;
                            mes.Remark = "Multiple Resultcodes apply";

                        }
                    
                }



            }


        }



        /// <summary>
        /// Chooses a result code for non-pull grading. Each code's rows are parsed with the numeric
        /// parser, and each row compares an integer from the script output, or the scaled force,
        /// against its limits through a Dynamic LINQ expression. Rows chain the same way as in the
        /// pull evaluator, and a code with no usable rows never applies.
        /// </summary>
        public void ConvertResultsToResultCode(ClassificationScriptOutputModel output, AutogradingSettings autogradingSettings, ISPCMeasurement mes)
        {
            List<GradingRule> tempResultcodes = new List<GradingRule>();

            Dictionary<int, GradingRule> resultcodeRules = autogradingSettings.ResultcodeRulesDictionary;

            MeasurementModel measurementView = new MeasurementModel();

            List<MeasurementModel> viewModels = new List<MeasurementModel>();

            viewModels.Add(measurementView);

            // Same force scaling as in the pull path: ResultNr 0 times 100, truncated when
            // compared, and 0 when that result is absent.
            ISPCMeasurementResult forceResult = mes.SPCMeasurementResults.Where(p => p.ResultNr == 0).FirstOrDefault();
            double forcePeakValue = 0;
            if (forceResult != null) forcePeakValue = forceResult.Result * 100;


            foreach (KeyValuePair<int, GradingRule> resulcodeWithRules in resultcodeRules)
            {
                bool analyzeRules = true;


                GradingRule gradingRule = resulcodeWithRules.Value;
                Dictionary<int, string> rules = gradingRule.GradingRulesDictionary;

                Dictionary<int, LinqQuery> linqQueries = new Dictionary<int, LinqQuery>();


                foreach (KeyValuePair<int, string> rule in rules)
                {
                    var ruleCount = rule.Key;
                    // Unlike the pull path, blank values are not filtered here and are parsed like
                    // any other line.
                    if (rule.Value != "---" && rule.Value != "Or----" && rule.Value != "And----")
                    {
                        var linqQuery = GradingRuleStringToQuery(rule.Value);
                        linqQueries.Add(ruleCount, linqQuery);
                    }
                    else
                    {
                        Utils.ReportProgress(Utils.Timestamp + " Grading rule line empty");
                    }
                }

                // Declared once per result code so it ends holding the last evaluated row's
                // outcome. A row that breaks the loop leaves the false value from the preceding
                // failed row.
                bool shouldRuleApplyToResulcode = false;
                foreach (KeyValuePair<int, LinqQuery> dictRow in linqQueries)
                {
                    

                    LinqQuery rowLinq = dictRow.Value;

                    if (rowLinq.AndOr == "Or") analyzeRules = true;
                    if (!analyzeRules) break;


                    
                    string lambdaString = "";

                    int intResult = 0;
                    // The script output is looked up by the row's ResultType only when that name
                    // is also configured in the settings, and the output is expected to contain an
                    // entry with that name. A name matching neither leaves intResult at 0, so the
                    // row compares 0 against its limits.
                    foreach (AutogradingResult autogradingresult in autogradingSettings.AutogradingResults)
                    {
                        
                        if (rowLinq.ResultType == autogradingresult.Name)
                        {
                            intResult = output.AutogradingResults.Where(x => x.Name == autogradingresult.Name).FirstOrDefault().Result;
                            
                        }
                    }

                    // ForcePeakValue overrides any script value, even if a configured result uses
                    // the same name.
                    if (rowLinq.ResultType == "ForcePeakValue") { intResult = (int)forcePeakValue; }

                    if (string.IsNullOrEmpty(rowLinq.OperatorTwo) | rowLinq.ValueTwo == 0)
                    {
                        lambdaString = $"{intResult} {rowLinq.OperatorOne} rowLinq.ValueOne";
                    }
                    else
                    {
                        lambdaString = $"{intResult} {rowLinq.OperatorOne} rowLinq.ValueOne AND {intResult} {rowLinq.OperatorTwo} rowLinq.ValueTwo ";
                    }

                    ParameterExpression pe = Expression.Parameter(typeof(LinqQuery), "rowLinq");

                    var lambda = DynamicExpressionParser.ParseLambda(new[] { pe }, null, lambdaString);


                    var compiledLambda = lambda.Compile();


                    var result = compiledLambda.DynamicInvoke(rowLinq);
                    bool resultBool = false;
                    if (result is bool)
                    {
                        resultBool = (bool)result;
                    }
                    
                    if (resultBool)
                    {
                        shouldRuleApplyToResulcode = true;

                    }

                    if (!resultBool)
                    {
                        shouldRuleApplyToResulcode = false;
                        analyzeRules = false;

                    }


                }

                if (shouldRuleApplyToResulcode)
                {
                    GradingRule rule = resulcodeWithRules.Value;
                    tempResultcodes.Add(rule);
                    mes.ResultcodeIndex = rule.ResulcodeIndex;
                }
            }
            // Unlike the pull evaluator, this decides after all codes are tried: two or more
            // matches select the first one in enumeration order and flag the operator, one match
            // selects itself, and none leaves ResultcodeIndex unchanged.
            if(tempResultcodes.Count >= 2)
            {
                mes.ResultcodeIndex = tempResultcodes[0].ResulcodeIndex;
                output.OperatorBool=true;
                mes.Remark = "Multiple Resultcodes apply";
                return;
            }
            
            if(tempResultcodes.Any())
            {
                mes.ResultcodeIndex = tempResultcodes[0].ResulcodeIndex;
            }
            
        }

        /// <summary>
        /// Parses a numeric rule of the form [And|Or-]ResultType-Op1-Value1-Op2-Value2, split on
        /// '-'. "And-Bond 1 Bond-&gt;-3--" gives AndOr "And", ResultType "Bond 1 Bond", "&gt;" and
        /// 3, with no second comparison. Because '-' is the separator, limits cannot be negative,
        /// and non-integer limits make int.Parse throw. A blank rule returns an empty query.
        /// </summary>
        public LinqQuery GradingRuleStringToQuery(string rule)
        {
            LinqQuery linqQuery = new LinqQuery();
            if (!string.IsNullOrWhiteSpace(rule))
            {
                string[] ruleSplit = rule.Split('-');

                if (ruleSplit[0] == "And" | ruleSplit[0] == "Or")
                {
                    linqQuery.AndOr = ruleSplit[0];
                    linqQuery.ResultType = ruleSplit[1];
                    linqQuery.OperatorOne = ruleSplit[2];
                    linqQuery.ValueOne = int.Parse(ruleSplit[3]);

                    // An empty fourth field (or third without prefix) leaves OperatorTwo and
                    // ValueTwo unset, which the evaluators treat as a single comparison.
                    if (!string.IsNullOrWhiteSpace(ruleSplit[4]))
                    {
                        linqQuery.OperatorTwo = ruleSplit[4];
                        linqQuery.ValueTwo = int.Parse(ruleSplit[5]);
                    }

                    return linqQuery;
                }
                else
                {
                    linqQuery.ResultType = ruleSplit[0];
                    linqQuery.OperatorOne = ruleSplit[1];
                    linqQuery.ValueOne = int.Parse(ruleSplit[2]);

                    if (!string.IsNullOrWhiteSpace(ruleSplit[3]))
                    {
                        linqQuery.OperatorTwo = ruleSplit[3];
                        linqQuery.ValueTwo = int.Parse(ruleSplit[4]);
                    }

                    return linqQuery;
                }
                
            }
            else
            {
                return linqQuery;
            }

        }


        /// <summary>
        /// Parses a pull rule of the form [And|Or-]ResultType-True|False into an equality row.
        /// "Or-Bond 2 Wire-False" gives AndOr "Or", ResultType "Bond 2 Wire" and BoolOne false.
        /// bool.Parse accepts True or False in any letter case and throws on anything else. A blank
        /// rule returns an empty query.
        /// </summary>
        private LinqQuery PullGradingRuleStringToQuery(string rule)
        {
            LinqQuery linqQuery = new LinqQuery();
            if (!string.IsNullOrWhiteSpace(rule))
            {
                string[] ruleSplit = rule.Split('-');

                if (ruleSplit[0] == "And" | ruleSplit[0] == "Or")
                {
                    linqQuery.AndOr = ruleSplit[0];
                    linqQuery.ResultType = ruleSplit[1];
                    linqQuery.OperatorOne = "=";
                    linqQuery.BoolOne = bool.Parse(ruleSplit[2]);
                    return linqQuery;
                }
                else
                {
                    linqQuery.ResultType = ruleSplit[0];
                    linqQuery.OperatorOne = "=";
                    linqQuery.BoolOne = bool.Parse(ruleSplit[1]);
                    return linqQuery;
                }

            }
            else
            {
                return linqQuery;
            }

        }

        /// <summary>
        /// Copies the script locations, procedure names and file and folder parameters from both
        /// script configurations, so the second configuration must exist even for non-pull
        /// settings. The configured results are copied into a new list, and image paths are then
        /// resolved from disk.
        /// </summary>
        public ClassificationScriptInputModel AutograddingSettingsToInputModel(AutogradingSettings autogradingSettings, IApplicationDirectories applicationDirectories, ISPCMeasurement mes)
        {
            ClassificationScriptInputModel input = new ClassificationScriptInputModel();

            input.FileParameters = autogradingSettings.HalconScriptModel.HalconScriptConfigModel.FileParameters;
            input.FolderParameters = autogradingSettings.HalconScriptModel.HalconScriptConfigModel.FolderParameters;
            input.ScriptLocationPath = autogradingSettings.HalconScriptModel.HalconScriptFile;
            input.ProcedureName = autogradingSettings.HalconScriptModel.HalconScriptConfigModel.ProcedureName;
            input.IsPullMethod = autogradingSettings.IsPullMethod;

            input.FileParametersTwo = autogradingSettings.HalconScriptModel.HalconScriptConfigModelTwo.FileParameters;
            input.ProcedureNameTwo = autogradingSettings.HalconScriptModel.HalconScriptConfigModelTwo.ProcedureName;
            input.ScriptLocationPathTwo = autogradingSettings.HalconScriptModel.HalconScriptFileTwo;

            

            input.AutogradingResults = autogradingSettings.AutogradingResults.ToList();


            SetPicturePat(applicationDirectories, mes, input, autogradingSettings.IsPullMethod);
            
            return input;
        }

        /// <summary>
        /// Fills the input's image paths from the picture directory using the measurement's file
        /// pattern. Paths that cannot be found stay null, and InputModelCheck reports and rejects
        /// them later.
        /// </summary>
        public void SetPicturePat(IApplicationDirectories applicationDirectories, ISPCMeasurement mes, ClassificationScriptInputModel input, bool isPullMethod)
        {
            if (isPullMethod)
            {
                // Pull grading needs five images, assigned by position in the order GetFiles
                // returns them: substrate, bond, wire, wedge substrate, wedge bond.
                string[] imageFullname = Directory.GetFiles(applicationDirectories.PictureDir, CondorSigma.BaseMeasurement.MeasurementPicturesPatternNoAutoGrading(mes.SampleNr, mes.MeasurementNr));
                if(imageFullname != null)
                {
                    

                    // With fewer than five files the indexing throws partway. Paths assigned
                    // before the missing index are kept and the rest stay null, so validation
                    // still fails with its own message.
                    try
                    {
                        input.SubstrateImageLocationPath = imageFullname[0];
                        input.BondImageLocationPath = imageFullname[1];
                        input.WireImageLocationPath = imageFullname[2];
                        input.WedgeSubstrateImageLocationPath = imageFullname[3];
                        input.WedgeBondImageLocationPath = imageFullname[4]; 
                    }
                    catch
                    {

                        Utils.ReportProgress(Utils.Timestamp + " No measurement pictures found");
                    }
                    
                }
                
            }
            else
            {
                // Non-pull grading takes only the first matching file, and null is stored when
                // none exists so validation can reject the input.
                string imageFullname = Directory.GetFiles(applicationDirectories.PictureDir, CondorSigma.BaseMeasurement.MeasurementPicturesPatternNoAutoGrading(mes.SampleNr, mes.MeasurementNr)).FirstOrDefault();
                if (imageFullname == null)
                {
                    Utils.ReportProgress(Utils.Timestamp + " No measurement picture found");
                }



                input.ImageLocationPath = imageFullname;
            }   
            
        }

        /// <summary>
        /// Stores the two paths the script output pictures are expected at. They are built in the
        /// picture directory from the measurement's sample and measurement numbers and joined with
        /// a backslash.
        /// </summary>
        public void SaveGradedPicturePath(ISPCMeasurement mes, IApplicationDirectories applicationDirectories, ClassificationScriptInputModel input)
        {
           string gradedPictureName = BaseMeasurement.SuggestFileNameHalconMeasurementPicture(mes.SampleNr, mes.MeasurementNr);
            string largerImagePath = applicationDirectories.PictureDir + "\\" + gradedPictureName;
            input.PicOnePath = largerImagePath;

            string gradedPictureNameTwo = BaseMeasurement.SuggestFileNameSecondHalconMeasurementPicture(mes.SampleNr, mes.MeasurementNr);
            string largerImagePathTwo = applicationDirectories.PictureDir + "\\" + gradedPictureNameTwo;
            input.PicTwoPath = largerImagePathTwo;
        }

        /// <summary>
        /// Checks every condition instead of returning on the first failure, so each problem is
        /// reported in one pass. Pull input needs all five images and both script files, other
        /// input needs one image and the first script, and both need a script path and at least one
        /// folder parameter.
        /// </summary>
        private bool InputModelCheck(ClassificationScriptInputModel input)
        {
            bool allParametersSet = true;

            if (input.IsPullMethod)
            {
                if (input.SubstrateImageLocationPath == null || 
                    input.BondImageLocationPath == null  || 
                    input.WireImageLocationPath == null || 
                    input.WedgeSubstrateImageLocationPath == null || 
                    input.WedgeBondImageLocationPath == null) 
                {
                    allParametersSet = false;
                    Utils.ReportProgress(Utils.Timestamp + " Not all measurement pictures found");
                }
                      

                // File.Exists returns false for a null path, so a missing script location is
                // reported both here and by the later null check.
                if (!File.Exists(input.ScriptLocationPath))
                {
                    allParametersSet = false;
                    Utils.ReportProgress(Utils.Timestamp + " Script one not found");
                }
                    

                if (!File.Exists(input.ScriptLocationPathTwo))
                {
                    allParametersSet = false;
                    Utils.ReportProgress(Utils.Timestamp + " Script two not found");
                }
                    

                
            }
            else
            {
                if (input.ImageLocationPath == null)
                {
                    allParametersSet = false;
                    Utils.ReportProgress(Utils.Timestamp + " No measurement picture found");
                }
                    
                if (!File.Exists(input.ScriptLocationPath))
                {
                    allParametersSet = false;
                    Utils.ReportProgress(Utils.Timestamp + " Script one not found");
                }
                    
            }
                
            if(input.ScriptLocationPath == null)
            {
                allParametersSet = false;
                Utils.ReportProgress(Utils.Timestamp + " No scriptlocation specified");
            }
                

            // FolderParameters must be non-null for this call. It is always taken from the first
            // script configuration, even in pull mode.
            if (!input.FolderParameters.Any())
            {
                allParametersSet = false;
                Utils.ReportProgress(Utils.Timestamp + " Parameters not correct");
            }
                

            return allParametersSet;

        }

    }
}
