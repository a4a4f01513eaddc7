/*
 * Root of an automation tree, and the only level that holds the tester, the active run settings
 * and the run storage; nested entries reach them through the overrides here. The whole tree
 * round-trips through a cached XmlSerializer as a byte array. After loading, the tree is re-wired
 * in a fixed order: legacy conversion, tester, parents, container lists and then the name
 * registry. Run counters go up when a run starts and go back down on abort. The map view lays the
 * tree out in model units and then rescales each element to the target area.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;
using AutomationModel.Services;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace AutomationModel
{
    /// <summary>
    /// The container at root level
    /// </summary>
    [Serializable]
    public class Automation:AutomationEntryContainer, IAmContainerReference
    {
        /// <summary>
        /// Set only through SetTester; the run methods here dereference it, so a tester must be set
        /// before Execute, ToolPosition or StopExecution.
        /// </summary>
        private ITester _Tester;

        /// <summary>
        /// Used for remembering choices. From all dialog interactions that have taken
        /// place for this automation.
        /// </summary>
        [XmlIgnore]
        public Dictionary<int, string> Choices = new Dictionary<int, string>();

        /// <summary>
        /// Sample definitions that describe sets of fiducials to use. See GUI Snapshots
        /// for example.
        /// </summary>
        [XmlIgnore]
        public List<SampleDefinition> SampleDefinitions = new List<SampleDefinition>();

        /// <summary>
        /// Created in the constructor and never serialized; nested entries reach it through
        /// GetActiveRunSettings.
        /// </summary>
        [XmlIgnore]
        public RunSettings ActiveRunSettings;

        /// <summary>
        /// Serialized with the automation, so counters such as RunNr carry over between saves.
        /// </summary>
        private RunStorage _runAutomationStorage = new RunStorage();
        public RunStorage RunAutomationStorage
        {
            get { return _runAutomationStorage; }
            set
            {
                // Null is ignored, so the getter never returns null.
                if (value != null)
                {
                    _runAutomationStorage = value;
                    OnPropertyChanged("RunAutomationStorage");
                }
            }
        }

        /// <summary>
        /// The name displayed inside list viewmodel items
        /// </summary>
        public string AutomationName;

        /// <summary>
        /// Serializer link to entry, will be initialized only the first time needed
        /// </summary>
        private static XmlSerializer _xmlSerializer;

        public event EventHandler EntryExecuted;

        public event EventHandler<int> NumberOfEntriesDetermined;

        [XmlIgnore]
        public IAutomationModelServices AutomationModelServices { get; set; }

        public string Name => AutomationName;

        /// <summary>
        /// The run settings are pointed at the same storage instance the automation holds, so run
        /// counters written through either are shared.
        /// </summary>
        public Automation()
        {
            ActiveRunSettings = new RunSettings();
            ActiveRunSettings.RunAutomationStorage = RunAutomationStorage;
        }

        public void PrepareContainer(Position position)
        {
            // not applicable in this context
        }

        /// <summary>
        /// The root acts as its own container. The other members of IAmContainerReference here are
        /// no-ops or fixed answers.
        /// </summary>
        public AutomationEntryContainer GetContainer()
        {
            return this;
        }

        public bool IsFiducial()
        {
            return false;
        }

        public void SetReferencePositionName(string name)
        {
            // not applicable on auto container
        }

        public void ResetRepeatNr()
        {
            // not applicable in this context
        }

        /// <summary>
        /// The root is never repeated, so there is no repeat label to return.
        /// </summary>
        public string SetCurrentRepeatNr(int repeatNr)
        {
            return null;            // not applicable in this context
        }

        /// <summary>
        /// receives an automation object from the near side
        /// </summary>
        public static Automation GetAutomationFromByteArray(byte[] MACR_Automation, ITester tester)
        {
            Trace.WriteLine($"Getting automation from byte array at: {DateTime.Now}");
            XmlSerializer serializer = GetSerializer();
            using (MemoryStream memStream = new MemoryStream(MACR_Automation))
            using (XmlReader reader = XmlReader.Create(memStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                // Deserialization goes through the property setters, which can replace the storage
                // object created by the constructor.
                Automation retValue = serializer.Deserialize(reader) as Automation;
                // These steps run in order: legacy entries are converted before anything walks the
                // tree, parents are linked before the container lists load, and the name registry
                // is filled last from the finished tree.
                retValue.ConvertLegacyEntries();
                retValue.SetTester(tester);
                retValue.UpdateParents();
                retValue.LoadContainerLists();
                retValue.BuildAvailableNamesList();

                // The storage was replaced during deserialization, so the run settings are
                // re-linked to it here. Without this line they would still point at the empty
                // storage made by the constructor.
                retValue.ActiveRunSettings.RunAutomationStorage = retValue.RunAutomationStorage;
                return retValue;
            }
        }

        public override void OnEntryExecutionFinished()
        {
            OnEntryExecuted();
        }

        /// <summary>
        /// Nothing is saved when no services are attached or when serialization fails. Exceptions
        /// are reported and not rethrown.
        /// </summary>
        public override void SaveAutomation()
        {
            try
            {
                var services = this.AutomationModelServices;
                if (services != null)
                {
                    var arrayData = GetByteArray();
                    if (arrayData != null)
                        services.SaveAutomation(arrayData);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
		}
		/// <summary>
		/// Returns the XML serialization of the whole tree as a byte array, or null after a handled
		/// failure. The result can be read back with GetAutomationFromByteArray.
		/// </summary>
		public byte[] GetByteArray()
		{
		    var serializer = GetSerializer();
		    using (var memStream = new MemoryStream())
		    {
		        try
		        {
		            // If serialization fails, the exception is handled and null is returned.
		            serializer.Serialize(memStream, this);
		        }
		        catch (Exception exc)
		        {
		            Utils.HandleException(exc);
		            return null;
		        }
		        var arrayData = memStream.ToArray();
                Trace.WriteLine($"Creating byte array at: {DateTime.Now}");
                return arrayData;
		    }
		}

	    /// <summary>
	    /// Building an XmlSerializer with extra types is costly, so one instance is created on
	    /// first use and reused for both reading and writing.
	    /// </summary>
	    public static XmlSerializer GetSerializer()
        {
            // Collects the public types of this assembly whose type attributes include
            // Serializable. These become the known derived types for polymorphic entry lists.
            if (_xmlSerializer == null)
            {
                // dynamically find all serilizable types defined in this assembly (and included)
                var serialTypes = Assembly.GetAssembly(typeof (Automation)).GetExportedTypes().
                    Where(t => (t.Attributes & TypeAttributes.Serializable) 
                    .Equals(TypeAttributes.Serializable)).ToList();

                // Listed explicitly because the attribute scan above does not pick them up.
                serialTypes.AddRange(new List<Type>
                {
                    // additional serializable types not defined in the assembly and not having the attribute 
                    typeof (GradingRunSettings), 
                    typeof (UseFiducialEntry),
                    typeof (Fiducial),
                    typeof (PatternEntry),
                    typeof(RepeatPatternEntry),
                    typeof(MatrixEntry),
                    typeof(MatrixElementEntry),
                    typeof(PatternReference),
                    typeof(SetFiducialEntry),
                    typeof(RunStorage),
                    typeof(AutoHookParameters)
                });
                _xmlSerializer = new XmlSerializer(typeof(Automation), serialTypes.ToArray());
            }
            return _xmlSerializer;
        }

        /// <summary>
        /// Create an indexed version of an automation. Each AutomationEntryContainer contains an
        /// array of IndexedAutomationEntry. Each entry keeps its original entry as well as its original position.
        /// </summary>
        private static void RecurseContainers(IAmContainerReference automation, int level, IndexedAutomationEntryContainer input,
            out IndexedAutomationEntryContainer output)
        {
            // output is the same object as input, so the items added below through either name go
            // into the same list.
            output = input;
            if (automation != null)
            {
                // Counts every entry, containers and leaves alike. For example, with entries
                // [leaf, container, leaf] the container gets index 1 and the second leaf gets
                // index 2.
                int containerNr = 0;
                foreach (AutomationEntry entry in automation.AutomationEntries)
                {
                    // Containers are wrapped and walked recursively at level + 1 before they are
                    // added. Their children are therefore in place by the time the wrapper joins
                    // this level.
                    if (entry is IAmContainerReference)
                    {
                        var automationContainerReference = entry as IAmContainerReference;
                        IndexedAutomationEntryContainer newIndexedEntry = new IndexedAutomationEntryContainer(containerNr,
                            level, automationContainerReference);
                        newIndexedEntry.Parent = input;
                        RecurseContainers(automationContainerReference, (level + 1),
                            newIndexedEntry, out newIndexedEntry);

                        output.ContainerItems.Add(newIndexedEntry);
                    }
                    else
                    {
                        IndexedAutomationEntry newIndexedEntry = new IndexedAutomationEntry(containerNr, level,
                            entry);
                        newIndexedEntry.Parent = input;
                        input.ContainerItems.Add(newIndexedEntry);
                    }
                    containerNr++;
                }
            }
        }

        /// <summary>
        /// Wrapper function, see RecurseContainers
        /// </summary>
        /// <param name="indexedautomation"></param>
        public void AutomationTreeStructureToIndexedAutomationTreeStructure(out IndexedAutomationEntryContainer indexedautomation)
        {
            // The walk starts at level 0 with an IndexedAutomation wrapping this object as the
            // root of the result.
            RecurseContainers(this, 0, new IndexedAutomation(this), out indexedautomation);
        }

        public override Dictionary<int, string> GetChoices()
        {
            return Choices;
        }

        public override ITester GetTester()
        {
            return _Tester;
        }

        /// <summary>
        /// Falls back to 0 and null when no services are attached. The number also stays 0 when the
        /// services return no number.
        /// </summary>
        public override void GetAutomationData(out int automationNr, out string automationName)
        {
            automationNr = 0;
            automationName = null;

            IAutomationModelServices services = AutomationModelServices;
            if (services != null)
            {
                var aut = services.GetAutomationNr();
                if (aut.HasValue)
                    automationNr = aut.Value;

                automationName = services.GetAutomationName();
            }
        }

        /// <summary>
        /// Starts a run: the run counters are reset and advanced first, and then the tester moves
        /// to the safe Z height using the active settings.
        /// </summary>
        public override void Execute(bool safeZHeight = false)
        {
            UpdateRunNumber();
            TesterServices.GotoSafeZHeight(_Tester, ActiveRunSettings);
        }

        internal override RunSettings GetActiveRunSettings()
        {
            return ActiveRunSettings;
        }

        internal override RunStorage GetRunStorage()
        {
            return RunAutomationStorage;
        }

        internal override void SetRunAutomationMessage(string message)
        {
            ActiveRunSettings.RunAutomationMessage = message;
        }

        internal override void SetLogAutomationMessage(string message)
        {
            ActiveRunSettings.LogAutomationMessage = message;
        }

        internal override SampleDefinition GetSampleDefinition(int? definitionNr)
        {
            // A null definitionNr never matches, so the result is null. It is also null when no
            // definition has that number.
            return SampleDefinitions.FirstOrDefault(s => definitionNr.HasValue && s.DefinitionNr == definitionNr.Value);
        }

        internal override void SetUserActionRequiredMessage(string message)
        {
            ActiveRunSettings.UserActionRequiredMessage = message;
        }

        /// <summary>
        /// The stage moves only when a move is needed and allowed; the two windows are cleaned up
        /// on every call.
        /// </summary>
        internal override void ToolPosition(bool enforce = false)
        {
            var tester = GetTester();
            var rs = GetActiveRunSettings();
            // In the automation editor's joystick mode the stage is left alone unless enforce is
            // true.
            if (enforce || rs.EditMode != JoystickEditMode.AutomationEditor)
            {
                // Moves only when the tester is not already at the tool position or its stage
                // position is unknown. The stage is set to Tool and then raised to the safe Z
                // height.
                if (!tester.IsAtToolPosition || tester.CurrentStagePosition == StagePosition.Unknown)
                {
                    // move to tool position
                    tester.SetStagePosition(StagePosition.Tool);
                    TesterServices.GotoSafeZHeight(tester, rs);
                }
            }

            rs.CleanupFiducialMonitorWindow();
            rs.CleanupImageProcessWindow();
        }

        /// <summary>
        /// Registry of names already used by pattern, set-fiducial and matrix entries.
        /// GetNextAvailableName uses it to make new default names.
        /// </summary>
        List<string> _availableNameStore = new List<String>();
        void BuildAvailableNamesList()
        {
            _availableNameStore = new List<String>();

            _availableNameStore.AddRange(GetEntriesOfType<PatternEntry>().Select(p => p.Name));
            _availableNameStore.AddRange(GetEntriesOfType<SetFiducialEntry>().Select(p => p.Name));
            _availableNameStore.AddRange(GetEntriesOfType<MatrixEntry>().Select(p => p.Name));
            // Duplicates are removed, so RemoveNameFromKnownNames drops a shared name for every
            // entry that used it.
            _availableNameStore = _availableNameStore.Distinct().ToList();
        }

        /// <summary>
        /// Returns the first "prefix n" with n starting at 1 that is not registered. With "Pattern
        /// 1" and "Pattern 2" known, the result is "Pattern 3". The name is not added here;
        /// AddNameToKnownNames records it.
        /// </summary>
        internal override string GetNextAvailableName(string prefix)
        {
            int i = 1;
            // The search stops at i = 1001, so the result never goes beyond "prefix 1001".
            while (_availableNameStore.Contains(prefix + " " + i) && i <= 1000)
            {
                i++;
            }
            return prefix + " " + i;
        }

        internal override void RemoveNameFromKnownNames(string name)
        {
            _availableNameStore.RemoveAll(n => n == name);
        }

        internal override void AddNameToKnownNames(string name)
        {
            if (!_availableNameStore.Contains(name))
                _availableNameStore.Add(name);
        }

        /// <summary>
        /// Wrapper function that creates a visualisation of this automation.
        /// </summary>
        public List<FrameworkElement> GetVisualisation(double width, double height, double fovWidth = -1, double fovHeight = -1)
        {
            double left, top;
            // The tree is laid out from the origin in model units; the fields of EnclosingRect
            // then give the extent that is used for scaling.
            Position nullPostion = new Position()
            {
                x = 0,
                y = 0
            };
            var children = new List<FrameworkElement>();
            try
            {
                children= GetVisualisation(ref nullPostion, nullPostion);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
                // A layout failure is reported and gives an empty picture instead of throwing.
                return new List<FrameworkElement>();
            }

            double sizeX = EnclosingRect.X2 - EnclosingRect.X1;
            double sizeY = EnclosingRect.Y2 - EnclosingRect.Y1;

            
            // Both factors take the smaller ratio so the shape is kept. For example, a 400×300
            // area and a 200×100 extent give ratios 2 and 3, and both become 2.
            double zoomX = width/sizeX;
            double zoomY = height/sizeY;

            zoomX = (zoomX < zoomY) ? zoomX : zoomY;
            zoomY = zoomX;

            // When both field-of-view sizes are given, each axis is scaled on its own to fit the
            // field of view, and the aspect ratio is no longer kept.
            if (fovWidth > 0 && fovHeight > 0)
            {
                zoomX = width/fovWidth;
                zoomY = height/fovHeight;
            }

            left = EnclosingRect.X1;
            top = EnclosingRect.Y1;

            // scale elements zoomX
            var childrenOut = new List<FrameworkElement>();
            foreach (var frameworkElement in children)
            {
                // Zero-size elements are points. They become 10×10 boxes shifted by 5 so the box
                // is centred on the scaled point. For example, left 20 at zoom 2 gives margin 35,
                // so the box spans 35 to 45 around 40.
                if (frameworkElement.Width == 0 && frameworkElement.Height == 0)
                {
                    // this is a form of destination element => make it symmetrically larger
                    frameworkElement.Width = 10;
                    frameworkElement.Height = 10;
                    frameworkElement.Margin = new Thickness((frameworkElement.Margin.Left * zoomX)-5, (frameworkElement.Margin.Top * zoomY)-5, 0,
                        0);
                    childrenOut.Add(frameworkElement);
                }

                else if (frameworkElement is System.Windows.Shapes.Line)
                {
                    // Lines and arrows carry their geometry in coordinates, so only the end points
                    // are scaled and the margins are kept.
                    var line = frameworkElement as  System.Windows.Shapes.Line;
                    line.X1 = line.X1 * zoomX;
                    line.X2 = line.X2 * zoomX;
                    line.Y1 = line.Y1 * zoomY;
                    line.Y2 = line.Y2 * zoomY;
                    childrenOut.Add(line);
                }

                else if (frameworkElement is Arrow)
                {
                    var arrow = frameworkElement as Arrow;
                    arrow.X1 = arrow.X1 * zoomX;
                    arrow.X2 = arrow.X2 * zoomX;
                    arrow.Y1 = arrow.Y1 * zoomY;
                    arrow.Y2 = arrow.Y2 * zoomY;
                    childrenOut.Add(arrow);
                }

                else if (frameworkElement is Grid)
                {
                    // this is a form of container element => make it symmetrically larger
                    (frameworkElement as Grid).Width = frameworkElement.Width*zoomX;
                    (frameworkElement as Grid).Height = frameworkElement.Height * zoomY;
                    (frameworkElement as Grid).Margin = new Thickness((frameworkElement.Margin.Left * zoomX)+5, (frameworkElement.Margin.Top * zoomY)-15, 0,0);
                    childrenOut.Add(frameworkElement);
                }

                else
                {
                    // this is a content element => make it symmetrically larger
                    frameworkElement.Width = frameworkElement.Width * zoomX + 10;
                    // Other elements grow by 10 after scaling and move back by 5, which adds 5 on
                    // every side around the scaled rectangle.
                    frameworkElement.Height = frameworkElement.Height * zoomY + 10;
                    frameworkElement.Margin = new Thickness((frameworkElement.Margin.Left * zoomX) - 5, (frameworkElement.Margin.Top * zoomY) - 5, 0, 0);
                    childrenOut.Add(frameworkElement);
                }
            }

            return childrenOut;
        }

        /// <summary>
        /// Writes each element's command type, size and margins to the trace output.
        /// </summary>
        private void WriteVisualizationSizes(List<FrameworkElement> children)
        {
            foreach (FrameworkElement frameworkElement in children)
            {
                Trace.WriteLine(
                    $"type = {(frameworkElement.Tag as AutomationEntry)?.CommandType} width: {frameworkElement.Width} height: {frameworkElement.Height} LeftMargin: {frameworkElement.Margin.Left} TopMargin: {frameworkElement.Margin.Top}");    
            }
        }

        /// <summary>
        /// Increase run nr for the currently executing run
        /// </summary>
        public void UpdateRunNumber()
        {
            // In skip-test mode the stored counters are left untouched. Otherwise a new run number
            // is taken and the totals of the previous run are cleared.
            if (!ActiveRunSettings.SkipTestMode)
            {
                RunAutomationStorage.RunNr++;
                RunAutomationStorage.AutomationAborted = false;
                RunAutomationStorage.TotalNrMeasurements = 0;
                RunAutomationStorage.TotalNrFailedMeasLastRun = 0;
            }
        }

        /// <summary>
        /// Undoes the increment made by UpdateRunNumber and marks the run as aborted; skip-test
        /// mode is skipped in the same way as there.
        /// </summary>
        public void CorrectRunNumber()
        {
            if (!ActiveRunSettings.SkipTestMode)
            {
                RunAutomationStorage.AutomationAborted = true;
                RunAutomationStorage.RunNr--;
            }
        }

        public void SetTester(ITester tester)
        {
            this._Tester = tester;
        }

        /// <summary>
        /// Order of shutdown: undo the spread, return to the tool position (subject to the
        /// editor-mode rule in ToolPosition), and only then clear the tester's running flag.
        /// </summary>
        public void StopExecution()
        {
            TesterServices.UnSpread(_Tester, ActiveRunSettings);
            ToolPosition(false);
            _Tester.RunningAutomation = false;
        }

        public virtual void OnNumberOfEntriesDetermined(int e)
        {
            NumberOfEntriesDetermined?.Invoke(this, e);
        }

        protected virtual void OnEntryExecuted()
        {
            EntryExecuted?.Invoke(this, EventArgs.Empty);
        }
    }
}
