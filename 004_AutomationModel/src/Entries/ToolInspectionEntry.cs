/*
 * Automation step that checks a tool from a camera image. ExecuteAsync moves the stage to the
 * run's camera position if needed, takes a picture into a file name suggested by the machine
 * parameters, and passes the image, the stored script, the tool width and the maximum range to the
 * image processing service. It throws RunAutomationException when any of this cannot run or the
 * analysis fails. The edit command opens the service's tool inspection editor with the current
 * script and values and keeps the script the editor returns. The script bytes are the serialized
 * state that both paths share.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Serialization;
using AutomationModel.Services;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Entries
{
    [Serializable]
    public class ToolInspectionEntry : AutomationEntry
    {
        private byte[] _toolInspectionScript;
        private double _toolWidthInPixels;
        private double _maxRange;



        [XmlIgnore]
        public override string TypeName => Resources.ToolInspection;

        [XmlIgnore]
        public ICommand EditToolInspectionScriptCommand { get; private set; }

        /// <summary>
        /// The setter compares array references, so assigning a different array with identical
        /// bytes still raises PropertyChanged.
        /// </summary>
        public byte[] ToolInspectionScript
        {
            get => _toolInspectionScript;
            set
            {
                if (_toolInspectionScript != value)
                {
                    _toolInspectionScript = value;
                    OnPropertyChanged(nameof(ToolInspectionScript));
                }
            }
        }

        public double ToolWidthInPixels
        {
            get => _toolWidthInPixels;
            set
            {
                if (_toolWidthInPixels != value)
                {
                    _toolWidthInPixels = value;
                    OnPropertyChanged(nameof(ToolWidthInPixels));
                }
            }
        }

        public double MaxRange
        {
            get => _maxRange;
            set
            {
                if (_maxRange != value)
                {
                    _maxRange = value;
                    OnPropertyChanged(nameof(MaxRange));
                }
            }
        }

        public ToolInspectionEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.ToolInspection;
            // The command's action is the closure from EditImageProcessingToolInspection, so run
            // settings and tester are read each time the command runs, not when the entry is
            // built.
            EditToolInspectionScriptCommand = new DelegateCommand(
                EditImageProcessingToolInspection(),
                nameof(ToolInspectionEntry) + "." + nameof(EditImageProcessingToolInspection)
            );
        }

        public override async Task ExecuteAsync(IndexedAutomationEntry entry, bool useSafeZHeight = true, bool error = false)
        {
            SetIndexedAutomationEntry(entry);
            var runSettings = GetActiveRunSettings();

            // This check runs before anything moves, so a missing or unauthorized service fails
            // the step without touching the stage.
            if (runSettings.ImageProcessingService == null || !runSettings.ImageProcessingService.IsToolInspectionServiceAvailable())
                throw new RunAutomationException("Tool inspection error. Image processing not available or tool inspection not authorized", AutomationApplicationErrors.ToolInspectionError);

            string mediaFilename = GetAutomation()?.AutomationModelServices?.GetMachineParameters()?.SuggestMediaFilename();
            // An empty or missing suggested file name skips the whole step silently: no picture,
            // no analysis and no exception.
            if (!string.IsNullOrEmpty(mediaFilename))
            {
                var tester = GetTester();

                var moveCameraBackToLastPosition = runSettings.CameraPosition != tester.CurrentStagePosition;
                // Captured before the move so that the stage can be returned to where the run left
                // it.
                var originalStagePosition = tester.CurrentStagePosition;

                // Sighting position must be the same as camera position during automation!!
                if (moveCameraBackToLastPosition)
                {
                    tester.SetStagePosition(runSettings.CameraPosition);
                }

                await TakePictureDuringAutomationService.TakePictureAsync(tester, mediaFilename, runSettings, tester.GetPosition(), false).ConfigureAwait(false);

                // A missing script is reported with the same error as a missing image file.
                if (System.IO.File.Exists(mediaFilename) && ToolInspectionScript != null)
                {
                    runSettings.ImageProcessingService.ImageProcessingMonitor(true);
                    if (!runSettings.ImageProcessingService.ExecuteAnalyseForToolInspection(mediaFilename, ToolInspectionScript, ToolWidthInPixels, MaxRange))
                    {
                        throw new RunAutomationException("Tool inspection error. Please check the tool for debris or replace the tool.", AutomationApplicationErrors.ToolInspectionError);
                    }
                }
                else
                {
                    throw new RunAutomationException("Tool inspection error. Image not available for processing.", AutomationApplicationErrors.ToolInspectionError);
                }

                // Restoring the stage and clearing the indexed entry happen only after a pass. Any
                // exception above leaves the stage at the camera position and the indexed entry
                // set.
                if (moveCameraBackToLastPosition)
                {
                    tester.SetStagePosition(originalStagePosition);
                }

                ClearIndexedAutomationEntry();
            }
        }

        private Action<object> EditImageProcessingToolInspection()
        {
            return _ =>
            {
                var runSettings = GetActiveRunSettings();
                var tester = GetTester();
                var scriptForEditor = ToolInspectionScript;
                var shapeModelDictionary = runSettings?.ShapeModelDictionary;
                var imageProcessingServiceUI = runSettings?.ImageProcessingService;
                // Null run settings also end here, so runSettings is non-null below.
                if(imageProcessingServiceUI is null)
                {
                    return;
                }


                // The explicit cast requires the service to implement
                // IAOIImageprocessingInterface, otherwise it throws InvalidCastException; an empty
                // path ends the edit without opening the editor.
                string imagePath = ((WELRORA.SigmaInterfaces.IAOIImageprocessingInterface)runSettings.ImageProcessingService)?.GetHalconImagePath();

                if (String.IsNullOrEmpty(imagePath))
                {
                    return;
                }



                // The run's shape model dictionary is loaded into the process-wide singleton
                // before the editor opens.
                ShapeModelDictionarySingleton.Instance.SetDictionary(shapeModelDictionary);

                // A tester that does not implement IGetStagePosition is passed as null by the
                // as-cast rather than failing.
                var modifiedScript =
                    imageProcessingServiceUI?.OpenToolInspectionEditor(
                        imagePath,
                        scriptForEditor,
                        tester.GetCameraControlsForAutomationEditor(),
                        tester as IGetStagePosition,
                        ToolWidthInPixels,
                        MaxRange);
                // A null result keeps the existing script; a new script goes through the setter
                // and raises PropertyChanged.
                if (modifiedScript != null)
                {
                    ToolInspectionScript = modifiedScript;
                }
            };
        }
    }
}
