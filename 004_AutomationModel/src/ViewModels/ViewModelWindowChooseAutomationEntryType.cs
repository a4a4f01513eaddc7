/*
 * Offers a categorised catalogue of automation entry types, each backed by a ready-made template
 * entry, and hands back the template the user picks. The constructor removes templates whose
 * hardware, service or user permission is not available, and disposes each one it removes.
 * SelectEntry stores the chosen template in a static field. For pattern, fiducial, matrix and
 * leadframe-index types it first opens a follow-up dialog that names or links the entry, and
 * cancelling that dialog clears the choice. GetSelectedEntryType reads the stored entry
 * statically. Dispose then releases every template still listed except the selected one, so
 * selection has to happen before Dispose.
 */
using AutomationModel.Entries;
using AutomationModel.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using WELRORA.ImageProcessing.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// The selected entry lives in a static field, so it is shared by every instance. Creating a
    /// new instance resets it, and the last SelectEntry call on any instance determines what
    /// GetSelectedEntryType returns.
    /// </summary>
    public class ViewModelWindowChooseAutomationEntryType : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        /// <summary>
        /// Field initializers run before this body, so all seven template lists are already full
        /// when the pruning below searches them.
        /// </summary>
        public ViewModelWindowChooseAutomationEntryType(AutomationEntryContainer parent, IImageProcessingServiceUI imageProcessingService)
        {
            _parent = parent;
            // Clears any selection left in the static field by an earlier instance, so SelectEntry
            // starts from nothing.
            _selectedEntry = null;

            ITester tester = parent.GetTester();
            parent.GetActiveRunSettings();

            // With a null tester neither check runs: the rotation table template stays in the list
            // and LeadFrameLoaderVisible keeps its Collapsed default.
            if (tester != null)
            {
                // No rotating table available -> REMOVE
                if (tester.RotatingTable == null)
                {
                    // FindIndex compares exact runtime types, so only a template of exactly this
                    // class matches. It returns -1 when the template is absent, which the guard
                    // below skips.
                    int index = _controlTypes.FindIndex(t => t.NewEntry.GetType() == typeof(RotationTableEntry));
                    if (index >= 0)
                    {
                        // The template is disposed before removal because Dispose later only walks
                        // the lists; once removed, it would never be released.
                        _controlTypes[index].NewEntry.Dispose();
                        _controlTypes.RemoveAt(index);
                    }
                }

                // We only want to use the leadframe entries if we have a leadframe loader
                if (tester.LeadframeLoader == null)
                    LeadFrameLoaderVisible = System.Windows.Visibility.Collapsed;
                else
                    LeadFrameLoaderVisible = System.Windows.Visibility.Visible;
            }

            // Image processing service not available -> REMOVE
            if (imageProcessingService == null)
            {
                // Only the first matching template is removed, and each list holds one instance of
                // this type.
                int index = _testTypes.FindIndex(t => t.NewEntry.GetType() == typeof(TestImageProcessingEntry));
                if (index >= 0)
                {
                    _testTypes[index].NewEntry.Dispose();
                    _testTypes.RemoveAt(index);
                }
            }

            // A null service also satisfies this condition, so with no service both the
            // image-processing test template above and the tool inspection template here are
            // removed.
            if (imageProcessingService == null || !imageProcessingService.IsToolInspectionServiceAvailable())
            {
                Trace.WriteLine("Tool inspection service not available. Check if this service is enabled!");
                
                // Same remove-and-dispose step as above, applied to the camera and light list.
                int index = _cameraLightTypes.FindIndex(t => t.NewEntry.GetType() == typeof(ToolInspectionEntry));
                if (index >= 0)
                {
                    _cameraLightTypes[index].NewEntry.Dispose();
                    _cameraLightTypes.RemoveAt(index);
                }
            }

            // The script step needs both the image processing service and a WELRORA user in the
            // active run settings. If either is missing, the step is hidden.
            if (imageProcessingService == null || !(parent.GetActiveRunSettings().CurrentUser.IsWELRORAUser))
            {
                // Short-circuit evaluation means the run settings are not read when the service is
                // null. Otherwise the template is removed when the current user is not flagged as
                // a WELRORA user.
                int index = _generalTypes.FindIndex(t => t.NewEntry.GetType() == typeof(RunHalconScriptEntry));
                if (index >= 0)
                {
                    _generalTypes[index].NewEntry.Dispose();
                    _generalTypes.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Returns true only when an entry remains selected after any follow-up dialog. A null
        /// selection leaves the static field untouched, so the result then reflects whatever was
        /// stored before; right after construction that is null, giving false.
        /// </summary>
        public bool SelectEntry(AutomationEntryWithTypeName selection)
        {
            if (selection != null)
            {
                // The template instance itself is stored, not a copy. The handlers below mutate it
                // in place, or set the field back to null on cancel.
                _selectedEntry = selection.NewEntry;

                // Create pattern Entry
                if (selection.EntryTypeName == Resources.Pattern || selection.EntryTypeName == Resources.Repeat_pattern)
                {
                    // Types are told apart by their localized display name. Pattern and Repeat
                    // pattern both map to PatternReference templates and share this handler.
                    HandleSelectPattern(selection);
                }
                // Create fiducial entry
                else if (selection.EntryTypeName == Resources.Set_fiducial)
                {
                    HandleSelectSetFiducial();
                }
                // Create use fiducial entry
                else if (selection.EntryTypeName == Resources.Use_fiducial)
                {
                    HandleSelectUseFiducial();
                }
                // Create matrix Entry
                else if (selection.EntryTypeName == Resources.Define_matrix || selection.EntryTypeName == Resources.Leadframe_index)
                {
                    // Define matrix and Leadframe index both need only a user-chosen name. The
                    // handler sets it on whichever of the two entry classes was selected.
                    HandleDefineMatrix();
                }
                // Create matrix element entry
                else if (selection.EntryTypeName == Resources.Matrix_element || selection.EntryTypeName == Resources.Use_Leadframe_Index)
                {
                    // Matrix element and Use leadframe index both link to an existing named
                    // element, chosen through the matrix dialog.
                    HandleMatrixElement();
                }
            }

            // Types without a follow-up dialog always reach here with their template still set, so
            // they return true.
            return _selectedEntry != null;
        }

        /// <summary>
        /// Links the selected PatternReference to a pattern by name. The dialog either returns an
        /// existing pattern, or a new one whose name does not yet exist in the parent.
        /// </summary>
        private void HandleSelectPattern(AutomationEntryWithTypeName selection)
        {
            ViewModelCreateChoosePattern vm = new ViewModelCreateChoosePattern(_parent, selection.EntryTypeName);
            ViewWindowCreateOrChoosePattern dialog = new ViewWindowCreateOrChoosePattern(vm);

            // ShowDialog returns a nullable bool, and only true counts as confirmation; false or
            // null clears the selection in the else branch.
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                // Both pattern type names carry PatternReference templates, so this cast yields
                // the selected template.
                PatternReference entry = _selectedEntry as PatternReference;

                PatternEntry pat = vm.GetSelectedEntry();
                // Confirming without a chosen pattern is treated like a cancel.
                if (pat == null)
                {
                    _selectedEntry = null;
                    return;
                }

                // is this new or a copy of existing one?
                if (!_parent.PatternEntries.Exists(p => p.Name == pat.Name))
                {
                    // this is new pattern (just name was chnaged)
                    pat.SetParent(_parent);
                    // Example: picking existing pattern "P1" skips this block and only copies the
                    // name. Entering a name not yet in PatternEntries, such as "P2", first
                    // re-parents that pattern and registers it with the parent, then copies the
                    // name.
                    _parent.AddPatternEntry(pat);
                }

                // The reference stores only the pattern's name, which is how it finds the pattern
                // in the parent's PatternEntries.
                entry.Name = pat.Name;
            }
            else
            {
                _selectedEntry = null;
            }
        }

        /// <summary>
        /// Asks for a fiducial name, seeded with the parent's next available "Fiducial" name. Names
        /// the parent reports as unavailable are passed in with it.
        /// </summary>
        private void HandleSelectSetFiducial()
        {
            // With a null parent, the null-conditional calls pass null for both the suggested name
            // and the unavailable names.
            ViewModelEditElement vmEdit = new ViewModelEditElement(_parent?.GetNextAvailableName("Fiducial"),
                    Resources.Fiducial_lowercase, _parent?.GetUnavailableNames());
            ViewWindowEditElement dialog = new ViewWindowEditElement(vmEdit);
            dialog.ShowDialog();

            // On confirmation, ExecuteAtStart is set to true only when no LeadframeIndexEntry
            // encloses the insertion point.
            if (dialog.DialogResult == true)
            {
                bool isInsideLeadframeIndex = false;

                // Must be direct or indirect child of LeadframeIndexEntry
                AutomationEntryContainer current = _parent;
                // Walks up from the parent, testing the parent itself first. Example: parent is a
                // matrix whose own parent is a LeadframeIndexEntry; the second iteration matches,
                // so ExecuteAtStart becomes false. A null parent skips the loop and ExecuteAtStart
                // stays true.
                while (current != null)
                {
                    if (current is LeadframeIndexEntry)
                    {
                        isInsideLeadframeIndex = true;
                        break;
                    }

                    current = current.GetParent();
                }

                (_selectedEntry as SetFiducialEntry).Name = vmEdit.SelectedName;
                (_selectedEntry as SetFiducialEntry).ExecuteAtStart = !isInsideLeadframeIndex;
            }
            else
            {
                _selectedEntry = null;
            }
        }

        /// <summary>
        /// Links the UseFiducialEntry to an existing fiducial, chosen from those the dialog's view
        /// model offers for the parent.
        /// </summary>
        private void HandleSelectUseFiducial()
        {
            ViewModelUseFiducial vm = new ViewModelUseFiducial(_parent);
            ViewWindowChooseFiducial dialog = new ViewWindowChooseFiducial(vm);

            // Only an explicit true keeps the entry; the name is then copied from the dialog's
            // selected item.
            bool? result = dialog.ShowDialog();
            if (result == true)
                (_selectedEntry as UseFiducialEntry).Name = vm.SelectedItem.Name;
            else
                _selectedEntry = null;
        }

        /// <summary>
        /// Names a new matrix or leadframe index entry, both seeded from the parent's next
        /// available "Matrix" name.
        /// </summary>
        private void HandleDefineMatrix()
        {
            // Unlike the fiducial handler, the first argument dereferences the parent without a
            // null check.
            ViewModelEditElement vmEdit = new ViewModelEditElement(_parent.GetNextAvailableName("Matrix"),
                    Resources.Matrix_lowercase, _parent?.GetUnavailableNames());
            ViewWindowEditElement dialog = new ViewWindowEditElement(vmEdit);
            dialog.ShowDialog();

            // Exactly one of the two type checks below matches the template chosen in SelectEntry.
            // The new name is only applied on confirmation.
            if (dialog.DialogResult == true)
            {
                if (_selectedEntry is MatrixEntry)
                    (_selectedEntry as MatrixEntry).Name = vmEdit.SelectedName;
                else if (_selectedEntry is LeadframeIndexEntry)
                    (_selectedEntry as LeadframeIndexEntry).Name = vmEdit.SelectedName;
            }
            else
            {
                _selectedEntry = null;
            }
        }

        /// <summary>
        /// Links a matrix element or leadframe index user to a matrix chosen from the parent's
        /// context.
        /// </summary>
        private void HandleMatrixElement()
        {
            ViewModelChooseMatrix vm = new ViewModelChooseMatrix(_parent);
            ViewWindowChooseMatrix dialog = new ViewWindowChooseMatrix(vm);

            bool? result = dialog.ShowDialog();
            // On confirmation, the name may still be null when the dialog has no selected item,
            // because of the null-conditional access below.
            if (result == true)
            {
                if (_selectedEntry is MatrixElementEntry)
                    (_selectedEntry as MatrixElementEntry).Name = vm.SelectedItem?.Name;
                else if (_selectedEntry is UseLeadframeIndex)
                    (_selectedEntry as UseLeadframeIndex).Name = vm.SelectedItem?.Name;
            }
            else
            {
                _selectedEntry = null;
            }
        }

        /// <summary>
        /// Static accessor for the shared field. It returns the template left by the most recent
        /// SelectEntry on any instance, or null after construction or a cancelled dialog.
        /// </summary>
        public static AutomationEntry GetSelectedEntryType()
        {
            return _selectedEntry;
        }

        /// <summary>
        /// Standard dispose pattern: release the templates, then tell the garbage collector no
        /// finalization is needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls harmless. With disposing false, only the flag is
        /// set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Collects all seven lists through their properties. Templates removed in the
                    // constructor are no longer listed, so they are not disposed a second time.
                    List<AutomationEntryWithTypeName> entryTypes = new List<AutomationEntryWithTypeName>();
                    entryTypes.AddRange(GeneralTypes);
                    entryTypes.AddRange(TestTypes);
                    entryTypes.AddRange(SampleTypes);
                    entryTypes.AddRange(PatternTypes);
                    entryTypes.AddRange(ControlTypes);
                    entryTypes.AddRange(CameraLightTypes);
                    entryTypes.AddRange(LeadFrameTypes);

                    foreach (AutomationEntryWithTypeName entryType in entryTypes)
                    {
                        // The selected template is compared by reference and survives, because the
                        // caller receives it through GetSelectedEntryType.
                        if (_selectedEntry != entryType.NewEntry) // We dont want to delete the selected entry
                            entryType.NewEntry.Dispose();
                    }
                    
                }
                // Set even when disposing is false, so a later Dispose call does nothing.
                _disposed = true;
            }
        }

        #region Properties

        /// <summary>
        /// Container the new entry will be added under. Name suggestions, pattern lookups and the
        /// fiducial ancestor walk all start here.
        /// </summary>
        private AutomationEntryContainer _parent;

        /// <summary>
        /// Stays Collapsed unless the constructor finds a tester with a leadframe loader.
        /// </summary>
        private Visibility _leadFrameLoaderVisible = Visibility.Collapsed;

        /// <summary>
        /// Property change is raised only when the value actually changes.
        /// </summary>
        public Visibility LeadFrameLoaderVisible
        {
            get
            {
                return _leadFrameLoaderVisible;
            }
            set
            {
                if (_leadFrameLoaderVisible != value)
                {
                    _leadFrameLoaderVisible = value;
                    OnPropertyChanged(nameof(LeadFrameLoaderVisible));
                }
            }
        }

        /// <summary>
        /// Static, so every instance and the static getter share a single selection.
        /// </summary>
        private static AutomationEntry _selectedEntry { get; set; }

        private bool _toolInspectionAvailable;

        /// <summary>
        /// Each item pairs a display name and tooltip with a template entry created when the view
        /// model is built. The chosen template becomes the entry handed back, so every new entry
        /// comes from one of these instances.
        /// </summary>
        private readonly List<AutomationEntryWithTypeName> _generalTypes = new List<AutomationEntryWithTypeName>
                {new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Move,
                        EntryTypeTooltip = Resources.Move_tooltip, NewEntry = new MoveEntry()},
                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Move_with_offset,
                        EntryTypeTooltip = Resources.Move_with_offset_tooltip, NewEntry = new MoveWithOffsetEntry()},
                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Move_to_special_position_quoted,
                        EntryTypeTooltip = Resources.Move_to_special_position_tooltip, NewEntry = new MoveSpecialPositionEntry()},

                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Sensor,
                        EntryTypeTooltip = Resources.Sensor_tooltip, NewEntry = new SensorEntry()},
                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Detect_surface,
                        EntryTypeTooltip = Resources.Detect_surface_tooltip, NewEntry = new DetectSurfaceEntry()},
                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Null,
                        EntryTypeTooltip = Resources.Null_tooltip, NewEntry = new NullEntry()},
                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Wait,
                        EntryTypeTooltip = Resources.Wait_tooltip, NewEntry = new WaitEntry()},
                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Comment,
                        EntryTypeTooltip = Resources.Comment_tooltip, NewEntry = new CommentEntry()},
                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Automation,
                        EntryTypeTooltip = Resources.Automation_tooltip, NewEntry = new AutomationReferenceEntry()},
                new AutomationEntryWithTypeName()
                { EntryTypeName = Resources.Run_halcon_script,
                    EntryTypeTooltip = Resources.Run_halcon_script_tooltip, NewEntry = new RunHalconScriptEntry()}
            };

        /// <summary>
        /// Test-related templates. The image-processing test template is removed when no image
        /// processing service is given.
        /// </summary>
        private readonly List<AutomationEntryWithTypeName> _testTypes = new List<AutomationEntryWithTypeName>
                { new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Test,
                        EntryTypeTooltip = Resources.Test_tooltip, NewEntry = new TestEntry()},
                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Test_at_position,
                        EntryTypeTooltip = Resources.Test_at_position_tooltip, NewEntry = new TestAtPositionEntry(true)},

                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Test_image_processing,
                        EntryTypeTooltip = Resources.Test_image_processing_tooltip, NewEntry = new TestImageProcessingEntry(true)},
                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Autohook,
                        EntryTypeTooltip = Resources.Autohook_tooltip, NewEntry = new AutoHookEntry()},
                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Lower_limit,
                        EntryTypeTooltip = Resources.Lower_limit_tooltip, NewEntry = new LowerLimitEntry()},
                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Clear_lower_limit,
                        EntryTypeTooltip = Resources.Clear_lower_limit_tooltip, NewEntry = new ClearLowerLimitEntry()},
                new AutomationEntryWithTypeName()
                    { EntryTypeName = Resources.Reset_method,
                        EntryTypeTooltip = Resources.Reset_method_tooltip, NewEntry = new ResetMethodEntry()},
                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.Export_Automation,
                        EntryTypeTooltip = Resources.Export_Automation_ToolTip, NewEntry = new ExportEntry()}
            };

        /// <summary>
        /// Sample-handling templates. None of them is pruned or followed by a dialog.
        /// </summary>
        private readonly List<AutomationEntryWithTypeName> _sampleTypes = new List<AutomationEntryWithTypeName>
        {
            new AutomationEntryWithTypeName
                { EntryTypeName = Resources.Set_sample_definition,
                    EntryTypeTooltip = Resources.Set_sample_definition_tooltip, NewEntry = new SetSampleDefinitionEntry()},
            new AutomationEntryWithTypeName
                { EntryTypeName = Resources.Close_sample,
                    EntryTypeTooltip = Resources.Close_sample_tooltip, NewEntry = new CloseSampleEntry()},
            new AutomationEntryWithTypeName
                { EntryTypeName = Resources.New_sample,
                    EntryTypeTooltip = Resources.New_sample_tooltip, NewEntry = new NewSampleEntry() }
        };

        /// <summary>
        /// The two PatternReference items are separate instances, so either can be handed out
        /// without sharing state with the other.
        /// </summary>
        private readonly List<AutomationEntryWithTypeName> _patternTypes = new List<AutomationEntryWithTypeName>
        {
            new AutomationEntryWithTypeName
                { EntryTypeName = Resources.Pattern,
                    EntryTypeTooltip = Resources.Pattern_tooltip, NewEntry = new PatternReference()},
            new AutomationEntryWithTypeName
                { EntryTypeName = Resources.Repeat_pattern,
                    EntryTypeTooltip = Resources.Repeat_pattern_tooltip, NewEntry = new PatternReference()},

            new AutomationEntryWithTypeName
                { EntryTypeName = Resources.Define_matrix,
                    EntryTypeTooltip = Resources.Define_matrix_tooltip, NewEntry = new MatrixEntry()},
            new AutomationEntryWithTypeName
                { EntryTypeName = Resources.Matrix_element,
                    EntryTypeTooltip = Resources.Use_matrix_element_tooltip, NewEntry = new MatrixElementEntry()},
            new AutomationEntryWithTypeName
                { EntryTypeName = Resources.Ask_matrix_locations,
                    EntryTypeTooltip = Resources.Ask_matrix_locations_tooltip, NewEntry = new AskMatrixLocationsEntry()},

            new AutomationEntryWithTypeName
                { EntryTypeName = Resources.Set_fiducial,
                    EntryTypeTooltip = Resources.Set_fiducial_tooltip, NewEntry = new SetFiducialEntry()},
            new AutomationEntryWithTypeName
                { EntryTypeName = Resources.Use_fiducial,
                    EntryTypeTooltip = Resources.Use_fiducial_tooltip, NewEntry = new UseFiducialEntry()},
                new AutomationEntryWithTypeName
                { EntryTypeName = Resources.ExecuteCombinedFiducials,
                    EntryTypeTooltip = Resources.ExecuteCombinedFiducials_tooltip, NewEntry = new ExecuteCombinedFiducialsEntry()},

            new AutomationEntryWithTypeName
                { EntryTypeName = Resources.Set_offset,
                    EntryTypeTooltip = Resources.Set_offset_tooltip, NewEntry = new OffsetEntry()}
        };

        /// <summary>
        /// The rotation table template is removed when the tester has no rotating table. The heated
        /// cleaner item sets no tooltip.
        /// </summary>
        private readonly List<AutomationEntryWithTypeName> _controlTypes = new List<AutomationEntryWithTypeName>
        {
                new AutomationEntryWithTypeName
                {
                    EntryTypeName = Resources.Open_tweezer,
                    EntryTypeTooltip = Resources.Open_tweezer_tooltip,
                    NewEntry = new OpenTweezerEntry()
                },

                new AutomationEntryWithTypeName
                {   EntryTypeName = Resources.Close_tweezer,
                    EntryTypeTooltip = Resources.Close_tweezer_tooltip,
                    NewEntry = new CloseTweezerEntry()
                },

                new AutomationEntryWithTypeName
                { EntryTypeName = Resources.Vacuum,
                    EntryTypeTooltip = Resources.Vacuum_tooltip,
                    NewEntry = new VacuumEntry()
                },

                new AutomationEntryWithTypeName
                { EntryTypeName = Resources.Output,
                    EntryTypeTooltip = Resources.Output_tooltip,
                    NewEntry = new OutputEntry()
                },
                new AutomationEntryWithTypeName
                { EntryTypeName = Resources.Set_digital_output,
                    EntryTypeTooltip = Resources.Set_digital_output_tooltip,
                    NewEntry = new SetDigitalIOEntry()
                },

                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.Rotation_table,
                        EntryTypeTooltip = Resources.Rotation_table_tooltip,
                        NewEntry = new RotationTableEntry()
                    },

                new AutomationEntryWithTypeName
                { EntryTypeName = Resources.HeatedCleaner,
                    NewEntry = new HeatedCleanerEntry()
                }
        };

        /// <summary>
        /// The tool inspection template is removed when the service is missing or reports tool
        /// inspection as unavailable.
        /// </summary>
        private readonly List<AutomationEntryWithTypeName> _cameraLightTypes = new List<AutomationEntryWithTypeName>
        {
                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.Camera_photo_video, EntryTypeTooltip = Resources.Camera_photo_video_tooltip,
                            NewEntry = new CameraSettingsEntry()},
                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.Control_light_sources,
                            EntryTypeTooltip = Resources.Control_light_sources_tooltip, NewEntry = new ControlLightSourcesEntry()},
                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.TakePicture,
                            EntryTypeTooltip = Resources.TakePicture_Tooltip, NewEntry = new TakePictureEntry()},
                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.ToolInspection,
                        EntryTypeTooltip = Resources.ToolInspection_ToolTip, NewEntry = new ToolInspectionEntry()},
        };
        
        /// <summary>
        /// Leadframe templates are never pruned. LeadFrameLoaderVisible is the value set for
        /// leadframe-loader availability.
        /// </summary>
        private readonly List<AutomationEntryWithTypeName> _leadFrameTypes = new List<AutomationEntryWithTypeName>
        {
                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.Leadframe_type,
                        EntryTypeTooltip = Resources.Leadframe_type_tooltip,
                        NewEntry = new LeadframeSelectLeadframeType()},

                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.FeedMagazine,
                        EntryTypeTooltip = Resources.FeedMagazineTooltip,
                        NewEntry = new FeedLeadframeMagazine()},

                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.DischargeMagazine,
                        EntryTypeTooltip = Resources.DischargeMagazineTooltip,
                        NewEntry = new DischargeLeadframeMagazine()},

                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.SetLeadframe,
                        EntryTypeTooltip = Resources.SetLeadframeTooltip,
                        NewEntry = new SetLeadframeEntry()},

                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.UseLeadframe,
                        EntryTypeTooltip = Resources.UseLeadframeTooltip,
                        NewEntry = new UseLeadframeEntry()},

                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.Unload_leadframe,
                        EntryTypeTooltip = Resources.Unload_leadframe_tooltip,
                        NewEntry = new LeadframeUnloadEntry()},

                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.Leadframe_clamp,
                        EntryTypeTooltip = Resources.Leadframe_clamp_tooltip,
                        NewEntry = new LeadframeClampUnclampEntry()},
              
                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.Goto_leadframe_index,
                        EntryTypeTooltip = Resources.Goto_leadframe_index_tooltip,
                        NewEntry = new LeadframeToIndexEntry()},

                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.Leadframe_index,
                        EntryTypeTooltip = Resources.Leadframe_index_tooltip,
                        NewEntry = new LeadframeIndexEntry()},

                new AutomationEntryWithTypeName
                    { EntryTypeName = Resources.Use_Leadframe_Index,
                        EntryTypeTooltip = Resources.Use_Leadframe_Index_tooltip,
                        NewEntry = new UseLeadframeIndex()},
        };

        /// <summary>
        /// Each property returns the same list instance the constructor pruned, so removals there
        /// show through here and in Dispose.
        /// </summary>
        public List<AutomationEntryWithTypeName> GeneralTypes
        {
            get { return _generalTypes; }
        }

        public List<AutomationEntryWithTypeName> TestTypes
        {
            get { return _testTypes; }
        }

        public List<AutomationEntryWithTypeName> SampleTypes
        {
            get { return _sampleTypes; }
        }

        public List<AutomationEntryWithTypeName> PatternTypes
        {
            get { return _patternTypes; }
        }

        public List<AutomationEntryWithTypeName> ControlTypes
        {
            get { return _controlTypes; }
        }

        public List<AutomationEntryWithTypeName> CameraLightTypes
        {
            get { return _cameraLightTypes; }
        }

        public List<AutomationEntryWithTypeName> LeadFrameTypes
        {
            get { return _leadFrameTypes; }
        }

        /// <summary>
        /// Guards the dispose logic so templates are released at most once.
        /// </summary>
        private bool _disposed;

        #endregion Properties
    }
}
