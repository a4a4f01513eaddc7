/*
 * Holds one UIAuthorisation for each of the 21 guarded actions of the test screen, all created
 * with the UC name "ViewTestScreen", and exposes each through a property. SetDefaults builds fresh
 * objects for every property; the constructor runs it, and GetAllAuthorisations runs it again
 * before copying each property into a new list. SetAuthorisationsFromList matches incoming entries
 * to properties by UAName, so settings applied through it last only until the next
 * GetAllAuthorisations call replaces the objects. CheckIfAutorized gates a single action and
 * reports a warning when it is refused.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using WELRORA.SharedClasses.Users;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The user-interface authorisations of the test screen (UCName "ViewTestScreen"), kept as one
    /// instance like <see cref="MethodScreenAuthorisations"/> for the methods screen: defaults
    /// here, stored settings copied in by name.
    /// </summary>
    public sealed class TestScreenAuthorisations : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// The list last built by GetAllAuthorisations, which is also the list that call returns;
        /// null until that method has run once.
        /// </summary>
        private List<UIAuthorisation> _authorisations;
        private string _dragColumnHere;
        private string _dragColumnHereTooltip;

        /// <summary>
        /// The setters are private, so only SetDefaults replaces these objects. It does so without
        /// raising PropertyChanged, so anything that read a property earlier keeps the object it
        /// got, not the new one.
        /// </summary>
        public UIAuthorisation CalculateAndGraphArea { get; private set; }
        public UIAuthorisation ChangeMeasurementCorrelation { get; private set; }
        public UIAuthorisation ChangeSampleSettings { get; private set; }
        public UIAuthorisation DeleteMeasurement { get; private set; }
        public UIAuthorisation DisableMeasurement { get; private set; }
        public UIAuthorisation ExportMeasurements { get; private set; }
        public UIAuthorisation FormChange { get; private set; }
        public UIAuthorisation FormSelection { get; private set; }
        public UIAuthorisation GradingAllowed { get; private set; }
        public UIAuthorisation MakePicturesAllowed { get; private set; }
        public UIAuthorisation MethodChange { get; private set; }
        public UIAuthorisation MethodSelection { get; private set; }
        public UIAuthorisation OpenClosedSample { get; private set; }
        public UIAuthorisation PrintMeasurements { get; private set; }
        public UIAuthorisation RetestMeasurement { get; private set; }
        public UIAuthorisation SaveSettings { get; private set; }
        public UIAuthorisation SensorSelection { get; private set; }
        public UIAuthorisation SensorSettingChange { get; private set; }
        public UIAuthorisation TransferMeasurement { get; private set; }
        public UIAuthorisation TriggerMeasurementExport { get; private set; }
        public UIAuthorisation TriggerSampleExport { get; private set; }

        /// <summary>
        /// Text shown in the empty grouping area of the data grids, set in the user's language.
        /// </summary>
        public string DragColumnHere
        {
            get { return _dragColumnHere; }
            // Raises PropertyChanged on every set, even when the new text equals the old one.
            set { _dragColumnHere = value; OnPropertyChanged(nameof(DragColumnHere)); }
        }

        public string DragColumnHereTooltip
        {
            get { return _dragColumnHereTooltip; }
            set { _dragColumnHereTooltip = value; OnPropertyChanged(nameof(DragColumnHereTooltip)); }
        }

        /// <summary>
        /// At construction the list field is still null, so every new instance starts with the
        /// defaults.
        /// </summary>
        public TestScreenAuthorisations()
        {
            if (_authorisations == null)
                SetDefaults();
        }

        /// <summary>
        /// The instance shared by the screen is created when the type is initialised. Because the
        /// constructor is public, other independent instances can still be made, each with its own
        /// defaults.
        /// </summary>
        public static TestScreenAuthorisations Instance { get; } = new TestScreenAuthorisations();

        /// <summary>
        /// Builds a new object for every property and so discards anything applied earlier by
        /// SetAuthorisationsFromList. The second argument of each call is the name that
        /// SetAuthorisationsFromList switches on. Adding an action therefore needs four matching
        /// entries: a property, a line here, a case there and an entry in GetAllAuthorisations.
        /// </summary>
        private void SetDefaults()
        {
            // The third argument (the control-name resource) is the same for every entry; the
            // fourth is the control kind and the fifth the text of this action.
            CalculateAndGraphArea = new UIAuthorisation("ViewTestScreen", "CalculateAndGraphArea", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_CalculateAndGraphArea, (Image)null);
            ChangeMeasurementCorrelation = new UIAuthorisation("ViewTestScreen", "ChangeMeasurementCorrelation", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_ChangeMeasurementCorrelation, (Image)null);
            ChangeSampleSettings = new UIAuthorisation("ViewTestScreen", "ChangeSampleSettings", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_ChangeSampleSettings, (Image)null);
            DeleteMeasurement = new UIAuthorisation("ViewTestScreen", "DeleteMeasurement", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_DeleteMeasurement, (Image)null);
            DisableMeasurement = new UIAuthorisation("ViewTestScreen", "DisableMeasurement", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_DisableMeasurement, (Image)null);
            ExportMeasurements = new UIAuthorisation("ViewTestScreen", "ExportMeasurements", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_ExportMeasurements, (Image)null);
            FormChange = new UIAuthorisation("ViewTestScreen", "FormChange", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_FormChange, (Image)null);
            // FormSelection, MethodSelection and SensorSelection are the three entries created
            // with the kind "ComboBox"; all other entries use "Button".
            FormSelection = new UIAuthorisation("ViewTestScreen", "FormSelection", Resources.TestScreenAuthorisation_ControlName, "ComboBox", Resources.TestScreenAuthorisation_FormSelection, (Image)null);
            GradingAllowed = new UIAuthorisation("ViewTestScreen", "GradingAllowed", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_GradingAllowed, (Image)null);
            MakePicturesAllowed = new UIAuthorisation("ViewTestScreen", "MakePicturesAllowed", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_MakePicturesAllowed, (Image)null);
            MethodChange = new UIAuthorisation("ViewTestScreen", "MethodChange", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_MethodChange, (Image)null);
            MethodSelection = new UIAuthorisation("ViewTestScreen", "MethodSelection", Resources.TestScreenAuthorisation_ControlName, "ComboBox", Resources.TestScreenAuthorisation_MethodSelection, (Image)null);
            OpenClosedSample = new UIAuthorisation("ViewTestScreen", "OpenClosedSample", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_OpenClosedSample, (Image)null);
            PrintMeasurements = new UIAuthorisation("ViewTestScreen", "PrintMeasurements", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_PrintMeasurements, (Image)null);
            RetestMeasurement = new UIAuthorisation("ViewTestScreen", "RetestMeasurement", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_RetestMeasurement, (Image)null);
            SaveSettings = new UIAuthorisation("ViewTestScreen", "SaveSettings", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_SaveSettings, (Image)null);
            SensorSelection = new UIAuthorisation("ViewTestScreen", "SensorSelection", Resources.TestScreenAuthorisation_ControlName, "ComboBox", Resources.TestScreenAuthorisation_SensorSelection, (Image)null);
            SensorSettingChange = new UIAuthorisation("ViewTestScreen", "SensorSettingChange", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_SensorSettingChange, (Image)null);
            TransferMeasurement = new UIAuthorisation("ViewTestScreen", "TransferMeasurement", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_TransferMeasurement, (Image)null);
            TriggerMeasurementExport = new UIAuthorisation("ViewTestScreen", "TriggerMeasurementExport", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_TriggerMeasurementExport, (Image)null);
            TriggerSampleExport = new UIAuthorisation("ViewTestScreen", "TriggerSampleExport", Resources.TestScreenAuthorisation_ControlName, "Button", Resources.TestScreenAuthorisation_TriggerSampleExport, (Image)null);
        }

        /// <summary>
        /// Copies stored settings into the defaults by name; names not known here are ignored.
        /// </summary>
        public void SetAuthorisationsFromList(List<UIAuthorisation> authorisations)
        {
            // A null list throws here, and an empty list leaves every property as it is. Call this
            // after any GetAllAuthorisations call, because that method replaces the objects this
            // loop works on.
            foreach (var auth in authorisations)
            {
                // The match is an exact, case-sensitive comparison with the names used in
                // SetDefaults. There is no default branch, so a null entry in the list throws on
                // UAName, while an unknown name is passed over.
                switch (auth.UAName)
                {
                    // Each matching entry calls Clone with its property as the argument. If a name
                    // appears twice in the list, Clone runs twice for the same property, and the
                    // entry that comes later in the list is applied last.
                    case "CalculateAndGraphArea": auth.Clone(CalculateAndGraphArea); break;
                    case "ChangeMeasurementCorrelation": auth.Clone(ChangeMeasurementCorrelation); break;
                    case "ChangeSampleSettings": auth.Clone(ChangeSampleSettings); break;
                    case "DeleteMeasurement": auth.Clone(DeleteMeasurement); break;
                    case "DisableMeasurement": auth.Clone(DisableMeasurement); break;
                    case "ExportMeasurements": auth.Clone(ExportMeasurements); break;
                    case "FormChange": auth.Clone(FormChange); break;
                    case "FormSelection": auth.Clone(FormSelection); break;
                    case "GradingAllowed": auth.Clone(GradingAllowed); break;
                    case "MakePicturesAllowed": auth.Clone(MakePicturesAllowed); break;
                    case "MethodChange": auth.Clone(MethodChange); break;
                    case "MethodSelection": auth.Clone(MethodSelection); break;
                    case "OpenClosedSample": auth.Clone(OpenClosedSample); break;
                    case "PrintMeasurements": auth.Clone(PrintMeasurements); break;
                    case "RetestMeasurement": auth.Clone(RetestMeasurement); break;
                    case "SaveSettings": auth.Clone(SaveSettings); break;
                    case "SensorSelection": auth.Clone(SensorSelection); break;
                    case "SensorSettingChange": auth.Clone(SensorSettingChange); break;
                    case "TransferMeasurement": auth.Clone(TransferMeasurement); break;
                    case "TriggerMeasurementExport": auth.Clone(TriggerMeasurementExport); break;
                    case "TriggerSampleExport": auth.Clone(TriggerSampleExport); break;
                }
            }
        }

        /// <summary>
        /// Defaults are reset first, so the returned list holds copies of the defaults.
        /// </summary>
        public List<UIAuthorisation> GetAllAuthorisations()
        {
            // Because this reset runs first, the list never reflects what
            // SetAuthorisationsFromList applied before the call. After it returns, the properties
            // are fresh defaults.
            SetDefaults();
            // The entries follow the same order as the properties are declared, one per property,
            // which gives 21 entries.
            _authorisations = new List<UIAuthorisation>()
            {
                CalculateAndGraphArea.CopyAuthorisation(),
                ChangeMeasurementCorrelation.CopyAuthorisation(),
                ChangeSampleSettings.CopyAuthorisation(),
                DeleteMeasurement.CopyAuthorisation(),
                DisableMeasurement.CopyAuthorisation(),
                ExportMeasurements.CopyAuthorisation(),
                FormChange.CopyAuthorisation(),
                FormSelection.CopyAuthorisation(),
                GradingAllowed.CopyAuthorisation(),
                MakePicturesAllowed.CopyAuthorisation(),
                MethodChange.CopyAuthorisation(),
                MethodSelection.CopyAuthorisation(),
                OpenClosedSample.CopyAuthorisation(),
                PrintMeasurements.CopyAuthorisation(),
                RetestMeasurement.CopyAuthorisation(),
                SaveSettings.CopyAuthorisation(),
                SensorSelection.CopyAuthorisation(),
                SensorSettingChange.CopyAuthorisation(),
                TransferMeasurement.CopyAuthorisation(),
                TriggerMeasurementExport.CopyAuthorisation(),
                TriggerSampleExport.CopyAuthorisation()
            };
            // Returns the list that is also stored in _authorisations, not a separate copy, so
            // changes the caller makes to the list also show in the field.
            return _authorisations;
        }

        /// <summary>
        /// Returns true as soon as the entry reports that it is authorised. Otherwise the user gets
        /// a progress message and the caller receives false, so the caller can skip the action. A
        /// null argument throws.
        /// </summary>
        public bool CheckIfAutorized(UIAuthorisation authorisation)
        {
            if (authorisation.IsAuthorized()) return true;
            // The warning names the refused action through its UAText, which is placed into the
            // resource format string.
            Utils.ReportProgress(string.Format(Resources.ViewModelMethodScreen_AuthorizationWarningMessage, authorisation.UAText));
            return false;
        }
    }
}
