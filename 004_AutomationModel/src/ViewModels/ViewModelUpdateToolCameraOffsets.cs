/*
 * Lets a dialog edit the tool-to-camera offset of each test-image-processing entry in a list of
 * automation entries. The constructor picks those entries out and builds a parallel collection of
 * editable vectors, one per entry and in the same order. SetToAll overwrites every editable vector
 * with one value. Save hands the edited vectors to the entries by index and closes the view, while
 * Close shuts the view without writing anything back.
 */
using AutomationModel.Entries;
using AutomationModel.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.CameraService.UI.Helper;

namespace AutomationModel.ViewModels
{
    public class ViewModelUpdateToolCameraOffsets : SimpleINotifyPropertyChangedImplementation
    {
        private IView _view;
        /// <summary>
        /// Editable vectors, where position i belongs to TestImageProcessingEntries[i]. Both must
        /// keep the same length and order for Save to pair them correctly.
        /// </summary>
        private ObservableCollection<BasePELVILIAVector> _newToolToCameraOffsets;

        public ICommand SaveCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ICommand SetToAllCommand { get; private set; }

        public List<TestImageProcessingEntry> TestImageProcessingEntries { get; private set; }
        public List<IndexedAutomationEntry> IndexedAutomationEntries { get; private set; }

        public ObservableCollection<BasePELVILIAVector> NewToolToCameraOffsets
        {
            get => _newToolToCameraOffsets;
            set
            {
                if (_newToolToCameraOffsets != value)
                {
                    _newToolToCameraOffsets = value;
                    OnPropertyChanged(nameof(NewToolToCameraOffsets));
                }
            }
        }

        public ViewModelUpdateToolCameraOffsets(IView view, List<IndexedAutomationEntry> entries)
        {
            _view = view;

            IndexedAutomationEntries = entries;
            // Entries whose Item is null or of another type are dropped here, while
            // IndexedAutomationEntries still holds the full list. For example, three entries with
            // one test-image item yield one offset to edit.
            TestImageProcessingEntries = entries.Select(e => e.Item)                                                
                                                .Where(i=>i is TestImageProcessingEntry)
                                                .Cast<TestImageProcessingEntry>() // Cast to TestImageProcessingEntry to access specific properties
                                                .ToList();
            NewToolToCameraOffsets = new ObservableCollection<BasePELVILIAVector>();

            foreach (TestImageProcessingEntry entry in TestImageProcessingEntries)
            {
                // Each offset is a new vector object built from the entry's value, so edits made
                // in the dialog change these objects and leave the entry alone until Save runs.
                NewToolToCameraOffsets.Add(new BasePELVILIAVector(entry.ProgrammedToolToCameraOffset));
            }
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            SaveCommand = new RelayCommand(SaveToolToCameraOffsets, $"{nameof(ViewModelUpdateToolCameraOffsets)}.SaveToolToCameraOffsets");

            // SetToAll() is called here once, and the command keeps the Action it returns.
            SetToAllCommand = new DelegateCommand(SetToAll(), $"{nameof(ViewModelUpdateToolCameraOffsets)}.SetToAll");
            CloseCommand = new RelayCommand(CloseView, $"{nameof(ViewModelUpdateToolCameraOffsets)}.CloseView");
        }

        private void CloseView()
        {
            _view.Close();
        }

        /// <summary>
        /// The command parameter must be a BasePELVILIAVector; any other parameter does nothing. Its x,
        /// y and z are copied into every offset in the list.
        /// </summary>
        private Action<object> SetToAll()
        {
            return new Action<object>((x) =>
            {
                if (x is BasePELVILIAVector xVector)
                {
                    foreach (var v in NewToolToCameraOffsets)
                    {
                        v.x = xVector.x;
                        v.y = xVector.y;
                        v.z = xVector.z;
                    }
                }
            });            
        }
        private void SaveToolToCameraOffsets()
        {
            // Assigns the edited vector objects themselves, not their values, so after saving each
            // entry holds the same instance the dialog edited.
            for (int i = 0; i < TestImageProcessingEntries.Count; i++)
            {
                TestImageProcessingEntries[i].ProgrammedToolToCameraOffset = NewToolToCameraOffsets[i];
            }
            _view.Close();
        }
        
    }
}
