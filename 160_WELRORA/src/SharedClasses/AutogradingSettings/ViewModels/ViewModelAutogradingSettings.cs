/*
 * Edits a method's autograding settings: grading rule rows for each result code, one or two Halcon
 * script files whose parameters are read from a JSON ".config" file placed next to the script, and
 * lists of start and end picture offsets. Rules for every result code of the group are staged in
 * TempResultcodeRulesDictionary. Changing SelectedResultCode stores the visible GradingRules rows
 * there under the previous code's index and loads the rows for the new code. SaveRules then writes
 * the whole staged set into AutogradingSettings. The constructor selects the first result code
 * before it fills the staging dictionary, so it reloads the rows afterwards.
 */
namespace WELRORA.SharedClasses.AutogradingSettings.ViewModels
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Input;
    using WELRORA.CondorSigma;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;
    using WELRORA.Wpf.MVVM;
    using static WELRORA.Wpf.MVVM.UtilsParentWindowTracking;

    public class ViewModelAutogradingSettings : SimpleINotifyPropertyChangedImplementation
    {
        private AutogradingSettings _autogradingSettings;

        private bool _useTwoScripts;

        /// <summary>
        /// Chooses the string format that GradingRuleRow uses to convert rows to and from the
        /// stored rule strings.
        /// </summary>
        private bool _isPullMethod;

        private ObservableCollection<ISPCResultcode> resultcodes;
        private ISPCResultcode selectedResultcode;
        private ObservableCollection<GradingRuleRow> gradingRules;

        private List<string> testResults;

        /// <summary>
        /// Only ever set to 0, as the index of the single empty row used when a result code has no
        /// staged rules.
        /// </summary>
        private int ruleIndex;

        /// <summary>
        /// True only while the constructor runs the script selection methods. This makes them reuse
        /// the stored script path and config instead of opening a file dialog.
        /// </summary>
        private bool ConfigExists;

        public AutogradingSettings AutogradingSettings
        {
            get => _autogradingSettings;
            set
            {
                if (_autogradingSettings != value)
                {
                    _autogradingSettings = value;
                    OnPropertyChanged(nameof(AutogradingSettings));
                }
            }
        }

        public bool UseTwoScripts
        {
            get
            {
                return _useTwoScripts;
            }

            set
            {
                if (_useTwoScripts != value)
                {
                    _useTwoScripts = value;
                    OnPropertyChanged(nameof(UseTwoScripts));
                }
            }
        }

        public bool IsPullMethod
        {
            get
            {
                return _isPullMethod;
            }

            set
            {
                if (_isPullMethod != value)
                {
                    _isPullMethod = value;
                    OnPropertyChanged(nameof(IsPullMethod));
                }
            }
        }

        public ObservableCollection<ISPCResultcode> Resultcodes
        {
            get => resultcodes;
            set
            {
                if (resultcodes != value)
                {
                    resultcodes = value;
                    OnPropertyChanged(nameof(Resultcodes));
                }
            }
        }

        public ISPCResultcode SelectedResultCode
        {
            get => selectedResultcode;
            set
            {
                if (selectedResultcode != value)
                {
                    // The outgoing code is remembered so that ResultcodeSelectionChanged can store
                    // its rows before loading the new code's rows.
                    PreviousResultCode = selectedResultcode;
                    selectedResultcode = value;
                    ResultcodeSelectionChanged();
                }
            }
        }

        public ISPCResultcode PreviousResultCode { get; set; }

        public ObservableCollection<GradingRuleRow> GradingRules
        {
            get => gradingRules;
            set
            {
                if (gradingRules != value)
                {
                    gradingRules = value;
                    OnPropertyChanged(nameof(GradingRules));
                }
            }
        }

        public List<string> TestResults
        {
            get => testResults;
            set => testResults = value;
        }

        private bool _twoScripts;

        public bool TwoScripts
        {
            get => _twoScripts;
            set
            {
                if (_twoScripts != value)
                {
                    _twoScripts = value;
                    OnPropertyChanged(nameof(TwoScripts));
                }
            }
        }

        /// <summary>
        /// Working copy of the rules, keyed by result code index, so edits do not reach
        /// AutogradingSettings until SaveRules runs.
        /// </summary>
        public Dictionary<int, GradingRule> TempResultcodeRulesDictionary { get; set; }

        /// <summary>
        /// Filled with the same FileParameter instances that the script config holds, so a value
        /// set through a bound item also changes the config.
        /// </summary>
        public ObservableCollection<FileParameter> ScriptFileParameters { get; set; }

        public ObservableCollection<FolderParameter> ScriptFolderParameters { get; set; }

        public ObservableCollection<FileParameter> ScriptTwoFileParameters { get; set; }

        public ObservableCollection<FolderParameter> ScriptTwoFolderParameters { get; set; }

        public ICommand SaveRulesCommand { get; private set; }
        public ICommand AddRuleLineCommand { get; private set; }
        public ICommand ResetGradingRuleCommand { get; private set; }
        public ICommand SelectScriptLocationPathCommand { get; private set; }
        public ICommand SelectScriptTwoLocationPathCommand { get; private set; }
        public ICommand SelectFilePathCommand { get; private set; }
        public ICommand SelectFolderPathCommand { get; private set; }

        public ICommand AddPictureCommand { get; private set; }

        public ICommand DeletePictureCommand { get; private set; }

        public ICommand AddEndPictureCommand { get; private set; }

        public ICommand DeleteEndPictureCommand { get; private set; }

        /// <summary>
        /// The order matters. Commands and the staging dictionary must exist before
        /// SelectedResultCode is assigned, because its setter reads TempResultcodeRulesDictionary
        /// and GradingRules.
        /// </summary>
        public ViewModelAutogradingSettings(AutogradingSettings settings, IMethod method, ISPCResultcodeGroup resultcodeGroup,
            ISPCDataProviderInterface dataProviderInterface, bool isPullMethod)
        {
            AutogradingSettings = settings;
            IsPullMethod = isPullMethod;
            ScriptFileParameters = new ObservableCollection<FileParameter>();
            ScriptFolderParameters = new ObservableCollection<FolderParameter>();
            ScriptTwoFileParameters = new ObservableCollection<FileParameter>();
            ScriptTwoFolderParameters = new ObservableCollection<FolderParameter>();
            InitCommands();
            TempResultcodeRulesDictionary = new Dictionary<int, GradingRule>();
            if (isPullMethod)
            {
                // A false argument leaves the flag already stored in the settings as it is.
                AutogradingSettings.IsPullMethod = true;
            }

            IList<ISPCResultcode> resultcodes;
            List<TestResultDefinition> testResultsDefinitions;

            // With no group, or a group with no codes, SelectedResultCode stays null and only one
            // blank rule row is shown.
            if (resultcodeGroup != null)
            {
                resultcodes = dataProviderInterface.GetSPCResultcodesForGroupNr(resultcodeGroup.GroupNr);
                if ((resultcodes != null) && (resultcodes.Count > 0))
                {
                    // PreviousResultCode is still null at this point, so the setter stores nothing
                    // and shows one blank row, because the staging dictionary is still empty.
                    SelectedResultCode = resultcodes[0];
                    AddResultcodesToObsCollection(resultcodes);

                    if (resultcodeGroup.GroupNr == settings.ResultCodeGroupNr)
                    {
                        // The stored rules belong to this group, so they are copied into the empty
                        // staging dictionary.
                        CoppyResultCodes();
                    }
                    else
                    {
                        // The stored rules belong to another group, so they are dropped and the
                        // settings take on the new group number.
                        settings.ResultcodeRulesDictionary = new Dictionary<int, GradingRule>();
                        settings.ResultCodeGroupNr = resultcodeGroup.GroupNr;
                    }
                }
            }

            testResultsDefinitions = method.TestResultDefinitions;
            TestResultDefinitionsToString(testResultsDefinitions);

            // The rows are loaded again here because the staged rules only exist after the copy
            // above, later than the first selection.
            if ((SelectedResultCode != null) && (TempResultcodeRulesDictionary.ContainsKey((int)SelectedResultCode.Index)))
            {
                ReadGradingRule();
            }
            else
            {
                ruleIndex = 0;
                GradingRules = new ObservableCollection<GradingRuleRow>();
                GradingRules.Add(new GradingRuleRow(ruleIndex));
            }

            if (!string.IsNullOrWhiteSpace(AutogradingSettings.HalconScriptModel.HalconScriptFile))
            {
                // The flag stays set only for these calls, so the script paths and configs already
                // stored are shown without a file dialog. It is cleared so that later command runs
                // prompt for a file.
                ConfigExists = true;
                SelectScriptLocationPath();
                TwoScripts = AutogradingSettings.HalconScriptModel.HalconScriptConfigModel.TwoScripts;
                if (TwoScripts)
                {
                    SelectScriptTwoLocationPath();
                }
                ConfigExists = false;
            }

            // Builds the results list when none exist yet; SelectScriptLocationPath may already
            // have built it when a config was present.
            if(AutogradingSettings.AutogradingResults.Count == 0)
            {
                AutogradingSettings.setAutogradingResults();
            }    
        }

        private void InitCommands()
        {
            string callerName = nameof(ViewModelAutogradingSettings);
            SaveRulesCommand = new RelayCommand(SaveRules, $"{nameof(callerName)}.{nameof(SaveRulesCommand)}");
            AddRuleLineCommand = new RelayCommand(AddGradingRuleLine, $"{nameof(callerName)}.{nameof(AddRuleLineCommand)}");
            ResetGradingRuleCommand = new RelayCommand(ResetGradingRule, $"{nameof(callerName)}.{nameof(ResetGradingRuleCommand)}");
            SelectScriptLocationPathCommand = new RelayCommand(SelectScriptLocationPath, $"{callerName}.{nameof(SelectScriptLocationPathCommand)}");
            SelectScriptTwoLocationPathCommand = new RelayCommand(SelectScriptTwoLocationPath, $"{callerName}.{nameof(SelectScriptTwoLocationPathCommand)}");
            // SelectFilePath and SelectFolderPath are called here once; the lambdas they return
            // get the bound parameter object as the command argument.
            SelectFilePathCommand = new DelegateCommand(SelectFilePath(), $"{callerName}.{nameof(SelectFilePathCommand)}");
            SelectFolderPathCommand = new DelegateCommand(SelectFolderPath(), $"{callerName}.{nameof(SelectFolderPathCommand)}");
            AddPictureCommand = new RelayCommand(AddPicture, $"{nameof(callerName)}.{nameof(AddPictureCommand)}");
            DeletePictureCommand = new RelayCommand(DeletePicture, $"{nameof(callerName)}.{nameof(DeletePictureCommand)}");
            AddEndPictureCommand = new RelayCommand(AddEndPicture, $"{nameof(callerName)}.{nameof(AddEndPictureCommand)}");
            DeleteEndPictureCommand = new RelayCommand(DeleteEndPicture, $"{nameof(callerName)}.{nameof(DeleteEndPictureCommand)}");
        }

        /// <summary>
        /// Run from the command, this asks for an .hdev file and loads its ".config" JSON. In both
        /// cases it then refills the displayed parameters from whatever config model is stored. If
        /// no config file exists, the previous config's parameters are shown again.
        /// </summary>
        private void SelectScriptLocationPath()
        {
            // only if Command 
            if (!ConfigExists)
            {
                string hdevFilePath = GetHdevFileString(PropertyNameToWords(nameof(AutogradingSettings.HalconScriptModel.HalconScriptFile)));
                // get path to hdev file.

                if (!string.IsNullOrEmpty(hdevFilePath))
                {

                    AutogradingSettings.HalconScriptModel.HalconScriptFile = hdevFilePath;

                    // For example, "grade.hdev" is paired with "grade.hdev.config".
                    string configPath = hdevFilePath + ".config";

                    // Look if hdev.config exist!
                    if (File.Exists(configPath))
                    {

                        // Read hdev.config 
                        StreamReader r = File.OpenText(configPath);
                        JsonSerializer serializer = new JsonSerializer();

                        // Newtonsoft.Json replaces the whole config model, and TwoScripts follows
                        // the config's own flag.
                        AutogradingSettings.HalconScriptModel.HalconScriptConfigModel = (HalconScriptConfigModel)serializer.Deserialize(r, typeof(HalconScriptConfigModel));
                        TwoScripts = AutogradingSettings.HalconScriptModel.HalconScriptConfigModel.TwoScripts;
                    }
                }
            }

            ScriptFileParameters.Clear();
            ScriptFolderParameters.Clear();
            if (AutogradingSettings.HalconScriptModel.HalconScriptConfigModel != null)
            {
                // write file parameters based on hdev.config to view model
                foreach (FileParameter fileParameter in AutogradingSettings.HalconScriptModel.HalconScriptConfigModel.FileParameters)
                {
                    ScriptFileParameters.Add(fileParameter);
                }

                foreach (FolderParameter folderParameter in AutogradingSettings.HalconScriptModel.HalconScriptConfigModel.FolderParameters)
                {
                    ScriptFolderParameters.Add(folderParameter);
                }

                // The autograding results are rebuilt from the newly loaded script config.
                AutogradingSettings.setAutogradingResults();
            }
        }

        private void SelectScriptTwoLocationPath()
        {
            if (!ConfigExists)
            {
                // Same steps as for the first script, except that TwoScripts is not changed and
                // the results list is not rebuilt.
                string hdevFilePath = GetHdevFileString(PropertyNameToWords(nameof(AutogradingSettings.HalconScriptModel.HalconScriptFileTwo)));

                if (!string.IsNullOrEmpty(hdevFilePath))
                {
                    AutogradingSettings.HalconScriptModel.HalconScriptFileTwo = hdevFilePath;

                    string configPath = hdevFilePath + ".config";
                    if (File.Exists(configPath))
                    {
                        // Read hdev.config 
                        StreamReader r = File.OpenText(configPath);
                        JsonSerializer serializer = new JsonSerializer();

                        AutogradingSettings.HalconScriptModel.HalconScriptConfigModelTwo = (HalconScriptConfigModel)serializer.Deserialize(r, typeof(HalconScriptConfigModel));
                    }
                }
            }

            ScriptTwoFileParameters.Clear();
            ScriptTwoFolderParameters.Clear();
            if (AutogradingSettings.HalconScriptModel.HalconScriptConfigModelTwo != null)
            {
                // write file parameters based on hdev.config to view model
                foreach (FileParameter fileParameter in AutogradingSettings.HalconScriptModel.HalconScriptConfigModelTwo.FileParameters)
                {
                    ScriptTwoFileParameters.Add(fileParameter);
                }

                foreach (FolderParameter folderParameter in AutogradingSettings.HalconScriptModel.HalconScriptConfigModelTwo.FolderParameters)
                {
                    ScriptTwoFolderParameters.Add(folderParameter);
                }
            }
        }

        /// <summary>
        /// The returned action takes the FileParameter bound to a row. A non-empty path is copied
        /// to the parameter with the same Description in each script config that exists.
        /// </summary>
        private Action<object> SelectFilePath()
        {
            return (x) =>
            {
                FileParameter command = x as FileParameter;

                if (command == null)
                {
                    return;
                }

                // The bound parameter's Value is overwritten even when the dialog returns an empty
                // path; the config copies below change only for a non-empty path.
                command.Value = Utils.GetFilePathDialog(command.Description, null, command.FileFilter);

                if (!string.IsNullOrEmpty(command.Value))
                {
                    // Matched by Description; the value is written to the first matching parameter
                    // in each script config. The second loop is skipped when HalconScriptConfigModelTwo
                    // is not set.
                    foreach (FileParameter fileParameter in AutogradingSettings.HalconScriptModel.HalconScriptConfigModel.FileParameters)
                    {
                        if (fileParameter.Description == command.Description)
                        {
                            fileParameter.Value = command.Value;
                            break;
                        }
                    }

                    foreach (FileParameter fileParameter in AutogradingSettings.HalconScriptModel.HalconScriptConfigModelTwo?.FileParameters ?? Enumerable.Empty<FileParameter>())
                    {
                        if (fileParameter.Description == command.Description)
                        {
                            fileParameter.Value = command.Value;
                            break;
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Works like SelectFilePath but matches folder parameters by Key, and only in the first
        /// script's config.
        /// </summary>
        private Action<object> SelectFolderPath()
        {
            return (x) =>
            {
                FolderParameter command = x as FolderParameter;

                if (command == null)
                {
                    return;
                }

                // The tracked current parent window becomes the owner of the folder dialog.
                Window parent = GetCurrentParent();

                command.Value = Utils.FolderBrowserDialog(parent);

                if (!string.IsNullOrEmpty(command.Value))
                {
                    foreach (FolderParameter folderParameter in AutogradingSettings.HalconScriptModel.HalconScriptConfigModel.FolderParameters)
                    {
                        if (folderParameter.Key == command.Key)
                        {
                            folderParameter.Value = command.Value;
                            break;
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Adds a space before each capital inside a word to make a readable dialog title, e.g.
        /// "HalconScriptFile" becomes "Halcon Script File".
        /// </summary>
        private string PropertyNameToWords(string propertyName)
        {
            return Regex.Replace(propertyName, "(\\B[A-Z]+?(?=[A-Z][^A-Z])|\\B[A-Z]+?(?=[^A-Z]))", " $1");
        }

        /// <summary>
        /// The staging dictionary is empty when this runs from the constructor, so Add cannot hit a
        /// duplicate key.
        /// </summary>
        private void CoppyResultCodes()
        {
            if (AutogradingSettings.ResultcodeRulesDictionary == null)
            {
                AutogradingSettings.ResultcodeRulesDictionary = new Dictionary<int, GradingRule>();
            }
            // Not in Place Copy!
            foreach (KeyValuePair<int, GradingRule> pair in AutogradingSettings.ResultcodeRulesDictionary)
            {
                TempResultcodeRulesDictionary.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Called from the SelectedResultCode setter after both fields are updated. It stores the
        /// rows of the old code, then loads or creates the rows for the new one.
        /// </summary>
        private void ResultcodeSelectionChanged()
        {
            //-- Copy old ResultCode
            if (PreviousResultCode != null)
            {
                GradingRule grule = new GradingRule();
                grule.GradingRulesDictionary = new Dictionary<int, string>();
                // Each stored rule records its own result code index as well as being keyed by it.
                grule.ResulcodeIndex = (int)PreviousResultCode.Index;
                foreach (GradingRuleRow row in GradingRules)
                {
                    string value = row.RuleRowToString(IsPullMethod);
                    // RuleIndex values must be unique across rows, since Dictionary.Add throws on
                    // a duplicate key.
                    grule.GradingRulesDictionary.Add(row.RuleIndex, value);
                }
                if (!TempResultcodeRulesDictionary.ContainsKey((int)PreviousResultCode.Index))
                {
                    TempResultcodeRulesDictionary.Add((int)PreviousResultCode.Index, grule);
                }
                else
                {
                    TempResultcodeRulesDictionary[(int)PreviousResultCode.Index] = grule;
                }
            }

            //-- Show new selected ResultCode
            if (TempResultcodeRulesDictionary.ContainsKey((int)SelectedResultCode.Index))
            {
                ReadGradingRule();
            }
            else
            {
                // A code with no staged rules starts with one empty row at index 0.
                ruleIndex = 0;
                GradingRules = new ObservableCollection<GradingRuleRow>();
                GradingRules.Add(new GradingRuleRow(ruleIndex));
            }
        }

        /// <summary>
        /// Rebuilds the rows from the rule strings stored for the selected code, using each
        /// dictionary key as the row index.
        /// </summary>
        private void ReadGradingRule()
        {
            Dictionary<int, string> rules = TempResultcodeRulesDictionary[(int)SelectedResultCode.Index].GradingRulesDictionary;
            GradingRules = new ObservableCollection<GradingRuleRow>();
            foreach (KeyValuePair<int, string> pair in rules)
            {
                string value = pair.Value;
                GradingRuleRow gridRow = new GradingRuleRow(pair.Key);

                gridRow.StringToRuleRow(value, IsPullMethod);
                GradingRules.Add(gridRow);
            }
        }

        private void TestResultDefinitionsToString(List<TestResultDefinition> resultdef)
        {
            TestResults = new List<string>();
            foreach (TestResultDefinition def in resultdef)
            {
                if (def.Description == null)
                {
                    // A definition without a description is listed by its TestResultType name
                    // instead.
                    string err = def.TestResultType.ToString();
                    TestResults.Add(err);
                }
                else
                {
                    TestResults.Add(def.Description);
                }
            }
        }

        /// <summary>
        /// The row count becomes the new row's index, e.g. three rows give a new row with index 3.
        /// </summary>
        private void AddGradingRuleLine()
        {
            int count = GradingRules.Count;
            GradingRules.Add(new GradingRuleRow(count));
        }

        /// <summary>
        /// Drops all rows of the selected code from the view and leaves one blank row. The staged
        /// rules are replaced only when the selection changes or SaveRules runs.
        /// </summary>
        private void ResetGradingRule()
        {
            ruleIndex = 0;
            GradingRules = new ObservableCollection<GradingRuleRow>();
            GradingRules.Add(new GradingRuleRow(ruleIndex));
        }

        /// <summary>
        /// Does nothing without a selected code. Otherwise it stores the current rows like a
        /// selection change would, then copies every staged rule into settings.
        /// </summary>
        private void SaveRules()
        {
            if (SelectedResultCode == null)
            {
                return;
            }

            GradingRule grule = new GradingRule();
            grule.GradingRulesDictionary = new Dictionary<int, string>();
            grule.ResulcodeIndex = (int) SelectedResultCode.Index;
            foreach (GradingRuleRow row in GradingRules)
            {
                string value = row.RuleRowToString(IsPullMethod);
                grule.GradingRulesDictionary.Add(row.RuleIndex, value);
            }
            if (!TempResultcodeRulesDictionary.ContainsKey((int) SelectedResultCode.Index))
            {
                TempResultcodeRulesDictionary.Add((int) SelectedResultCode.Index, grule);
            }
            else
            {            
                TempResultcodeRulesDictionary[(int) SelectedResultCode.Index] = grule;
            }

            // A new dictionary is built, so entries added to or replaced in the staging dictionary
            // later do not change the saved settings until the next save.
            AutogradingSettings.ResultcodeRulesDictionary = new Dictionary<int, GradingRule>();

            foreach(var pair in TempResultcodeRulesDictionary)
            {
                AutogradingSettings.ResultcodeRulesDictionary.Add(pair.Key, pair.Value);
            }
        }

        private void AddResultcodesToObsCollection(IEnumerable<ISPCResultcode> codes)
        {
            Resultcodes = new ObservableCollection<ISPCResultcode>();

            foreach (ISPCResultcode resultCode in codes)
            {
                Resultcodes.Add(resultCode);
            }
        }

        /// <summary>
        /// Used for both scripts, with the title made by PropertyNameToWords.
        /// </summary>
        private string GetHdevFileString(string title)
        {
            return Utils.GetFilePathDialog(title, null, "HDEV File|*.hdev*");
        }

        /// <summary>
        /// Add Picture Index to list StartPictureOffset.
        /// </summary>
        private void AddPicture()
        {
            // Indices are 1-based, e.g. with two entries the new entry gets Index 3. The new entry
            // starts with offset 0.
            int value = AutogradingSettings.StartPictureOffset.Count; // +1
            AutogradingSettings.StartPictureOffset.Add(new PictureOffset { Index = value + 1, Offset = 0.0f });
        }

        /// <summary>
        /// Remove Picture Index from list StartPictureOffset.
        /// </summary>
        private void DeletePicture()
        {
            // Only the last entry is removed, which keeps the indices contiguous; an empty list is
            // left as is.
            int value = AutogradingSettings.StartPictureOffset.Count;
            if (value != 0)
            {
                value--;
                AutogradingSettings.StartPictureOffset.RemoveAt(value);
            }
        }

        /// <summary>
        /// Same as AddPicture but for EndPictureOffset, e.g. with no entries the first entry gets
        /// Index 1.
        /// </summary>
        private void AddEndPicture()
        {
            int value = AutogradingSettings.EndPictureOffset.Count; // +1
            AutogradingSettings.EndPictureOffset.Add(new PictureOffset { Index = value + 1, Offset = 0.0f });
        }

        /// <summary>
        /// Same as DeletePicture: removes the last end offset and does nothing on an empty list.
        /// </summary>
        private void DeleteEndPicture()
        {
            int value = AutogradingSettings.EndPictureOffset.Count;
            if (value != 0)
            {
                value--;
                AutogradingSettings.EndPictureOffset.RemoveAt(value);
            }
        }
    }
}
