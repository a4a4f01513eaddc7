/*
 * Runs one automation step that locates a fiducial on the part and stores the corrected start
 * position and rotation under the entry's Name for later position calculations. A run enters
 * through ActionAsync, SafeExecuteFiducialAsync (entries marked ExecuteAtStart) or ExecuteAsync
 * (all other entries), and each of these reaches ExecuteThisFiducialAsync. That method computes
 * the programmed start and calls FindBaseFiducial, which uses the joystick at the tool, the
 * operator locator dialog, or an automatic camera search. When rotational correction is on, it
 * then calls FindRotationalFiducialAsync to build and verify a ReferenceVector before writing
 * FiducialOk, StartPosition and RotationCorrection into the FiducialPosition. The tool-to-camera
 * offset is cached in ProgrammedToolToCameraOffset and shared by every camera move, and camera
 * focus settings changed per fiducial are put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using AutomationModel.Helpers;
using AutomationModel.Properties;
using AutomationModel.Services;
using AutomationModel.ViewModels;
using AutomationModel.Views;
using WELRORA.AutoFocus.Models;
using WELRORA.BridgeInterfaces;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CondorSigma;
using WELRORA.ImageProcessing.Models;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Entries
{
    /// <summary>
    /// Defines the <see cref="SetFiducialEntry" />
    /// </summary>
    public class SetFiducialEntry : SensorEntry, IAutomationEntryWithPosition, IToolToCameraProvider
    {
        #region Fields

        /// <summary>
        /// Kept as one fixed object: the setter copies x, y, z and p into it instead of replacing
        /// it, so the getter always returns this same instance and never null.
        /// </summary>
        private readonly Position _programmedFiducialStartPosition = new();
        /// <summary>
        /// Follows the same fixed-instance rule as the programmed start. CalculatePosition reads it
        /// only while _calculateDisplacementPosition is set, which happens only inside
        /// CalculateDisplacementPosition.
        /// </summary>
        private readonly Position _displacementPosition = new();

        /// <summary>
        /// The _calculateDisplacementPosition
        /// </summary>
        private bool _calculateDisplacementPosition;

        /// <summary>
        /// The rememberToolPosition
        /// </summary>
        private Position rememberToolPosition;

        /// <summary>
        /// The _fiducialPerformed
        /// </summary>
        private bool _fiducialPerformed;

        /// <summary>
        /// Defines the _executeAtStart
        /// </summary>
        private bool _executeAtStart;

        /// <summary>
        /// Defines the _name
        /// </summary>
        private string _name;

        /// <summary>
        /// Defines the _waitForExposure
        /// </summary>
        private int _waitForExposure;

        /// <summary>
        /// Defines the _displacementFiducial
        /// </summary>
        private bool _displacementFiducial;

        /// <summary>
        /// Defines the _programmedToolToCameraOffset
        /// </summary>
        private BasePELVILIAVector _programmedToolToCameraOffset;

        /// <summary>
        /// Defaults to true, so a new entry's DisplacementPosition is paired as a relative position
        /// when CalculatePosition builds its PositionWithIsRelative on the displacement path.
        /// </summary>
        private bool _displacementIsRelativeMove = true;

        /// <summary>
        /// Defines the _isRelativeMove
        /// </summary>
        private bool _isRelativeMove;

        /// <summary>
        /// Defines the _enableRotationalCorrection
        /// </summary>
        private bool _enableRotationalCorrection;

        /// <summary>
        /// Defines the _enableManualFiducial
        /// </summary>
        private bool _enableManualFiducial;

        /// <summary>
        /// Defines the _fiducialCameraPosition
        /// </summary>
        private StagePosition _fiducialCameraPosition;

        /// <summary>
        /// Defines the _useCameraAutoFocusForBase
        /// </summary>
        private bool _useCameraAutoFocusForBase;

        /// <summary>
        /// Defines the _useCameraAutoFocusForRotation
        /// </summary>
        private bool _useCameraAutoFocusForRotation;

        /// <summary>
        /// Defines the _fiducialType
        /// </summary>
        private string _fiducialType;

        /// <summary>
        /// Defines the _overruleCameraFocusSettings
        /// </summary>
        private bool _overruleCameraFocusSettings;

        /// <summary>
        /// When this count is above zero, GetCopy turns it and TravelDistanceFindFocus into a
        /// FocusFindingModel on every fiducial of the copy and then resets it to 0.
        /// </summary>
        private int _nrOfPicturesPerTravelDistance;

        /// <summary>
        /// Defines the _disposed
        /// </summary>
        private bool _disposed;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the TypeName
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        [XmlIgnore]
        public override string TypeName
        {
            // The display name comes from the localized resources rather than from the class name.
            get => Resources.Set_fiducial;
        }

        /// <summary>
        /// Gets a value indicating whether SupportEditAction
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditAction
        {
            get => true;
        }

        /// <summary>
        /// Gets a value indicating whether SupportEditRefresh
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditRefresh
        {
            get => true;
        }

        /// <summary>
        /// Gets a value indicating whether SupportEditTeach
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditTeach
        {
            get => true;
        }

        /// <summary>
        /// Gets a value indicating whether SupportEditMove
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditMove
        {
            get => true;
        }

        /// <summary>
        /// Gets or sets the StartPosition
        /// </summary>
        [XmlIgnore]
        public Position StartPosition { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether FiducialPerformed
        /// </summary>
        [XmlIgnore]
        public bool FiducialPerformed
        {
            // XmlIgnore keeps this flag out of XmlSerializer output, as it does for StartPosition
            // and UsedBaseFiducial; all three only describe the latest run.
            get => _fiducialPerformed;
            set
            {
                // PropertyChanged is raised only on a real change. ExecuteThisFiducialAsync clears
                // the flag before the search and sets it once the base fiducial, plus the
                // rotational one when enabled, is accepted.
                if (_fiducialPerformed != value)
                {
                    _fiducialPerformed = value;
                    OnPropertyChanged(nameof(FiducialPerformed));
                }
            }
        }

        /// <summary>
        /// Gets or sets the UsedBaseFiducial
        /// </summary>
        [XmlIgnore]
        public BaseFiducial UsedBaseFiducial { get; private set; }

        /// <summary>
        /// Gets the OriginalName
        /// </summary>
        [XmlIgnore]
        public string OriginalName
        {
            // Returns the current Name, so it follows every rename made through SetName or the
            // Name setter.
            get => Name;
        }

        /// <summary>
        /// Gets the UnavailableNames
        /// </summary>
        [XmlIgnore]
        public IEnumerable<string> UnavailableNames
        {
            // Lists the names already taken under the parent, minus this entry's own name so the
            // entry is not reported as clashing with itself. ToList fixes the list at the moment
            // of the call.
            get => GetParent().GetUnavailableNames().Where(n => n != Name).ToList();
        }

        /// <summary>
        /// Gets the BaseOperatorFiducials
        /// </summary>
        public AsyncObservableCollection<BaseFiducial> BaseOperatorFiducials { get; } = new();

        /// <summary>
        /// Gets the RotationalOperatorFiducials
        /// </summary>
        public AsyncObservableCollection<BaseFiducial> RotationalOperatorFiducials { get; } = new();

        /// <summary>
        /// Gets or sets a value indicating whether ExecuteAtStart
        /// </summary>
        public bool ExecuteAtStart
        {
            get => _executeAtStart;
            set
            {
                // Unlike most setters here, this one raises PropertyChanged even when the value is
                // unchanged. The flag decides the entry point: ExecFiducialAsync runs the fiducial
                // only when it is true, ExecuteAsync only when it is false.
                _executeAtStart = value;
                OnPropertyChanged(nameof(ExecuteAtStart));
            }
        }

        /// <summary>
        /// Gets the BaseFiducials
        /// </summary>
        public AsyncObservableCollection<Fiducial> BaseFiducials { get; } = new();

        /// <summary>
        /// Gets the RotationalFiducials
        /// </summary>
        public AsyncObservableCollection<Fiducial> RotationalFiducials { get; } = new();

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                // Sets the name without touching dependent entries or the known-names list;
                // SetName also renames the UseFiducialEntry and TestAtPositionEntry references
                // that point at this name.
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Gets or sets the WaitForExposure
        /// </summary>
        public int WaitForExposure
        {
            get => _waitForExposure;
            set
            {
                // Milliseconds passed to Task.Delay after exposure settings are applied to the
                // camera, both before automatic searches and inside the operator dialog path.
                if (_waitForExposure != value)
                {
                    _waitForExposure = value;
                    OnPropertyChanged(nameof(WaitForExposure));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether DisplacementFiducial
        /// </summary>
        public bool DisplacementFiducial
        {
            get => _displacementFiducial;
            set
            {
                // Only takes effect together with an absolute IsRelativeMove.
                // ExecuteThisFiducialAsync then stores the measured deviation applied to the
                // displacement position instead of the found position itself.
                if (_displacementFiducial != value)
                {
                    _displacementFiducial = value;
                    OnPropertyChanged(nameof(DisplacementFiducial));
                }
            }
        }

        /// <summary>
        /// Gets or sets the ProgrammedToolToCameraOffset
        /// </summary>
        public BasePELVILIAVector ProgrammedToolToCameraOffset
        {
            get => _programmedToolToCameraOffset;
            set
            {
                // There is no equality check, so every set raises PropertyChanged. Null means no
                // cached offset; the next GetToolToCameraOffset for FiducialCameraPosition then
                // asks TesterServices and stores the answer here again.
                _programmedToolToCameraOffset = value;
                OnPropertyChanged(nameof(ProgrammedToolToCameraOffset));
            }
        }

        /// <summary>
        /// Gets or sets the ProgrammedFiducialStartPosition
        /// </summary>
        public Position ProgrammedFiducialStartPosition
        {
            get => _programmedFiducialStartPosition;
            set
            {
                // A null value resets all four components to 0.0 and raises PropertyChanged every
                // time; a non-null value is copied component by component and raises only when
                // Equals reports a difference.
                if (value == null)
                {
                    _programmedFiducialStartPosition.x = 0.0;
                    _programmedFiducialStartPosition.y = 0.0;
                    _programmedFiducialStartPosition.z = 0.0;
                    _programmedFiducialStartPosition.p = 0.0;
                    OnPropertyChanged(nameof(ProgrammedFiducialStartPosition));
                }
                else
                {
                    // Copying the components keeps the caller's object separate from the stored
                    // start, so later changes made to the argument do not move this entry's
                    // programmed start.
                    if (!value.Equals(_programmedFiducialStartPosition))
                    {
                        _programmedFiducialStartPosition.x = value.x;
                        _programmedFiducialStartPosition.y = value.y;
                        _programmedFiducialStartPosition.z = value.z;
                        _programmedFiducialStartPosition.p = value.p;
                        OnPropertyChanged(nameof(ProgrammedFiducialStartPosition));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the DisplacementPosition
        /// </summary>
        public Position DisplacementPosition
        {
            get => _displacementPosition;
            set
            {
                // Same null-to-zero and component-copy rules as ProgrammedFiducialStartPosition.
                if (value == null)
                {
                    _displacementPosition.x = 0.0;
                    _displacementPosition.y = 0.0;
                    _displacementPosition.z = 0.0;
                    _displacementPosition.p = 0.0;
                    OnPropertyChanged(nameof(DisplacementPosition));
                }
                else
                {
                    if (!value.Equals(_displacementPosition))
                    {
                        _displacementPosition.x = value.x;
                        _displacementPosition.y = value.y;
                        _displacementPosition.z = value.z;
                        _displacementPosition.p = value.p;
                        OnPropertyChanged(nameof(DisplacementPosition));
                    }
                }
            }
        }

        public bool DisplacementIsRelativeMove
        {
            get => _displacementIsRelativeMove;
            set
            {
                // Relative flag for the displacement position; it is used only on the displacement
                // path of CalculatePosition.
                if (_displacementIsRelativeMove != value)
                {
                    _displacementIsRelativeMove = value;
                    OnPropertyChanged(nameof(DisplacementIsRelativeMove));
                }
            }
        }

        /// <summary>
        /// Gets or sets the PositionForRotationalCorrection
        /// </summary>
        public Position PositionForRotationalCorrection { get; set; }

        /// <summary>
        /// Gets or sets the SelectedBaseFiducial
        /// </summary>
        public int SelectedBaseFiducial
        {
            // -1 means nothing chosen yet, and GetCurrentBaseFiducial turns it into 0.
            // FindBaseFiducial sets it to the index of the fiducial being tried. The setter does
            // no range check; an index past the end is caught only when the fiducial is next read.
            get => _selectedBaseFiducial;
            set
            {
                if (_selectedBaseFiducial != value)
                {
                    _selectedBaseFiducial = value;
                    OnPropertyChanged(nameof(SelectedBaseFiducial));
                }
            }
        }

        /// <summary>
        /// Gets or sets the SelectedRotationalFiducial
        /// </summary>
        public int SelectedRotationalFiducial
        {
            // Same -1 and range rules for the rotational list. The camera search sets it before
            // CalculateRotationalCameraPositionWithOffset, which reads the selected fiducial.
            get => _selectedRotationalFiducial;
            set
            {
                if (_selectedRotationalFiducial != value)
                {
                    _selectedRotationalFiducial = value;
                    OnPropertyChanged(nameof(SelectedRotationalFiducial));
                }
            }
        }

        /// <summary>
        /// Gets or sets the SelectedBaseOperatorFiducial
        /// </summary>
        public int SelectedBaseOperatorFiducial
        {
            // Index into BaseOperatorFiducials, with -1 and out-of-range handled by
            // GetCurrentBaseOperatorFiducial. VerifyBaseOperatorFiducials selects the item it
            // adds.
            get => _selectedBaseOperatorFiducial;
            set
            {
                if (_selectedBaseOperatorFiducial != value)
                {
                    _selectedBaseOperatorFiducial = value;
                    OnPropertyChanged(nameof(SelectedBaseOperatorFiducial));
                }
            }
        }

        /// <summary>
        /// Gets or sets the SelectedRotationalOperatorFiducial
        /// </summary>
        public int SelectedRotationalOperatorFiducial
        {
            // Index into RotationalOperatorFiducials, with the same handling in
            // GetCurrentRotationalOperatorFiducial.
            get => _selectedRotationalOperatorFiducial;
            set
            {
                if (_selectedRotationalOperatorFiducial != value)
                {
                    _selectedRotationalOperatorFiducial = value;
                    OnPropertyChanged(nameof(SelectedRotationalOperatorFiducial));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsRelativeMove
        /// </summary>
        public bool IsRelativeMove
        {
            get => _isRelativeMove;
            set
            {
                // When true, the programmed start is an offset added to a passed-in position
                // (GetFiducialPosition, CalculatePosition). When false it is an absolute position,
                // which is also the only case where the displacement path runs.
                if (_isRelativeMove != value)
                {
                    _isRelativeMove = value;
                    OnPropertyChanged(nameof(IsRelativeMove));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Tolerance
        /// </summary>
        public double Tolerance
        {
            get => _tolerance;
            set
            {
                // Passed to ReferenceVector.Verify for each rotational result. The error message
                // prints it with a percent sign, and the default is 4.0.
                if (_tolerance != value)
                {
                    _tolerance = value;
                    OnPropertyChanged(nameof(Tolerance));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UseCamera
        /// </summary>
        public bool UseCamera
        {
            get => _useCamera;
            set
            {
                // When false, the whole run uses the tool: the base fiducial is the tool position
                // at the joystick test button, and the rotation comes from
                // ManualRotationalReference. FiducialParameterIsCorrect then checks nothing. New
                // entries start with true.
                if (_useCamera != value)
                {
                    _useCamera = value;
                    OnPropertyChanged(nameof(UseCamera));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether EnableRotationalCorrection
        /// </summary>
        public bool EnableRotationalCorrection
        {
            get => _enableRotationalCorrection;
            set
            {
                // When false, a found base fiducial alone sets FiducialOk. When true, FiducialOk
                // waits for a rotational ReferenceVector within Tolerance, and failures throw.
                if (_enableRotationalCorrection != value)
                {
                    _enableRotationalCorrection = value;
                    OnPropertyChanged(nameof(EnableRotationalCorrection));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether EnableManualFiducial
        /// </summary>
        public bool EnableManualFiducial
        {
            get => _enableManualFiducial;
            set
            {
                // Switches from the automatic camera search over BaseFiducials and
                // RotationalFiducials to the operator lists and the locator dialog. It also
                // changes which lists FiducialParameterIsCorrect checks.
                if (_enableManualFiducial != value)
                {
                    _enableManualFiducial = value;
                    OnPropertyChanged(nameof(EnableManualFiducial));
                }
            }
        }

        /// <summary>
        /// Gets or sets the FiducialCameraPosition
        /// </summary>
        public StagePosition FiducialCameraPosition
        {
            get => _fiducialCameraPosition;
            set
            {
                // Chooses the camera through CameraFromStagePosition and the stage target of every
                // camera move. ToolPosition means no tool-to-camera offset:
                // UpdateProgrammedToolToCameraOffset clears it and GetToolToCameraOffset returns
                // null.
                if (value != _fiducialCameraPosition)
                {
                    _fiducialCameraPosition = value;
                    OnPropertyChanged(nameof(FiducialCameraPosition));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UseCameraAutoFocusForBase
        /// </summary>
        public bool UseCameraAutoFocusForBase
        {
            get => _useCameraAutoFocusForBase;
            set
            {
                // Passed as the autofocus flag to FindFiducialExtendedFieldOfViewAsync during the
                // automatic base search.
                if (_useCameraAutoFocusForBase != value)
                {
                    _useCameraAutoFocusForBase = value;
                    OnPropertyChanged(nameof(UseCameraAutoFocusForBase));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UseCameraAutoFocusForRotation
        /// </summary>
        public bool UseCameraAutoFocusForRotation
        {
            get => _useCameraAutoFocusForRotation;
            set
            {
                // Passed as the autofocus flag to FindFiducialExtendedFieldOfViewAsync during the
                // automatic rotational search.
                if (_useCameraAutoFocusForRotation != value)
                {
                    _useCameraAutoFocusForRotation = value;
                    OnPropertyChanged(nameof(UseCameraAutoFocusForRotation));
                }
            }
        }

        /// <summary>
        /// Gets or sets the FiducialType
        /// </summary>
        public string FiducialType
        {
            get => _fiducialType;
            set
            {
                // Matched against TypeName of the tester's FiducialRecognitionApis to pick the
                // recognition shown in the fiducial monitor. When no entry matches, the monitor
                // opens without one.
                if (_fiducialType != value)
                {
                    _fiducialType = value;
                    OnPropertyChanged(nameof(FiducialType));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether OverruleCameraFocusSettings
        /// </summary>
        public bool OverruleCameraFocusSettings
        {
            get => _overruleCameraFocusSettings;
            set
            {
                // Only used by GetCopy, which writes it into each fiducial's OverruleFocusSettings
                // when NrOfPicturesPerTravelDistance is above zero.
                if (_overruleCameraFocusSettings != value)
                {
                    _overruleCameraFocusSettings = value;
                    OnPropertyChanged(nameof(OverruleCameraFocusSettings));
                }
            }
        }

        public int NrOfPicturesPerTravelDistance
        {
            get => _nrOfPicturesPerTravelDistance;
            set
            {
                // Number of frames that GetCopy spreads over TravelDistanceFindFocus. It is zeroed
                // after conversion, so the conversion runs at most once per copy chain.
                if (_nrOfPicturesPerTravelDistance != value)
                {
                    _nrOfPicturesPerTravelDistance = value;
                    OnPropertyChanged(nameof(NrOfPicturesPerTravelDistance));
                }
            }
        }

        public double TravelDistanceFindFocus
        {
            get => _travelDistanceFindFocus;
            set
            {
                // Becomes MaximumSearchDistance of the focus models written by GetCopy; the
                // spacing between frames is this value divided by NrOfPicturesPerTravelDistance.
                if (_travelDistanceFindFocus != value)
                {
                    _travelDistanceFindFocus = value;
                    OnPropertyChanged(nameof(TravelDistanceFindFocus));
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Defines the _selectedBaseFiducial
        /// </summary>
        private int _selectedBaseFiducial = -1;

        /// <summary>
        /// Defines the _selectedRotationalFiducial
        /// </summary>
        private int _selectedRotationalFiducial = -1;

        /// <summary>
        /// Defines the _selectedBaseOperatorFiducial
        /// </summary>
        private int _selectedBaseOperatorFiducial = -1;

        /// <summary>
        /// Defines the _selectedRotationalOperatorFiducial
        /// </summary>
        private int _selectedRotationalOperatorFiducial = -1;

        /// <summary>
        /// Defines the _tolerance
        /// </summary>
        private double _tolerance = 4.0;

        /// <summary>
        /// Defines the _useCamera
        /// </summary>
        private bool _useCamera = true;

        /// <summary>
        /// Starting value of TravelDistanceFindFocus for a new entry. GetCopy overwrites the field
        /// with the source entry's value.
        /// </summary>
        private const double InitialMaximumSearchDistance = 6e-05;
        private double _travelDistanceFindFocus = InitialMaximumSearchDistance;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetFiducialEntry"/> class.
        /// </summary>
        public SetFiducialEntry() => CommandType = 17;

        #endregion

        #region Methods

        // ReSharper disable once UnusedMember.Global
        /// <summary>
        /// The GetPosition
        /// </summary>
        /// <param name="position">The position<see cref="Position"/></param>
        /// <param name="isrelative">The isrelative<see cref="bool"/></param>
        public void GetPosition(out Position position, out bool isrelative)
        {
            // Hands out the internal programmed-start instance, not a copy. A caller that changes
            // its components therefore changes this entry without PropertyChanged being raised.
            position = ProgrammedFiducialStartPosition;
            isrelative = IsRelativeMove;
        }

        /// <summary>
        /// The SetPosition
        /// </summary>
        /// <param name="position">The position<see cref="Position"/></param>
        /// <param name="isrelative">The isrelative<see cref="bool"/></param>
        public void SetPosition(Position position, bool isrelative)
        {
            // The setter copies the components of position into the fixed start object.
            // MovePositionForCalculations is set from the same argument so that both stay on the
            // new point.
            ProgrammedFiducialStartPosition = position;
            IsRelativeMove = isrelative;
            MovePositionForCalculations = position;
        }

        /// <summary>
        /// The SetIsRelative
        /// </summary>
        /// <param name="isrelative">The isrelative<see cref="bool"/></param>
        public void SetIsRelative(bool isrelative)
        {
            // Changes only the relative flag and leaves the stored start as it is. The same
            // numbers therefore switch between being read as an offset and as an absolute
            // position.
            IsRelativeMove = isrelative;
        }

        /// <summary>
        /// The CanCalculatePosition
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public bool CanCalculatePosition()
        {
            // Returns the relative flag: only a relative start can be derived from a passed-in
            // position, as GetFiducialPosition does by adding start.
            return IsRelativeMove;
        }

        public bool IsContainer()
        {
            return false;
        }

        // ReSharper disable once UnusedMember.Global
        /// <summary>
        /// The GetToolToCameraOffset
        /// </summary>
        /// <param name="calcpos">The calcpos<see cref="Position"/></param>
        /// <returns>The <see cref="BasePELVILIAVector"/></returns>
        public BasePELVILIAVector GetToolToCameraOffset(Position calcpos)
        {
            // Uses the stage position the tester is at right now; the private overload below holds
            // the caching rule.
            return GetToolToCameraOffset(calcpos, GetTester().CurrentStagePosition);
        }

        /// <summary>
        /// Returns the tool-to-camera offset at stageposition, computed for calcpos. The tool
        /// position gives null. A cached ProgrammedToolToCameraOffset is reused only when the
        /// tester already sits at that stage and it is the fiducial camera. Otherwise
        /// TesterServices computes the offset, and the first value computed for the fiducial camera
        /// position is cached.
        /// </summary>
        private BasePELVILIAVector GetToolToCameraOffset(Position calcpos, StagePosition stageposition)
        {
            ITester tester = GetTester();
            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (stageposition == StagePosition.ToolPosition)
            {
                return null;
            }

            // All three conditions must hold. A different current stage, or a stage other than
            // FiducialCameraPosition, always goes to TesterServices even when a cached offset
            // exists.
            if (ProgrammedToolToCameraOffset != null && tester.CurrentStagePosition == stageposition &&
                stageposition == FiducialCameraPosition) return ProgrammedToolToCameraOffset;

            // Sensor serial number, type and force range feed the lookup below. When any of them
            // is missing, they are first filled from the active sensor assembly; that assembly may
            // be invalid, and then the values stay as they were.
            if (string.IsNullOrEmpty(PreferredSensorSerialNumber) || SensorType == null || ForceRange == 0)
            {
                System.Diagnostics.Trace.WriteLine("Check fiducial parameters required due to sensor serial number, type or force range not set.");
                CheckFiducialParameters();
            }

            var toolToCameraOffset = TesterServices.GetToolToCameraOffset(tester, PreferredSensorSerialNumber, SensorType, ForceRange,
                stageposition, calcpos, true, out string sn);
            // The serial number reported back by the service replaces the preferred one, so later
            // lookups and copies of this entry ask for that sensor.
            PreferredSensorSerialNumber = sn;
            // Seeds the cache only when it is empty. UpdateProgrammedToolToCameraOffset clears it
            // first so that this line stores a fresh value.
            if (ProgrammedToolToCameraOffset == null && stageposition == FiducialCameraPosition)
                ProgrammedToolToCameraOffset = toolToCameraOffset;

            return toolToCameraOffset;
        }

        /// <summary>
        /// The GetCurrentBaseOperatorFiducial
        /// </summary>
        /// <returns>The <see cref="BaseFiducial"/></returns>
        public BaseFiducial GetCurrentBaseOperatorFiducial()
        {
            // Index rules: an empty list gives null, and -1 becomes 0. An index past the end is
            // reset to 0, but this call still returns null. Example: with 2 items and index 3,
            // this call returns null and the next one returns item 0.
            if (BaseOperatorFiducials.Count == 0)
            {
                return null;
            }

            if (SelectedBaseOperatorFiducial == -1)
            {
                SelectedBaseOperatorFiducial = 0;
            }

            if (BaseOperatorFiducials.Count <= SelectedBaseOperatorFiducial)
            {
                SelectedBaseOperatorFiducial = 0;
                return null;
            }

            return BaseOperatorFiducials[SelectedBaseOperatorFiducial];
        }

        /// <summary>
        /// The GetCurrentRotationalOperatorFiducial
        /// </summary>
        /// <returns>The <see cref="BaseFiducial"/></returns>
        public BaseFiducial GetCurrentRotationalOperatorFiducial()
        {
            // Same index rules as GetCurrentBaseOperatorFiducial, with the selected index traced
            // before and after each adjustment.
            System.Diagnostics.Trace.WriteLine($"Show currently selected rotational fiducial index before checking available fiducials: {SelectedRotationalOperatorFiducial}");
            if (RotationalOperatorFiducials.Count == 0)
            {
                return null;
            }

            System.Diagnostics.Trace.WriteLine($"Show currently selected rotational fiducial when count above 0: {SelectedRotationalOperatorFiducial}");
            if (SelectedRotationalOperatorFiducial == -1)
            {
                System.Diagnostics.Trace.WriteLine($"Selection was -1, setting to 0: {SelectedRotationalOperatorFiducial}");
                SelectedRotationalOperatorFiducial = 0;
            }

            if (RotationalOperatorFiducials.Count <= SelectedRotationalOperatorFiducial)
            {
                System.Diagnostics.Trace.WriteLine($"Number of fiducials smaller than or equal to the selection: {SelectedRotationalOperatorFiducial}");
                SelectedRotationalOperatorFiducial = 0;
                return null;
            }
            System.Diagnostics.Trace.WriteLine($"Show currently selected rotational fiducial index: {SelectedRotationalOperatorFiducial}");
            return RotationalOperatorFiducials[SelectedRotationalOperatorFiducial];
        }

        /// <summary>
        /// The GetCurrentBaseFiducial
        /// </summary>
        /// <returns>The <see cref="Fiducial"/></returns>
        public Fiducial GetCurrentBaseFiducial()
        {
            // Same index rules over the automatic BaseFiducials list. Callers that only test for
            // null, such as FiducialParameterIsCorrect, can change SelectedBaseFiducial as a side
            // effect.
            if (BaseFiducials.Count == 0)
            {
                return null;
            }

            if (SelectedBaseFiducial == -1)
            {
                SelectedBaseFiducial = 0;
            }

            if (BaseFiducials.Count <= SelectedBaseFiducial)
            {
                SelectedBaseFiducial = 0;
                return null;
            }

            return BaseFiducials[SelectedBaseFiducial];
        }

        /// <summary>
        /// The GetCurrentRotationalFiducial
        /// </summary>
        /// <returns>The <see cref="Fiducial"/></returns>
        public Fiducial GetCurrentRotationalFiducial()
        {
            // Same index rules over RotationalFiducials. Through
            // CalculateRotationalCameraPositionWithOffset, this decides which rotational
            // fiducial's camera position is used.
            if (RotationalFiducials.Count == 0)
            {
                return null;
            }

            if (SelectedRotationalFiducial == -1)
            {
                SelectedRotationalFiducial = 0;
            }

            if (RotationalFiducials.Count <= SelectedRotationalFiducial)
            {
                SelectedRotationalFiducial = 0;
                return null;
            }

            return RotationalFiducials[SelectedRotationalFiducial];
        }

        public Position CalculateBaseCameraPositionWithOffset()
        {
            // Camera position of the selected base fiducial. It is null when there is no base
            // fiducial, when it has no RelativePositionOffset, or when no tool-to-camera offset is
            // cached.
            return CalculateCameraPositionWithOffset(GetCurrentBaseFiducial()?.RelativePositionOffset);
        }

        public Position CalculateRotationalCameraPositionWithOffset()
        {
            // Camera position of the selected rotational fiducial, with the same null cases as the
            // base version.
            return CalculateCameraPositionWithOffset(GetCurrentRotationalFiducial()?.RelativePositionOffset);
        }

        /// <summary>
        /// Turns a tool-relative fiducial offset into the matching camera-relative one by
        /// subtracting the programmed tool-to-camera offset in x, y and z; p comes from the
        /// programmed start. Example: offset x 0.030 and tool-to-camera x 0.050 give x -0.020.
        /// Returns null when either input is missing.
        /// </summary>
        private Position CalculateCameraPositionWithOffset(Position p)
        {
            if (ProgrammedToolToCameraOffset != null && p != null)
            {
                var cp = new Position();
                cp.x = p.x - ProgrammedToolToCameraOffset.x;
                cp.y = p.y - ProgrammedToolToCameraOffset.y;
                cp.z = p.z - ProgrammedToolToCameraOffset.z;
                cp.p = ProgrammedFiducialStartPosition.p;
                return cp;
            }

            return null;
        }

        /// <summary>
        /// The FiducialMonitorRequired
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public bool FiducialMonitorRequired()
        {
            // The monitor window is used only for the automatic camera search: camera on, manual
            // mode off, and at least one base fiducial.
            if (UseCamera && !EnableManualFiducial && BaseFiducials != null && BaseFiducials.Count > 0) return true;

            return false;
        }

        /// <summary>
        /// The FiducialParameterIsCorrect
        /// </summary>
        /// <param name="message">The message<see cref="string"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool FiducialParameterIsCorrect(out string message)
        {
            // Checks run in a fixed order and stop at the first problem, returning false with a
            // formatted resource message. On success message stays null. Without a camera nothing
            // is checked and the result is true.
            message = null;

            if (UseCamera)
            {
                if (EnableManualFiducial)
                {
                    // Manual mode needs a selectable operator fiducial, and every operator
                    // fiducial in the list, not only the selected one, must carry a FiducialImage.
                    // The message names the order and name of the first one without an image.
                    if (BaseOperatorFiducials == null || BaseOperatorFiducials.Count == 0 ||
                        GetCurrentBaseOperatorFiducial() == null)
                    {
                        message = Resources.FiducialWindow_BaseOperatorFiducialNotSaved;
                        return false;
                    }

                    foreach (var baseOperatorFiducial in BaseOperatorFiducials)
                    {
                        if (baseOperatorFiducial.FiducialImage == null)
                        {
                            message = string.Format(Resources.FiducialWindow_BaseOperatorFiducialImageNotSet,
                                baseOperatorFiducial.Order, baseOperatorFiducial.FiducialName);
                            return false;
                        }
                    }
                }
                else
                {
                    // Automatic mode needs a selectable base fiducial and a RelativePositionOffset
                    // on each one; FindBaseFiducial would otherwise throw
                    // RelativeBasePositionNotSet when it reaches a fiducial without one.
                    if (BaseFiducials == null || BaseFiducials.Count == 0 || GetCurrentBaseFiducial() == null)
                    {
                        message = Resources.FiducialWindow_BaseFiducialNotSaved;
                        return false;
                    }

                    foreach (var baseFiducial in BaseFiducials)
                    {
                        if (baseFiducial.RelativePositionOffset == null)
                        {
                            message = string.Format(Resources.FiducialWindow_BaseFiducialPositionNotSet,
                                baseFiducial.Order, baseFiducial.FiducialName);
                            return false;
                        }
                    }
                }

                // The rotational lists are checked only when rotational correction is on, with the
                // same split between manual and automatic mode as the base lists.
                if (EnableRotationalCorrection)
                {
                    if (EnableManualFiducial)
                    {
                        if (RotationalOperatorFiducials == null || RotationalOperatorFiducials.Count == 0 ||
                            GetCurrentRotationalOperatorFiducial() == null)
                        {
                            message = Resources.FiducialWindow_RotationalOperatorFiducialNotSaved;
                            return false;
                        }

                        foreach (var rotationalOperatorFiducial in RotationalOperatorFiducials)
                        {
                            if (rotationalOperatorFiducial.FiducialImage == null)
                            {
                                message = string.Format(Resources.FiducialWindow_RotationalOperatorFiducialImageNotSet,
                                    rotationalOperatorFiducial.Order, rotationalOperatorFiducial.FiducialName);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        if (RotationalFiducials == null || RotationalFiducials.Count == 0 ||
                            GetCurrentRotationalFiducial() == null)
                        {
                            message = Resources.FiducialWindow_RotationalFiducialNotSaved;
                            return false;
                        }

                        foreach (var rotationalFiducial in RotationalFiducials)
                        {
                            if (rotationalFiducial.RelativePositionOffset == null)
                            {
                                message = string.Format(Resources.FiducialWindow_RotationalFiducialPositionNotSet,
                                    rotationalFiducial.Order, rotationalFiducial.FiducialName);
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The GetCopy
        /// </summary>
        /// <param name="from">The from<see cref="SetFiducialEntry"/></param>
        /// <param name="to">The to<see cref="SetFiducialEntry"/></param>
        public static void GetCopy(SetFiducialEntry from, SetFiducialEntry to)
        {
            // Copies every setting of one entry onto another through the public setters. The two
            // positions are copied component-wise by their setters, and the fiducial lists are
            // added with AddRange onto whatever the target lists already hold.
            to.Parent = from.Parent;
            to.PreferredSensorSerialNumber = from.PreferredSensorSerialNumber;
            to.SensorType = from.SensorType;
            to.ForceRange = from.ForceRange;
            to.UseCamera = from.UseCamera;
            to.UseCameraAutoFocusForBase = from.UseCameraAutoFocusForBase;
            to.UseCameraAutoFocusForRotation = from.UseCameraAutoFocusForRotation;
            to.SelectedBaseFiducial = from.SelectedBaseFiducial;
            to.SelectedRotationalFiducial = from.SelectedRotationalFiducial;
            to.EnableManualFiducial = from.EnableManualFiducial;
            to.EnableRotationalCorrection = from.EnableRotationalCorrection;
            to.ExecuteAtStart = from.ExecuteAtStart;
            to.FiducialCameraPosition = from.FiducialCameraPosition;
            to.WaitForExposure = from.WaitForExposure;
            to.FiducialType = from.FiducialType;
            to.IsRelativeMove = from.IsRelativeMove;
            to.Tolerance = from.Tolerance;
            to.Name = from.Name;
            to.PositionForRotationalCorrection = from.PositionForRotationalCorrection;
            to.ProgrammedFiducialStartPosition = from.ProgrammedFiducialStartPosition;
            to.ProgrammedToolToCameraOffset = from.ProgrammedToolToCameraOffset;
            to.DisplacementFiducial = from.DisplacementFiducial;
            to.DisplacementPosition = from.DisplacementPosition;
            to.DisplacementIsRelativeMove = from.DisplacementIsRelativeMove;
            to.BaseFiducials.AddRange(from.BaseFiducials);
            to.BaseOperatorFiducials.AddRange(from.BaseOperatorFiducials);
            to.RotationalOperatorFiducials.AddRange(from.RotationalOperatorFiducials);
            to.RotationalFiducials.AddRange(from.RotationalFiducials);
            // The operator indexes are copied as they are, with no range check. An index past the
            // copied lists is reset only when GetCurrentBaseOperatorFiducial or
            // GetCurrentRotationalOperatorFiducial next reads it.
            to.SelectedBaseOperatorFiducial = from.SelectedBaseOperatorFiducial;
            to.SelectedRotationalOperatorFiducial = from.SelectedRotationalOperatorFiducial;
            to.OverruleCameraFocusSettings = from.OverruleCameraFocusSettings;
            to.NrOfPicturesPerTravelDistance = from.NrOfPicturesPerTravelDistance;
            to.TravelDistanceFindFocus = from.TravelDistanceFindFocus;
            // Entry-level focus settings are written into every fiducial of all four lists, and
            // the count is then set to 0 so that copying the result again does not repeat it.
            // Example: distance 0.0001 and 5 pictures give frames 0.00002 apart.
            if (to.NrOfPicturesPerTravelDistance > 0)
            {
                SaveFocusSettingsInFiducials(to.BaseFiducials, to.OverruleCameraFocusSettings, to.TravelDistanceFindFocus, to.NrOfPicturesPerTravelDistance);
                SaveFocusSettingsInBaseFiducials(to.BaseOperatorFiducials, to.OverruleCameraFocusSettings, to.TravelDistanceFindFocus, to.NrOfPicturesPerTravelDistance);
                SaveFocusSettingsInFiducials(to.RotationalFiducials, to.OverruleCameraFocusSettings, to.TravelDistanceFindFocus, to.NrOfPicturesPerTravelDistance);
                SaveFocusSettingsInBaseFiducials(to.RotationalOperatorFiducials, to.OverruleCameraFocusSettings, to.TravelDistanceFindFocus, to.NrOfPicturesPerTravelDistance);
                to.NrOfPicturesPerTravelDistance = 0;
            }
        }

        /// <summary>
        /// Overwrites the focus override flag and the focus model of each operator fiducial.
        /// GetCopy calls it only for counts above zero, so the frame spacing is always a finite
        /// division.
        /// </summary>
        private static void SaveFocusSettingsInBaseFiducials(ICollection<BaseFiducial> fiducialList, bool overruleFocusSettings, double distance, int nrPictures)
        {
            foreach (var fiducial in fiducialList)
            {
                fiducial.OverruleFocusSettings = overruleFocusSettings;
                fiducial.FocusFindingModel = new FocusFindingModel
                {
                    MaximumSearchDistance = distance,
                    DistanceBetweenConsecutiveFrames = distance / nrPictures
                };
            }
        }

        /// <summary>
        /// Same as SaveFocusSettingsInBaseFiducials, for the automatic Fiducial lists.
        /// </summary>
        private static void SaveFocusSettingsInFiducials(ICollection<Fiducial> fiducialList, bool overruleFocusSettings, double distance, int nrPictures)
        {
            foreach (var fiducial in fiducialList)
            {
                fiducial.OverruleFocusSettings = overruleFocusSettings;
                fiducial.FocusFindingModel = new FocusFindingModel
                {
                    MaximumSearchDistance = distance,
                    DistanceBetweenConsecutiveFrames = distance / nrPictures
                };
            }
        }

        public override void AddFiducialPosition(string fiducialName, FiducialPosition fidpos)
        {
            base.AddFiducialPosition(fiducialName, fidpos);
        }

        /// <summary>
        /// The SetName
        /// </summary>
        /// <param name="newName">The newName<see cref="string"/></param>
        public void SetName(string newName)
        {
            // FindFiducialHelpers.UpdateFiducialPositionsAfterDelete runs for the current name
            // whenever that name is non-empty, even when newName is the same.
            if (!string.IsNullOrEmpty(Name))
            {
                FindFiducialHelpers.UpdateFiducialPositionsAfterDelete(Parent, Name);
            }
            if (newName != Name)
            {
                // The matching entries are collected with ToList before Name changes. The filters
                // read Name when they are enumerated, so enumerating after the rename would match
                // the new name instead of the old one.
                var automation = GetAutomation();
                var entries = automation.GetEntriesOfType<UseFiducialEntry>().Where(entry => entry.Name == Name)
                    .ToList();
                var testEntries = automation.GetEntriesOfType<TestAtPositionEntry>().Where(e => e.EndPointParentName == Name).ToList();
                // The old name is released from the known names before the new one is registered,
                // then every collected reference is moved to the new name.
                RemoveNameFromKnownNames(Name);
                Name = newName;
                AddNameToKnownNames(newName);
                foreach (var dosemEntry in entries) dosemEntry.Name = newName;
                foreach (var testEntry in testEntries) testEntry.EndPointParentName = newName;
            }
        }

        /// <summary>
        /// Runs CalculateMove with _calculateDisplacementPosition set, so a call to this entry's
        /// CalculatePosition during it uses DisplacementPosition. The finally clears the flag even
        /// when CalculateMove throws, so later calculations are not left on the displacement path.
        /// </summary>
        private Position CalculateDisplacementPosition(IndexedAutomationEntry indexedEntry, bool shouldIgnoreFiducials)
        {
            try
            {
                _calculateDisplacementPosition = true;
                return CalculateMoveHelpersForIndexedItems.CalculateMove(indexedEntry, shouldIgnoreFiducials);
            }
            finally
            {
                _calculateDisplacementPosition = false;
            }
        }

        /// <summary>
        /// The CalculatePosition
        /// </summary>
        /// <param name="poswithisrelative">The current<see cref="PositionWithIsRelative"/></param>
        /// <param name="fiducialposition">The fiducialposition<see cref="FiducialPosition"/></param>
        /// <param name="calculatedstartpos">The calculatedstartpos<see cref="Position"/></param>
        /// <returns>The <see cref="PositionWithIsRelative"/></returns>
        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative,
            FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            // Combines the incoming position with this entry's own start. That start is the
            // displacement or the programmed one, each paired with its own relative flag.
            if (_calculateDisplacementPosition)
            {
                return CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative,
                    new PositionWithIsRelative(DisplacementPosition, DisplacementIsRelativeMove), fiducialposition,
                    calculatedstartpos);
            }

            return CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative,
                new PositionWithIsRelative(ProgrammedFiducialStartPosition, IsRelativeMove), fiducialposition, calculatedstartpos);
        }

        /// <summary>
        /// The ActionAsync
        /// </summary>
        /// <param name="indexedEntry">The automationIndexedEntry<see cref="IndexedAutomationEntry"/></param>
        /// <returns>The <see cref="Task"/></returns>
        public override async Task ActionAsync(IndexedAutomationEntry indexedEntry)
        {
            // Runs this fiducial without checking ExecuteAtStart, with the tool-to-camera
            // difference turned off for the duration and inside WrapAroundSpreadAsync. The finally
            // removes the monitor window and recalculates the whole indexed automation, whether
            // the fiducial succeeded or threw.
            var tester = GetTester();
            var runsettings = GetActiveRunSettings();
            await runsettings.TemporarilyDisableUseToolToCameraDifferenceAsync(async () =>
                {
                    try
                    {
                        await TesterServices.WrapAroundSpreadAsync(tester, runsettings, () => ExecuteThisFiducialAsync(indexedEntry))
                            .ConfigureAwait(false);
                    }
                    finally
                    {
                        runsettings.CleanupFiducialMonitorWindow();
                        CalculationHelpersForIndexedAutomation.CalculateIndexedEntryContainerAfterLoad(
                            ViewModelAutomationCommands.Instance.GetIndexedAutomation());
                    }
                })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The SafeExecuteFiducialAsync
        /// </summary>
        /// <param name="indexedentry">The indexedentry<see cref="IndexedAutomationEntry"/></param>
        /// <param name="useSafeZHeight">The useSafeZHeight<see cref="bool"/></param>
        /// <returns>The <see cref="Task"/></returns>
        public async Task SafeExecuteFiducialAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true)
        {
            // Entry point for the at-start pass; a disabled entry only logs. Resolvable errors go
            // to HandleResolvableExecutionError, whose answer decides whether another attempt
            // runs. Its second argument is true for the skippable exception type and false for the
            // other.
            if (IsDisabled)
            {
                SetLogAutomationMessage("Disabled");
                return;
            }

            bool execute = true;

            while (execute)
            {
                try
                {
                    // Cleared before each attempt, so a success or an exception that is not caught
                    // ends the loop; only a handler returning true starts another attempt.
                    execute = false;
                    await ExecFiducialAsync(indexedentry, useSafeZHeight)
                        .ConfigureAwait(false);
                }
                catch (ResolvableRunAutomationException e)
                {
                    execute = HandleResolvableExecutionError(e, true);
                }
                catch (ResolvableNotSkippableRunAutomationException e)
                {
                    execute = HandleResolvableExecutionError(e, false);
                }
                catch (OperationCanceledException e)
                {
                    // Manual cancellation is wrapped as a RunAutomationException with
                    // OperatorCancelRequested and ends the loop.
                    throw new RunAutomationException("The operation has been canceled manually", AutomationApplicationErrors.OperatorCancelRequested, e);
                }
            }
        }

        private Task ExecFiducialAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true)
        {
            // Counterpart of ExecuteAsync: it runs only for entries marked ExecuteAtStart, so an
            // entry is run by this path or by ExecuteAsync, never both.
            if (ExecuteAtStart)
                return ExecuteThisFiducialAsync(indexedentry, useSafeZHeight);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The CheckFiducialParameters
        /// </summary>
        public void CheckFiducialParameters()
        {
            // Sensor fields are overwritten only from a valid active assembly; otherwise the
            // previous values stay. An empty operator list gets one default base operator fiducial
            // numbered 1. A null list is left alone, because the lifted comparison null < 1 is
            // false.
            ISensorAssembly sensorAssembly = GetTester().CurrentlyActiveSensorAssembly;
            if (sensorAssembly != null && sensorAssembly.IsValid())
            {
                PreferredSensorSerialNumber = sensorAssembly.GetSensorSerialNumber();
                ForceRange = sensorAssembly.GetForceRange();
                SensorType = sensorAssembly.GetSensorType();
            }

            if (BaseOperatorFiducials?.Count < 1)
            {
                BaseOperatorFiducials.Add(new BaseFiducial(Resources.Base_Operator_Fiducial_Name,
                        BaseOperatorFiducials.Count + 1));
            }
        }

        public void VerifyProgrammedToolToCameraoffsetAndSetIfNull()
        {
            // Recalculates only when camera use and the cached offset disagree: camera on without
            // an offset, or camera off with one, which the update then clears.
            if ((UseCamera && ProgrammedToolToCameraOffset == null) ||
                (!UseCamera && ProgrammedToolToCameraOffset != null))
                UpdateProgrammedToolToCameraOffset();
        }

        public bool UpdateProgrammedToolToCameraOffsetWithDialog()
        {
            // The default button is No, so the offset is recalculated only on an explicit Yes. The
            // return value tells the caller whether that happened.
            if (Utils.MessageBoxImpl.MessageBoxShow(Resources.Tool_to_camera_offset_warning, MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                UpdateProgrammedToolToCameraOffset();
                return true;
            }
            return false;
        }

        public void UpdateProgrammedToolToCameraOffset()
        {
            // Without a camera, or with the camera at the tool position, there is no offset to
            // keep, so the cache is cleared and nothing is computed.
            if (UseCamera == false || FiducialCameraPosition == StagePosition.ToolPosition)
            {
                ProgrammedToolToCameraOffset = null;
                return;
            }

            // Reset the tool to camera offset to trigger a recalculation.
            ProgrammedToolToCameraOffset = null;
            // Clearing first matters here: with a cached value and the tester already at the
            // fiducial camera, GetToolToCameraOffset would return the cached value instead of
            // computing a new one.
            BasePELVILIAVector toolToCamOffset = GetToolToCameraOffset(ProgrammedFiducialStartPosition, FiducialCameraPosition);

            if (toolToCamOffset == null)
            {
                // Reset the tool to camera offset to make sure it is recalculated at runtime.
                ProgrammedToolToCameraOffset = null;
                System.Diagnostics.Trace.WriteLine("Tool to camera offset not found");
                return;
            }
            // Stores the computed offset; GetToolToCameraOffset has normally seeded it already,
            // since the cache was empty and the stage is FiducialCameraPosition.
            ProgrammedToolToCameraOffset = toolToCamOffset;
        }

        private Position GetProgrammedStartPositionForTool(IndexedAutomationEntry indexedentry)
        {
            // Full position of this entry's programmed start for the tool, computed by the move
            // calculation for indexed items.
            return CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry);
        }

        /// <summary>
        /// Performs one fiducial run: compute the programmed start, find the base fiducial, store
        /// the corrected start under Name, then optionally find and verify the rotation. Problems
        /// that need the operator throw ResolvableNotSkippableRunAutomationException. A
        /// cancellation returns early without an exception.
        /// </summary>
        private async Task ExecuteThisFiducialAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true)
        {
            // For runs inside the sequence, the OK flags of the containers above are cleared
            // first. CalculateMoveToFiducial, for one, falls back to the programmed calculation
            // while FiducialOk is false.
            if (!ExecuteAtStart && indexedEntry != null && indexedEntry.Parent != null)
            {
                FindFiducialHelpers.ClearFiducialOKForAllContainers(indexedEntry.Parent);
            }

            // The indexed entry is held for the run. ClearIndexedAutomationEntry releases it only
            // when the run reaches its end, so early returns and exceptions leave it set.
            SetIndexedAutomationEntry(indexedEntry);
            RunSettings runSettings = GetActiveRunSettings();
            // Cleared so that a failed or cancelled run does not report the base fiducial of an
            // earlier run.
            UsedBaseFiducial = null;
            if (runSettings.CancelAutomation())
            {
                return;
            }

            ITester tester = GetTester();

            // Without a camera, the inherited SensorEntry execution runs first, before any
            // fiducial step.
            if (!UseCamera)
            {
                await base.ExecuteAsync(indexedEntry, useSafeZHeight).ConfigureAwait(false);
            }

            FiducialPerformed = false;

            // May be null on the first run. It is created further down, before the search, so the
            // result has somewhere to go.
            var fiducialPosition = GetFiducialPosition(Name);
            if (FiducialMonitorRequired())
            {
                var fiducu = GetCurrentBaseFiducial();
                if (fiducu is not null)
                {
                    // The monitor title is the cell postfix and a dash, when there is a postfix,
                    // then the quoted name; postfix A1 and name F1 give A1-'F1'. Without a
                    // matching, available recognition API, the monitor is shown with neither API
                    // nor fiducial.
                    var cellPostfix = Parent?.GetCurrentCellAndMatrixPostfix();
                    var fid = tester.FiducialRecognitionApis.Find(f => f.TypeName == FiducialType);
                    if (fid is not null && fid.CheckIfAvailable())
                    {
                        runSettings.ShowFiducialMonitor(tester,
                            (string.IsNullOrEmpty(cellPostfix) ? "" : cellPostfix + "-") + "'" + Name + "'", fid, fiducu);
                    }
                    else
                    {
                        runSettings.ShowFiducialMonitor(tester, (string.IsNullOrEmpty(cellPostfix) ? "" : cellPostfix + "-") + "'" + Name + "'", null, null);
                    }
                }
            }
            else
            {
                runSettings.CleanupFiducialMonitorWindow();
            }

            if (runSettings.CancelAutomation())
            {
                return;
            }

            Position st;
            // A null start ends the run quietly after the calculated value has been logged; no
            // exception is raised.
            st = GetProgrammedStartPositionForTool(indexedEntry);
            SetLogAutomationMessage($"Calculated fiducial position: {st}");
            if (st is null)
            {
                return;
            }

            StartPosition = st;
            // Without a camera, the tool is driven to the programmed start before FindBaseFiducial
            // waits there for the joystick test button.
            if (!UseCamera)
            {
                TesterServices.GotoPosition(tester, runSettings, Parent.EasyAutomation, this, st, runSettings.MaxSpeed, useSafeZHeight, false, false);
                PauseIfRequested();
            }

            // Registers a FiducialPosition under Name, pointing back to this entry, and reads it
            // back so the code below has one to write into.
            if (fiducialPosition is null)
            {
                this.AddFiducialPosition(Name, new FiducialPosition() { Parameters = this });
                fiducialPosition = GetFiducialPosition(Name);
            }

            // st is replaced by the found base position; the argument carries the programmed start
            // into the search.
            st = await FindBaseFiducial(tester, runSettings?.RemoteHostParameters?.RemoteOnline as IRemoteErrorDisplay,
                GenericRunSettings.ParentWindow,
                st!, runSettings.BaseControl as UIElement, runSettings.MaxSpeed, runSettings.SafeZHeight,
                indexedEntry).ConfigureAwait(false);
            // Null means either not found or cancelled; only the case without cancellation throws
            // BaseFiducialNotFound.
            if (st is null)
            {
                if (runSettings.CancelAutomation())
                {
                    return;
                }
                throw new ResolvableNotSkippableRunAutomationException("Base fiducial not found. Make sure the fiducial was teached correctly", AutomationApplicationErrors.BaseFiducialNotFound);
            }

            // Without rotation, the base fiducial alone makes the result valid and marks the
            // fiducial performed.
            if (EnableRotationalCorrection == false)
            {
                fiducialPosition.FiducialOk = true;
                FiducialPerformed = true;
            }

            // Displacement case, only for absolute fiducials: the deviation of the found from the
            // programmed start is applied to the displacement position. Example: programmed (10,
            // 20), found (10.1, 19.9) and displaced (50, 20) give a stored start of (50.1, 19.9),
            // with p from the programmed start.
            if (DisplacementFiducial && !IsRelativeMove && DisplacementPosition != null)
            {
                Position displacedPosition = CalculateDisplacementPosition(indexedEntry, false);
                Position fiduP = Position.Subtract(st, ProgrammedFiducialStartPosition);
                Position newPos = Position.Add(displacedPosition, fiduP);
                newPos.p = ProgrammedFiducialStartPosition.p;
                fiducialPosition.StartPosition = newPos;
            }
            else
            {
                // Normal case: the found position is stored with p taken from the calculated
                // start, since the camera-based search returns p = 0.
                Position pStart = new Position(st);
                pStart.p = StartPosition.p;
                Position newPos = pStart;
                fiducialPosition.StartPosition = newPos;
            }

            // Rotation is searched around the found base position. Every ReferenceVector returned
            // has already passed Verify; it is checked again here to get the current tolerance for
            // the message.
            if (EnableRotationalCorrection)
            {
                ReferenceVector refVector = await FindRotationalFiducialAsync(tester, runSettings?.RemoteHostParameters?.RemoteOnline as IRemoteErrorDisplay,
                    GenericRunSettings.ParentWindow,
                    st, runSettings.BaseControl as UIElement, runSettings.MaxSpeed, runSettings.SafeZHeight, indexedEntry).ConfigureAwait(false);
                if (refVector != null)
                {
                    if (refVector.Verify(Tolerance, out double currentTolerance))
                    {
                        fiducialPosition.RotationCorrection = refVector;
                        fiducialPosition.FiducialOk = true;
                        FiducialPerformed = true;
                    }
                    else
                    {
                        // The monitor is closed before throwing, as it is in the not-found branch
                        // below.
                        runSettings.CleanupFiducialMonitorWindow();
                        throw new ResolvableNotSkippableRunAutomationException(
                            $"Rotational fiducial for ['{Name}'] not within set tolerance of {Tolerance:F3} %. Current tolerance is {currentTolerance:F3} %",
                            AutomationApplicationErrors.RotationalFiducialNotWithinTolerance);
                    }
                }
                else
                {
                    runSettings.CleanupFiducialMonitorWindow();
                    throw new ResolvableNotSkippableRunAutomationException(
                        "Rotational fiducial not found for ['" + Name + "']. Make sure the fiducial was teached correctly",
                        AutomationApplicationErrors.RotationalFiducialNotFound);
                }
            }

            // Runs inside the sequence refresh the containers' OK flags and recalculate their
            // positions from the new result.
            if (!ExecuteAtStart && indexedEntry != null && indexedEntry.Parent != null)
            {
                FindFiducialHelpers.UpdateFiducialOKForAllContainers(indexedEntry.Parent);
                CalculationHelpersForIndexedAutomation.CalculateIndexedEntryContainerAfterLoad(indexedEntry.Parent);
            }

            ClearIndexedAutomationEntry();
        }

        /// <summary>
        /// The ExecuteAsync
        /// </summary>
        /// <param name="indexedentry">The indexedentry<see cref="IndexedAutomationEntry"/></param>
        /// <param name="useSafeZHeight">The useSafeZHeight<see cref="bool"/></param>
        /// <param name="error">The error<see cref="bool"/></param>
        /// <returns>The <see cref="Task"/></returns>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true,
            bool error = false)
        {
            // Entry point inside the sequence: it runs the fiducial only when ExecuteAtStart is
            // false, leaving at-start entries to SafeExecuteFiducialAsync.
            if (!ExecuteAtStart)
                return ExecuteThisFiducialAsync(indexedentry, useSafeZHeight);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The SelectSensorAsync
        /// </summary>
        /// <returns>The <see cref="Task"/></returns>
        public Task SelectSensorAsync() => base.ExecuteAsync(null);

        /// <summary>
        /// Computes where to go for this fiducial. With a valid stored result, the stored start is
        /// used and the fiducial's offset is first rotated by RotationCorrection. Otherwise the
        /// programmed start is calculated and the raw offset is subtracted. movetorelativeoffset
        /// false returns the start without any offset.
        /// </summary>
        private Position CalculateMoveToFiducial(IndexedAutomationEntry indexedentry, BaseFiducial fiducial,
            bool movetorelativeoffset = true)
        {
            // The result is looked up through Parent by Name, the same key
            // ExecuteThisFiducialAsync writes under.
            FiducialPosition fiducialPosition = Parent.GetFiducialPosition(Name);
            Position pos;
            if (fiducialPosition?.FiducialOk == true)
            {
                pos = fiducialPosition.StartPosition;
                if (movetorelativeoffset && fiducial != null && fiducial.RelativePositionOffset != null)
                {
                    Position cameraPosition = fiducialPosition.RotationCorrection.CalculateOriginalToFiducialPosition(fiducial.RelativePositionOffset, false);
                    pos = Position.SubtractOffset(pos, cameraPosition);
                }
            }
            else
            {
                pos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry);
                if (movetorelativeoffset && fiducial != null && fiducial.RelativePositionOffset != null)
                {
                    pos = Position.SubtractOffset(pos, fiducial.RelativePositionOffset);
                }
            }

            return pos;
        }

        /// <summary>
        /// The MovetoFiducial
        /// </summary>
        /// <param name="indexedEntry">The indexedEntry<see cref="IndexedAutomationEntry"/></param>
        /// <param name="fiducial">The fiducial<see cref="BaseFiducial"/></param>
        /// <param name="useSafeHeight">The useSafeHeight<see cref="bool"/></param>
        /// <param name="moveToRelativeOffset">The moveToRelativeOffset<see cref="bool"/></param>
        public void MovetoFiducial(IndexedAutomationEntry indexedEntry, BaseFiducial fiducial, bool useSafeHeight, bool moveToRelativeOffset = true)
        {
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();
            Position pos = CalculateMoveToFiducial(indexedEntry, fiducial, moveToRelativeOffset);
            // Nothing moves when the position, the tester or the run settings are missing.
            if ((pos != null) && (tester != null) && (runsettings != null))
            {
                // AbsoluteStartPoint holds x and y scaled by 1,000,000, so x 0.0125 becomes 12500;
                // z and p are not stored.
                indexedEntry.AbsoluteStartPoint = new BaseXYVector
                {
                    x = pos.x * 1000000,
                    y = pos.y * 1000000
                };

                TesterServices.GotoPosition(tester, runsettings, Parent.EasyAutomation, this, pos, runsettings.MaxSpeed, useSafeHeight, false, false);
            }
        }

        /// <summary>
        /// The MoveToAsync
        /// </summary>
        /// <param name="indexedEntry">The indexedEntry<see cref="IndexedAutomationEntry"/></param>
        /// <returns>The <see cref="Task"/></returns>
        public override async Task MoveToAsync(IndexedAutomationEntry indexedEntry)
        {
            var tester = GetTester();

            // At the tool with an active sensor assembly, the inherited execution with no indexed
            // entry runs first. The move then goes to the start itself, not to the operator
            // fiducial's offset, at the safe height.
            if (tester.IsAtToolPosition && tester.CurrentlyActiveSensorAssembly != null)
                await SelectSensorAsync().ConfigureAwait(false);
            MovetoFiducial(indexedEntry, GetCurrentBaseOperatorFiducial(), true, moveToRelativeOffset: false);
        }

        /// <summary>
        /// The Refresh
        /// </summary>
        /// <param name="indexedEntry">The indexedEntry<see cref="IndexedAutomationEntry"/></param>
        public override void Refresh(IndexedAutomationEntry indexedEntry)
        {
            // Teaches the programmed start from the current tool position. Relative: the
            // difference between the tool and the position the entry would move to is added to the
            // stored offset, so offset (1, 1), computed (11, 6) and tool (11.5, 6.2) give (1.5,
            // 1.2). Absolute: the tool position is taken directly.
            Position toolpos = GetToolPosition();
            if (toolpos != null)
            {
                if (IsRelativeMove)
                {
                    var oldPos = CalculateMoveToFiducial(indexedEntry, GetCurrentBaseOperatorFiducial(), false);
                    if (oldPos != null)
                    {
                        var diff = Position.Subtract(toolpos, oldPos);
                        ProgrammedFiducialStartPosition = Position.Add(ProgrammedFiducialStartPosition, diff);
                    }
                }
                else
                {
                    ProgrammedFiducialStartPosition = toolpos;
                }

                // Keeps MovePositionForCalculations on the newly taught start so later
                // calculations use it.
                MovePositionForCalculations = ProgrammedFiducialStartPosition;
            }

            if (string.IsNullOrWhiteSpace(Name))
            {
                // A blank name gets the next free name built from Fiducial.
                Name = GetNextAvailableName("Fiducial");
            }

            // Also refreshes the sensor data and makes sure a base operator fiducial exists.
            CheckFiducialParameters();

            // Every stored position of this fiducial is removed, cell-postfixed copies included,
            // so they are recalculated; positions of other fiducials ("F10" for "F1") stay.
            FindFiducialHelpers.UpdateFiducialPositionsAfterDelete(Parent, Name);

        }

        /// <summary>
        /// The ReteachFromBaseOperatorFiducialAsync
        /// </summary>
        /// <param name="indexedentry">The indexedentry<see cref="IndexedAutomationEntry"/></param>
        /// <returns>The <see cref="Task"/></returns>
        public Task ReteachFromBaseOperatorFiducialAsync(IndexedAutomationEntry indexedentry)
        {
            // Runs on a named task and acts only when the selected base operator fiducial has a
            // relative offset. FiducialOk is forced false during recalculation, so
            // CalculateMoveToFiducial inside Refresh uses the programmed calculation. The finally
            // restores the earlier flag, overriding whatever UpdateFiducialOKForAllContainers set.
            return TaskServices.RunTask($"{nameof(SetFiducialEntry)}.{nameof(ReteachFromBaseOperatorFiducialAsync)}", () =>
            {
                if (GetCurrentBaseOperatorFiducial()?.RelativePositionOffset != null)
                {
                    var fiducialPosition = GetFiducialPosition(Name);
                    bool? fiducialOk = fiducialPosition?.FiducialOk;
                    try
                    {
                        if (fiducialPosition != null)
                        {
                            fiducialPosition.FiducialOk = false;
                        }

                        UpdateProgrammedToolToCameraOffset();
                        Refresh(indexedentry);
                        CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(
                            indexedentry);
                        CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(
                            indexedentry.Parent);
                        FindFiducialHelpers.UpdateFiducialOKForAllContainers(indexedentry.Parent);
                    }
                    finally
                    {
                        // HasValue is false when no FiducialPosition existed, and then there is
                        // nothing to restore.
                        if (fiducialOk.HasValue)
                        {
                            var ok = fiducialOk.GetValueOrDefault();
                            fiducialPosition.FiducialOk = ok;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The ToString
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        public override string ToString()
        {
            return "Set fiducial, Fiducial name: '" + Name + "'";
        }

        public void MoveToStagePosition(IndexedAutomationEntry indexedentry)
        {
            // Goes to the entry's own fiducial camera stage.
            MoveToStagePosition(FiducialCameraPosition, indexedentry);
        }

        /// <summary>
        /// Switches the stage between tool and camera for this entry and does nothing when it is
        /// already there. The tool position is remembered when leaving the tool and used to come
        /// back; without a remembered one, the calculated start is used.
        /// </summary>
        public void MoveToStagePosition(StagePosition stagePos, IndexedAutomationEntry indexedentry)
        {
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();
            // Brings the cached tool-to-camera offset in line with UseCamera before the camera
            // move uses it.
            VerifyProgrammedToolToCameraoffsetAndSetIfNull();
            if (tester.CurrentStagePosition != stagePos)
            {
                if (stagePos == StagePosition.ToolPosition) // Move to tool position for calculation. 
                {
                    AutomationLogging.LogAutomation("Move to tool position");
                    Position toolpos = rememberToolPosition;
                    toolpos ??= CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry);
                    tester.ToStagePosition(toolpos, stagePos, runsettings.SafeZHeight);
                }
                else
                {
                    if (tester.IsAtToolPosition)
                    {
                        // Saved only while at the tool. The field keeps its last value otherwise,
                        // so a return goes to where the tool was before the last camera visit.
                        rememberToolPosition = tester.GetPosition();
                    }
                    AutomationLogging.LogAutomation($"Moving to stage position: {FiducialCameraPosition}");
                    //Calculate the offsets relative to the first position of the entry
                    var savestartpoint = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry);
                    // The camera target comes from the entry's calculated start and the programmed
                    // offset passed to ToStagePosition, not from the current stage position.
                    tester.ToStagePosition(savestartpoint, stagePos, runsettings.SafeZHeight, ProgrammedToolToCameraOffset,
                        optimizeMuWhenMovingToCameraPosition: tester.OptimizeMuWhenMovingToCameraPosition);
                }
            }
        }

        /// <summary>
        /// Prefixes the cell and matrix postfix and a dash when there is one. Base becomes A1-Base
        /// for postfix A1 and stays Base when the postfix is null or empty.
        /// </summary>
        private string GetFiducialNameWithPostFix(string partialname)
        {
            var cellPostfix = Parent?.GetCurrentCellAndMatrixPostfix();
            return string.IsNullOrEmpty(cellPostfix) switch
            {
                false => cellPostfix + "-" + partialname,
                _ => partialname
            };
        }

        /// <summary>
        /// Moves under the camera to the given fiducial: its offset is turned into a camera
        /// position and taken off st with SubtractOffset. A null fiducial means no move.
        /// </summary>
        private void MoveToOperatorFiducial(RunSettings runsettings, ITester tester,
            Velocity movspeed, BaseFiducial operatorfiducial, Position st)
        {
            if (operatorfiducial != null)
            {
                Position pos = CalculateCameraPositionWithOffset(operatorfiducial.RelativePositionOffset);
                Position gotopos = Position.SubtractOffset(st, pos);
                TesterServices.SafeGotoPosition(tester, runsettings, gotopos, movspeed);
            }
        }

        /// <summary>
        /// The PrepareFiducialCameraAndGoToStagePositionAsync
        /// </summary>
        /// <param name="indexedentry">The indexedentry<see cref="IndexedAutomationEntry"/></param>
        /// <param name="st">The st<see cref="Position"/></param>
        /// <param name="movSpeed">The movSpeed<see cref="Velocity"/></param>
        /// <param name="fiducial">The fiducial<see cref="BaseFiducial"/></param>
        /// <param name="tester">The tester<see cref="ITester"/></param>
        /// <param name="runsettings">The runsettings<see cref="RunSettings"/></param>
        /// <param name="skipexposure"></param>
        /// <returns>The <see cref="Task{ICameraServiceUi}"/></returns>
        private async Task<WELRORA.NuGet.CameraService.Common.ServiceUI.ICameraServiceUi> PrepareFiducialCameraAndGoToStagePositionAsync(
            IndexedAutomationEntry indexedentry, Position st,
            Velocity movSpeed, BaseFiducial fiducial, ITester tester,
            RunSettings runsettings, bool skipexposure)
        {
            // Returns the camera for the fiducial stage, or null. Null also signals a
            // cancellation, and by then the stage may already have moved. Order: apply exposure
            // and wait unless at the tool, move to the camera stage if needed, then go to the
            // fiducial.
            var camera = tester.CameraFromStagePosition(FiducialCameraPosition);
            if (camera != null)
            {
                // Callers pass EnableManualFiducial as skipexposure, so manual runs skip this
                // step; PerformManualOperatorFiducial applies ExposureParameters itself before the
                // dialog.
                if (!skipexposure &&
                    tester.ApplyCameraParameters(camera, fiducial.ExposureParameters, fiducial.FiducialImage, (fiducial as Fiducial)?.TheFiducialParameters))
                {
                    // The wait happens only when ApplyCameraParameters returns true and the stage
                    // is away from the tool.
                    if (!tester.IsAtToolPosition)
                    {
                        //No need to wait when the camera is the same as the tool
                        await Task.Delay(WaitForExposure).ConfigureAwait(false);
                        System.Diagnostics.Trace.WriteLine(
                            $"Applied fiducial exposure settings to camera with serial number {camera.GetSerialNumber()} and waited {WaitForExposure} [ms]");
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine(
                            $"Applied fiducial exposure settings to camera with serial number {camera.GetSerialNumber()}");
                    }
                }

                if (tester.CurrentStagePosition != FiducialCameraPosition)
                {
                    if (runsettings.CancelAutomation())
                    {
                        return null;
                    }
                    tester.ToStagePosition(st, FiducialCameraPosition, runsettings.SafeZHeight,
                        ProgrammedToolToCameraOffset, optimizeMuWhenMovingToCameraPosition: tester.OptimizeMuWhenMovingToCameraPosition);
                }

                if (runsettings.CancelAutomation())
                {
                    return null;
                }
                MoveToOperatorFiducial(runsettings, tester, movSpeed, fiducial, st);
                if (runsettings.CancelAutomation())
                {
                    return null;
                }
            }

            return camera;
        }

        /// <summary>
        /// The FindBaseFiducial
        /// </summary>
        /// <param name="tester">The tester<see cref="ITester"/></param>
        /// <param name="remoteErrorDisplay">The remoteErrorDisplay<see cref="IRemoteErrorDisplay"/></param>
        /// <param name="owner">The owner<see cref="Window"/></param>
        /// <param name="st">The st<see cref="Position"/></param>
        /// <param name="baseControl">The baseControl<see cref="UIElement"/></param>
        /// <param name="movSpeed">The movSpeed<see cref="Velocity"/></param>
        /// <param name="safeZheight">The safeZheight<see cref="double"/></param>
        /// <param name="indexedentry">The indexedentry<see cref="IndexedAutomationEntry"/></param>
        /// <returns>The <see cref="Task{Position}"/></returns>
        private async Task<Position> FindBaseFiducial(ITester tester, IRemoteErrorDisplay remoteErrorDisplay, Window owner, Position st,
            UIElement baseControl, Velocity movSpeed, double safeZheight, IndexedAutomationEntry indexedentry)
        {
            // Returns the corrected base position, or null when cancelled, not found or declined
            // by the operator. It has three modes: no camera (tool and joystick button), manual
            // camera (locator dialog), and the automatic camera search with a dialog fallback
            // after the last fiducial fails. UsedBaseFiducial records the fiducial that produced
            // the result.
            RunSettings runsettings = GetActiveRunSettings();
            Position posWithOffset = null;
            if (runsettings.CancelAutomation())
            {
                return null;
            }
            if (!UseCamera)
            {
                // Without a camera, the tool position read after the operator presses the joystick
                // test button is returned as it is; no offset is applied.
                if (!tester.IsAtToolPosition)
                {
                    tester.ToStagePosition(st, StagePosition.ToolPosition, runsettings.SafeZHeight);
                }
                TesterServices.WaitOnJoystickTestButton(tester, runsettings,
                    Name + @": " + Resources.Base_fiducial, true, runsettings.CancellationToken);
                UsedBaseFiducial = GetCurrentBaseOperatorFiducial();
                return tester.GetPosition();
            }

            if (EnableManualFiducial)
            {
                BaseFiducial operatorfiducial = GetCurrentBaseOperatorFiducial();
                if (operatorfiducial == null)
                {
                    throw new RunAutomationException("Manual fiducial under the camera cannot be performed. No operator fiducial available", AutomationApplicationErrors.BaseFiducialNotFound);
                }

                var camera = await PrepareFiducialCameraAndGoToStagePositionAsync(indexedentry, st, movSpeed, operatorfiducial,
                    tester, runsettings, EnableManualFiducial).ConfigureAwait(false);
                // When no camera exists for FiducialCameraPosition, nothing is tried and the
                // method ends with null.
                if (camera != null)
                {
                    // The offset is computed for the entry's calculated start at the current
                    // stage, which is the camera stage after the preparation above.
                    var toc = GetToolToCameraOffset(indexedentry);
                    var result = PerformManualOperatorFiducial(tester, remoteErrorDisplay, operatorfiducial,
                        GetFiducialNameWithPostFix("Base"), baseControl, owner);
                    // Only Confirm produces a position; any other dialog result returns null.
                    if (result == ENFiducialLocatorResult.Confirm)
                    {
                        Utils.ClearReportProgress();
                        Position currentPos = tester.GetPosition();
                        posWithOffset = CalculateBasePositionSimplified(currentPos, operatorfiducial.RelativePositionOffset, toc);

                        SetLogAutomationMessage($"Uncorrected start position: {st}");
                        SetLogAutomationMessage($"Corrected start position: {posWithOffset}");
                        UsedBaseFiducial = operatorfiducial;
                    }

                    return posWithOffset;
                }
            }
            else
            {
                // The automatic search needs at least one base fiducial.
                if (BaseFiducials == null || BaseFiducials.Count < 1)
                {
                    return null;
                }
                // cnt counts fiducials whose camera step succeeded. When cnt equals the count
                // minus 1, a miss falls back to the operator dialog instead of moving on.
                int cnt = 0;
                int nrfiducials = BaseFiducials.Count;
                // A sorted copy sets the trial order through FiducialOrderComparerDescending
                // without reordering BaseFiducials. The original index is looked up so that
                // SelectedBaseFiducial points into the real list.
                List<Fiducial> fiducials = new List<Fiducial>(BaseFiducials);
                fiducials.Sort(new FiducialOrderComparerDescending());
                foreach (Fiducial currentFiducial in fiducials)
                {
                    if (runsettings.CancelAutomation())
                    {
                        return null;
                    }

                    int fidOrder = BaseFiducials.IndexOf(currentFiducial);
                    if (fidOrder == -1)
                    {
                        break;
                    }

                    SelectedBaseFiducial = fidOrder;
                    var lengthconv = new FormatterLengthToUserPreference();
                    SetRunAutomationMessage("Performing base fiducial: '" + Name + @"'");
                    SetLogAutomationMessage(
                        $"Programmed fiducial offsets: X {lengthconv.Convert(currentFiducial.OffsetX, typeof(string), null, UnitLengthPreset.Culture)}, Y {lengthconv.Convert(currentFiducial.OffsetY, typeof(string), null, UnitLengthPreset.Culture)}{UnitLengthPreset.UnitInBrackets}");

                    System.Diagnostics.Trace.WriteLine($"Relative position offset: {currentFiducial.RelativePositionOffset}");
                    var camera = await PrepareFiducialCameraAndGoToStagePositionAsync(indexedentry, st,
                        movSpeed, currentFiducial, tester, runsettings, EnableManualFiducial).ConfigureAwait(false);
                    // The search runs only when the camera exists and the stage actually reached
                    // the fiducial camera position; otherwise the next fiducial is tried and cnt
                    // is not increased.
                    if (camera != null && tester.CurrentStagePosition == FiducialCameraPosition)
                    {
                        // The camera's focus settings are saved and restored on every exit,
                        // including the early returns, so an override from one fiducial does not
                        // stay on the camera.
                        FocusFindingModel initialFocusSettings = tester.CameraFocusService.GetFocusSettings(camera.GetSerialNumber());
                        if (currentFiducial.OverruleFocusSettings)
                        {
                            tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), currentFiducial.FocusFindingModel);
                        }
                        try
                        {
                            if (runsettings.CancelAutomation())
                            {
                                tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                                return null;
                            }

                            var toc = GetToolToCameraOffset(indexedentry);
                            var rbp = currentFiducial.RelativePositionOffset;
                            if (rbp == null)
                            {
                                throw new RunAutomationException("Relative base position is not set. Fiducial is not correct.", AutomationApplicationErrors.RelativeBasePositionNotSet);
                            }

                            // The loop repeats until a branch sets findfiducial. A find, a miss
                            // with fiducials left, or any fallback outcome other than
                            // ConfirmVerify ends it; ConfirmVerify runs the camera search again.
                            bool findfiducial = false;
                            do
                            {
                                findfiducial = false;
                                var result = (await FindFiducialExtendedFieldOfViewAsync(tester, FiducialCameraPosition, currentFiducial, UseCameraAutoFocusForBase).ConfigureAwait(false)).Item1;
                                if (result.IsFiducialFound)
                                {
                                    Utils.ClearReportProgress();
                                    SetLogAutomationMessage(
                                        $"Offset to fiducial = ({lengthconv.Convert(result.OffsetX, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.UnitInBrackets}, {lengthconv.Convert(result.OffsetY, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.UnitInBrackets})");
                                    // The fiducial is reached by moving by the negated offset. A
                                    // tester without IMoveXY ends the search with null after the
                                    // focus settings are restored.
                                    if (tester is IMoveXY tester1)
                                    {
                                        tester1.MoveXY(-result.OffsetX, -result.OffsetY);
                                    }
                                    else
                                    {
                                        tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                                        return null;
                                    }

                                    Position currentPos = tester.GetPosition();
                                    // The tool-referenced base follows from the stage position
                                    // reached, the fiducial's relative offset and the
                                    // tool-to-camera offset.
                                    posWithOffset = CalculateBasePositionSimplified(currentPos, rbp, toc);

                                    SetLogAutomationMessage($"Uncorrected start position: {st}");
                                    SetLogAutomationMessage($"Corrected start position: {posWithOffset}");
                                    UsedBaseFiducial = currentFiducial;
                                    findfiducial = true;
                                }
                                else
                                {
                                    if (runsettings.CancelAutomation())
                                    {
                                        tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                                        return null;
                                    }

                                    // A miss with fiducials left ends this loop with posWithOffset
                                    // null, so the next fiducial is tried.
                                    if (cnt < (nrfiducials - 1))
                                    {
                                        findfiducial = true;
                                    }
                                    else
                                    {
                                        // Last fiducial and still nothing: fall back to the
                                        // operator dialog. It uses the base operator fiducial when
                                        // that has an image, otherwise the selected base fiducial.
                                        if (posWithOffset == null)
                                        {
                                            findfiducial = true;
                                            try
                                            {
                                                BaseFiducial bf = GetCurrentBaseOperatorFiducial();
                                                if (bf?.FiducialImage == null)
                                                {
                                                    bf = GetCurrentBaseFiducial();
                                                }

                                                MoveToOperatorFiducial(runsettings, tester, movSpeed, bf, st);

                                                var res2 = PerformManualOperatorFiducial(tester,
                                                    remoteErrorDisplay, bf, GetFiducialNameWithPostFix("Base"),
                                                    baseControl, owner);
                                                // Cancel ends the search with null.
                                                if (res2 == ENFiducialLocatorResult.Cancel)
                                                {
                                                    findfiducial = true;
                                                    posWithOffset = null;
                                                }
                                                else if (res2 == ENFiducialLocatorResult.ConfirmVerify)
                                                {
                                                    // continue inside a do-while jumps to the condition;
                                                    // findfiducial is false, so the automatic search
                                                    // runs again.
                                                    findfiducial = false;
                                                    continue;
                                                }
                                                else if (res2 == ENFiducialLocatorResult.Confirm)
                                                {
                                                    Utils.ClearReportProgress();
                                                    Position currentPos = tester.GetPosition();
                                                    posWithOffset = CalculateBasePositionSimplified(currentPos, bf.RelativePositionOffset, toc);

                                                    SetLogAutomationMessage($"Uncorrected start position: {st}");
                                                    SetLogAutomationMessage($"Corrected start position: {posWithOffset}");
                                                    UsedBaseFiducial = bf;
                                                    findfiducial = true;
                                                }
                                            }
                                            catch (Exception exception)
                                            {
                                                // An exception in the fallback is reported, and
                                                // since findfiducial is already true the search ends
                                                // with null.
                                                Utils.HandleException(exception, false);
                                            }
                                        }
                                    }
                                }
                            } while (findfiducial == false);
                        }
                        finally
                        {
                            tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                        }

                        // The first fiducial that yields a position ends the trial; the rest are
                        // not tried.
                        if (posWithOffset != null)
                        {
                            break;
                        }

                        cnt++;
                    }
                }
            }

            return posWithOffset;
        }

        private ENFiducialLocatorResult PerformManualOperatorFiducial(ITester tester,
            IRemoteErrorDisplay remoteErrorDisplay, BaseFiducial fiducial, string partialname, UIElement baseControl, Window owner)
        {
            // Shows the fiducial locator dialog modally on the UI thread and returns its result.
            // Wait comes back when the dialog could not be shown or threw. The online report state
            // is turned off around it, and the joystick, machine-not-busy and monitor-hidden
            // wrappers nest around the dialog.
            ENFiducialLocatorResult result = ENFiducialLocatorResult.Wait;
            var runSettings = GetActiveRunSettings();
            
            runSettings.CheckReportOnlineState(false);

            tester.WrapAroundEnabledJoyStick(() =>
            {
                TesterServices.WrapAroundMachineNotBusy(tester, () =>
                {
                    runSettings.WrapAroundFiducialMonitorNotShown(tester, () =>
                    {
                        baseControl.Invoke(() =>
                        {
                            try
                            {
                                // In automatic mode this call is a fallback, so a FiducialNotFound
                                // RunAutomationException naming the fiducial goes to
                                // HandleException before the dialog opens.
                                if (!EnableManualFiducial)
                                    Utils.HandleException(
                                        new RunAutomationException(
                                            string.Format("Manually locate {0}", fiducial.FiducialName),
                                            AutomationApplicationErrors.FiducialNotFound), false);

                                var camera = tester.CameraFromStagePosition(FiducialCameraPosition);
                                // Exposure is applied without image or recognition parameters.
                                // Because this runs inside Invoke, the delay blocks the UI thread
                                // for WaitForExposure milliseconds.
                                if (camera != null && fiducial.ExposureParameters != null && tester.ApplyCameraParameters(camera, fiducial.ExposureParameters,
                                        null, null))
                                {
                                    Task.Delay(WaitForExposure).GetAwaiter().GetResult();
                                    System.Diagnostics.Trace.WriteLine(
                                        $@"Applied fiducial exposure settings to camera with serial number {camera.GetSerialNumber()} and waited for {WaitForExposure} [ms]");
                                }

                                // The camera control gets a rights evaluator that allows nothing,
                                // and is told whether the fiducial is an automatic Fiducial.
                                var viewBase = tester.GetUserControlCameraAndFiducialRecognitionParameters(
                                    UserRightsEvaluatorSimple.Create_UserRightsEvaluatorNothingAllowed(owner),
                                    null, fiducial is Fiducial, false);
                                var viewModel =
                                    new ViewModelFiducialLocator(fiducial, tester, viewBase,
                                        Name);
                                ViewWindowFiducialLocator viewWindow = null;

                                try
                                {
                                    // Setting Owner can throw InvalidOperationException, so the
                                    // window is retried with the main window as owner and finally
                                    // with no owner, centred on the screen.
                                    viewWindow = new ViewWindowFiducialLocator
                                    {
                                        DataContext = viewModel,
                                        Owner = owner,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    };
                                }
                                catch (System.InvalidOperationException ioe)
                                {
                                    Utils.HandleExpectedException(ioe, displayMessageToUser:false);
                                    try
                                    {
                                        viewWindow = new ViewWindowFiducialLocator
                                        {
                                            DataContext = viewModel,
                                            Owner = GenericRunSettings.MainWindow,
                                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        };

                                    }
                                    catch (System.InvalidOperationException ioe2)
                                    {
                                        Utils.HandleExpectedException(ioe2, displayMessageToUser: false);
                                        viewWindow = new ViewWindowFiducialLocator
                                        {
                                            DataContext = viewModel,
                                            WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                        };
                                    }
                                }

                                viewWindow?.ShowDialog();

                                // The view model holds the operator's choice once the modal dialog
                                // has closed.
                                result = viewModel.GetLocatorresult();
                            }
                            catch (Exception exception)
                            {
                                Utils.HandleException(exception, false);
                            }

                        });
                    });
                });
            });
            
            runSettings.CheckReportOnlineState(true);

            return result;
        }

        /// <summary>
        /// Base position = measured + (relative offset − tool-to-camera offset) per axis, with p
        /// set to 0. Example: measured x 0.100, rbp x 0.020 and toc x 0.050 give 0.070.
        /// </summary>
        private Position CalculateBasePositionSimplified(
            Position fpo, Position rbp, BasePELVILIAVector toc)
        {
            Position basePosition = new Position()
            {
                x = fpo.x + (rbp.x - toc.x),
                y = fpo.y + (rbp.y - toc.y),
                z = fpo.z + (rbp.z - toc.z),
                p = 0.0
            };
            return basePosition;
        }

        /// <summary>
        /// The FindRotationalFiducialAsync
        /// </summary>
        /// <param name="tester">The tester<see cref="ITester"/></param>
        /// <param name="remoteErrorDisplay">The remoteErrorDisplay<see cref="IRemoteErrorDisplay"/></param>
        /// <param name="owner">The owner<see cref="Window"/></param>
        /// <param name="foundToolPos">The foundToolPos<see cref="Position"/></param>
        /// <param name="baseControl">The baseControl<see cref="UIElement"/></param>
        /// <param name="movSpeed">The movSpeed<see cref="Velocity"/></param>
        /// <param name="safeZheight">The safeZheight<see cref="double"/></param>
        /// <param name="indexedentry">The indexedentry<see cref="IndexedAutomationEntry"/></param>
        /// <returns>The <see cref="Task{ReferenceVector}"/></returns>
        public Task<ReferenceVector> FindRotationalFiducialAsync(ITester tester, IRemoteErrorDisplay remoteErrorDisplay, Window owner, Position foundToolPos, UIElement baseControl,
            Velocity movSpeed, double safeZheight,
            IndexedAutomationEntry indexedentry)
        {
            // This function is called by a wrap around function
            if (!UseCamera)
            {
                // Without a camera, the joystick-based reference runs on a thread-pool task;
                // otherwise the camera routine runs.
                return Task.Run(() => ManualRotationalReference(tester, foundToolPos, safeZheight));
            }

            return CameraRotationalReferenceAsync(tester, remoteErrorDisplay, owner, foundToolPos, movSpeed, safeZheight, baseControl);
        }

        /// <summary>
        /// Adds the rotational offset to pos. When this fiducial already has a valid result, the
        /// offset is first rotated through its RotationCorrection. Example without a valid result:
        /// pos (10, 5) and rot (2, 0) give (12, 5).
        /// </summary>
        private Position CalculateRotationalPosition(Position pos, Position rot)
        {
            var fidPos = FindFiducial();
            if (fidPos == null || !fidPos.FiducialOk)
                return Position.Add(pos, rot);
            Position offsetPos = fidPos.RotationCorrection.CalculateOriginalToFiducialPosition(rot, true);
            return Position.Add(pos, offsetPos);
        }

        /// <summary>
        /// Joystick variant: flies to where the rotational operator fiducial should be and waits
        /// for the test button. It then builds a ReferenceVector from the programmed offset and the
        /// measured displacement from the base. Returns null when no offset is known, on cancel, or
        /// when Verify fails; on success the tool flies back to the base.
        /// </summary>
        private ReferenceVector ManualRotationalReference(ITester tester, Position foundToolPos, double safeZHeight)
        {
            RunSettings runsettings = GetActiveRunSettings();
            ReferenceVector returnRefVector = null;
            Position posToFind = new Position(foundToolPos);
            BaseFiducial rotationalOperatorFiducial = GetCurrentRotationalOperatorFiducial();

            // An operator fiducial without an offset gets PositionForRotationalCorrection; the
            // selected fiducial is then read again for its offset.
            if (rotationalOperatorFiducial != null && rotationalOperatorFiducial.RelativePositionOffset == null)
                rotationalOperatorFiducial.RelativePositionOffset = PositionForRotationalCorrection;

            Position relativePositionOffset = GetCurrentRotationalOperatorFiducial()?.RelativePositionOffset;

            if (relativePositionOffset != null)
            {
                if (runsettings.CancelAutomation())
                {
                    return null;
                }
                Position pos1 = CalculateRotationalPosition(posToFind, relativePositionOffset);
                tester.GotoPositionWithFlyHeight(pos1, safeZHeight, null);

                if (runsettings.CancelAutomation())
                {
                    return null;
                }
                TesterServices.WaitOnJoystickTestButton(tester, runsettings, Name + @": " + Resources.Rotational_fiducial, true, runsettings.CancellationToken);

                if (runsettings.CancelAutomation())
                {
                    return null;
                }
                Position pos2 = tester.GetPosition();
                // Measured vector from the found base to where the operator stopped, with p fixed
                // at 0. Example: base (10, 5) and stop (12.02, 5.1) give (2.02, 0.1), compared
                // with a programmed (2, 0).
                BaseXYZPVector diff = new BaseXYZPVector()
                {
                    x = pos2.x - posToFind.x,
                    y = pos2.y - posToFind.y,
                    z = pos2.z - posToFind.z,
                    p = 0
                };

                returnRefVector = new ReferenceVector(relativePositionOffset, diff);

                if (returnRefVector != null)
                {
                    // Calculate runs before Verify, as it does at every construction of a
                    // ReferenceVector in this class.
                    returnRefVector.Calculate();
                    if (returnRefVector.Verify(Tolerance, out double tol) == false)
                    {
                        System.Diagnostics.Trace.WriteLine($"Current tolerance for rotational fiducial is {tol}");
                        return null;
                    }
                }

                if (runsettings.CancelAutomation())
                {
                    return null;
                }
                // Returns the tool to the base position; a failed verification returns earlier and
                // leaves the tool at the rotational point.
                tester.GotoPositionWithFlyHeight(foundToolPos, safeZHeight, null);
            }

            return returnRefVector;
        }

#pragma warning disable S3776 // The method is long, but if its split it becomes unpredictable, keep it for the time being
        /// <summary>
        /// Camera variant. Manual mode compares the operator-corrected vector from the base to the
        /// rotational operator fiducial with the programmed one. Automatic mode searches each
        /// rotational fiducial in sorted order, and the last one can fall back to the dialog. Every
        /// ReferenceVector returned has passed Verify, and the focus settings are restored on exit.
        /// </summary>
        private async Task<ReferenceVector> CameraRotationalReferenceAsync(ITester tester, IRemoteErrorDisplay remoteErrorDisplay, Window owner, Position foundToolPos,
            Velocity movSpeed, double safeZheight, UIElement baseControl)
#pragma warning restore S3776 // Cognitive Complexity of methods should not be too high
        {
            Position cp = null;
            ReferenceVector refVector = null;
            var runsettings = GetActiveRunSettings();

            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (EnableManualFiducial)
            {
                BaseFiducial aFiducial = GetCurrentRotationalOperatorFiducial();
                if (aFiducial == null)
                {
                    throw new RunAutomationException("Manual rotationa; fiducial under the camera cannot be performed. No rotational operator fiducial available", AutomationApplicationErrors.RotationalFiducialNotFound);
                }

                // ReSharper disable once UnusedVariable
                var camera = tester.CameraFromStagePosition(FiducialCameraPosition);
                if (camera != null)
                {
                    // z correction of the base: the programmed offset z minus the current offset z
                    // is taken off. Example: programmed 0.010 and current 0.012 give diffz -0.002,
                    // which raises z by 0.002.
                    double diffz = ProgrammedToolToCameraOffset.z - GetToolToCameraOffset(foundToolPos).z;
                    Position foundToolPosZCorrected = new Position(foundToolPos) { z = foundToolPos.z - diffz };
                    BaseFiducial operatorfiducial = GetCurrentBaseOperatorFiducial();
                    Position cpoperr = CalculateCameraPositionWithOffset(operatorfiducial.RelativePositionOffset);
                    Position cpaFiducial = CalculateCameraPositionWithOffset(aFiducial.RelativePositionOffset);
                    // Programmed vector from the base operator fiducial to the rotational one in
                    // camera coordinates; only x and y are set.
                    BaseXYZPVector basecp =
                        new BaseXYZPVector() { x = cpaFiducial.x - cpoperr.x, y = cpaFiducial.y - cpoperr.y };
                    MoveToOperatorFiducial(runsettings, tester, movSpeed, aFiducial, foundToolPosZCorrected);
                    // Stage position before the dialog; the operator's jog inside the dialog is
                    // measured against it.
                    Position mvp = tester.GetPosition();
                    var locResult = PerformManualOperatorFiducial(tester, remoteErrorDisplay, aFiducial, GetFiducialNameWithPostFix("Rotational"),
                        baseControl, owner);
                    // Cancel gives null, and any result other than Confirm also leaves refVector
                    // null.
                    if (locResult == ENFiducialLocatorResult.Cancel)
                    {
                        refVector = null;
                    }
                    else if (locResult == ENFiducialLocatorResult.Confirm)
                    {
                        Utils.ClearReportProgress();
                        Position mvp1 = tester.GetPosition();
                        // The operator's jog is added to the rotational camera position, which
                        // gives the measured vector compared with basecp.
                        double diffx = mvp1.x - mvp.x;
                        double diffy = mvp1.y - mvp.y;
                        double diffp = mvp1.p - mvp.p;

                        // Calculate new camerapos as well as diff.
                        cpaFiducial.x += diffx;
                        cpaFiducial.y += diffy;
                        cpaFiducial.p += diffp;
                        BaseXYZPVector correctedcp = new BaseXYZPVector() { x = cpaFiducial.x - cpoperr.x, y = cpaFiducial.y - cpoperr.y };
                        refVector = new ReferenceVector(correctedcp, basecp);
                        refVector.Calculate();
                        if (refVector.Verify(Tolerance, out double tolerance) == false)
                        {
                            return null;
                        }

                        return refVector;
                    }
                }
                
            }
            else
            {
                var camera = tester.CameraFromStagePosition(FiducialCameraPosition);
                if (camera != null)
                {
                    var lengthConv = new FormatterLengthToUserPreference();

                    // Determine position
                    Position basePos = CalculateBaseCameraPositionWithOffset();

                    // cnt and nrfiducials follow the base-search rule: a miss ends its loop unless
                    // it is the last fiducial tried, where the operator fallback runs.
                    int cnt = 0;
                    int nrfiducials = RotationalFiducials.Count;
                    // Trial order comes from a sorted copy. The original index becomes
                    // SelectedRotationalFiducial, so CalculateRotationalCameraPositionWithOffset
                    // reads the fiducial being tried.
                    List<Fiducial> fiducials = new List<Fiducial>(RotationalFiducials);
                    fiducials.Sort(new FiducialOrderComparerDescending());
                    List<BaseFiducial> operatorfiducials = new List<BaseFiducial>(RotationalOperatorFiducials);
                    operatorfiducials.Sort(new FiducialOrderComparerDescending());
                    ((IResetRelativePositions)tester).ResetRelativePositions();

                    // Change focus settings
                    FocusFindingModel initialFocusSettings = tester.CameraFocusService.GetFocusSettings(camera.GetSerialNumber());
                    // The focus settings saved above are restored in the finally and before each
                    // early return.
                    try
                    {
                        foreach (Fiducial currentFiducial in fiducials)
                        {
                            if (runsettings.CancelAutomation())
                            {
                                return null;
                            }
                            // A focus override from one fiducial stays on the camera for later
                            // fiducials unless they override it again; the finally restores the
                            // original at the end.
                            if (currentFiducial.OverruleFocusSettings)
                            {
                                tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), currentFiducial.FocusFindingModel);
                            }
                            SetRunAutomationMessage("Performing rotational fiducial '" + Name + @"'");
                            int fidOrder = RotationalFiducials.IndexOf(currentFiducial);
                            if (fidOrder == -1)
                            {
                                break;
                            }

                            SelectedRotationalFiducial = fidOrder;

                            // Applies this fiducial's exposure and recognition parameters; the
                            // wait is skipped at the tool position.
                            if (tester.ApplyCameraParameters(camera, currentFiducial.ExposureParameters,
                                    currentFiducial.FiducialImage, currentFiducial.TheFiducialParameters))
                            {
                                if (!tester.IsAtToolPosition)
                                {
                                    //No need to wait when the camera is the same as the tool
                                    await Task.Delay(WaitForExposure).ConfigureAwait(false);
                                    System.Diagnostics.Trace.WriteLine(
                                        $"Applied fiducial exposure settings to camera with serial number {camera.GetSerialNumber()} and waited {WaitForExposure} [ms]");
                                }
                                else
                                {
                                    System.Diagnostics.Trace.WriteLine(
                                        $"Applied fiducial exposure settings to camera with serial number {camera.GetSerialNumber()}");
                                }
                            }

                            bool findfducial = false;
                            // Camera position of the fiducial just selected. A fiducial without an
                            // offset is skipped without a search and counted in cnt.
                            Position posWithOffset = CalculateRotationalCameraPositionWithOffset();
                            if (posWithOffset != null)
                            {

                                do
                                {
                                    if (runsettings.CancelAutomation())
                                    {
                                        tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                                        return null;
                                    }
                                    // Recomputed on each pass, with the same z correction as the
                                    // manual branch.
                                    double diffZ = ProgrammedToolToCameraOffset.z -
                                                        GetToolToCameraOffset(foundToolPos).z;
                                    Position foundToolPosZCorrected = new Position(foundToolPos) { z = foundToolPos.z - diffZ };
                                    // From the tool, this moves to the camera stage and the
                                    // fiducial but leaves cp null. The pass then ends without a
                                    // search, and the next pass, if the stage is then away from
                                    // the tool, sets cp and searches.
                                    if (tester.IsAtToolPosition)
                                    {
                                        if (runsettings.CancelAutomation())
                                        {
                                            tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                                            return null;
                                        }
                                        //Go to the position starting from the programmed dosem position
                                        tester.ToStagePosition(foundToolPosZCorrected, FiducialCameraPosition, runsettings.SafeZHeight,
                                            ProgrammedToolToCameraOffset, optimizeMuWhenMovingToCameraPosition: tester.OptimizeMuWhenMovingToCameraPosition);
                                        MoveToOperatorFiducial(runsettings, tester, movSpeed,
                                            currentFiducial, foundToolPosZCorrected);
                                        if (runsettings.CancelAutomation())
                                        {
                                            tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                                            return null;
                                        }
                                    }
                                    else
                                    {
                                        if (runsettings.CancelAutomation())
                                        {
                                            tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                                            return null;
                                        }
                                        // Target = corrected base minus the fiducial's camera
                                        // position, through Position.Subtract.
                                        cp = Position.Subtract(foundToolPosZCorrected, posWithOffset);
                                        TesterServices.SafeGotoPosition(tester, runsettings,
                                            cp, movSpeed);

                                        if (runsettings.CancelAutomation())
                                        {
                                            tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                                            return null;
                                        }
                                    }

                                    if (cp != null)
                                    {
                                        // baseVector is the programmed vector from base to
                                        // rotational fiducial in camera coordinates.
                                        Position baseRot = posWithOffset;
                                        if (basePos != null && baseRot != null)
                                        {
                                            if (runsettings.CancelAutomation())
                                            {
                                                tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                                                return null;
                                            }
                                            BaseXYVector baseVector = new BaseXYVector()
                                            {
                                                x = baseRot.x - basePos.x,
                                                y = baseRot.y - basePos.y
                                            };

                                            var findFiducialResult = await FindFiducialExtendedFieldOfViewAsync(tester, FiducialCameraPosition, currentFiducial, UseCameraAutoFocusForRotation).ConfigureAwait(false);
                                            var result = findFiducialResult.Item1;
                                            var targetOffset = findFiducialResult.Item2;
                                            if (result.IsFiducialFound)
                                            {
                                                if (runsettings.CancelAutomation())
                                                {
                                                    tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                                                    return null;
                                                }
                                                Utils.ClearReportProgress();
                                                // bp shifts the base camera position by the
                                                // field-of-view step at which the fiducial was
                                                // found, and rp shifts the rotational position by
                                                // the measured offset. rotVector = rp − bp is the
                                                // measured counterpart of baseVector.
                                                Position bp = new Position
                                                {
                                                    x = basePos.x - targetOffset.x,
                                                    y = basePos.y - targetOffset.y,
                                                    z = basePos.z,
                                                    p = basePos.p
                                                };
                                                Position rp = new Position
                                                {
                                                    x = baseRot.x - result.OffsetX,
                                                    y = baseRot.y - result.OffsetY,
                                                    z = cp.z,
                                                    p = cp.p
                                                };
                                                BaseXYZPVector rotVector = new BaseXYZPVector()
                                                    { x = rp.x - bp.x, y = rp.y - bp.y };

                                                SetLogAutomationMessage(
                                                    $"Rotational offset = ({lengthConv.Convert(result.OffsetX, typeof(string), null, UnitLengthPreset.Culture)},{lengthConv.Convert(result.OffsetY, typeof(string), null, UnitLengthPreset.Culture)})");
                                                SetLogAutomationMessage(
                                                    $"Base vector : {baseVector}, corrected vector {rotVector}");

                                                refVector = new ReferenceVector(rotVector, baseVector);
                                                if (refVector != null)
                                                {
                                                    refVector.Calculate();
                                                    // A failed verification returns null at once; the
                                                    // finally still restores focus.
                                                    if (refVector.Verify(Tolerance, out double currentTolerance) == false)
                                                    {
                                                        return null;
                                                    }
                                                }

                                                findfducial = true;
                                            }
                                            else
                                            {
                                                // A miss with fiducials left ends this loop, so the
                                                // next fiducial is tried.
                                                if (cnt < (nrfiducials - 1))
                                                {
                                                    findfducial = true;
                                                }
                                                else
                                                {
                                                    if (runsettings.CancelAutomation())
                                                    {
                                                        tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                                                        return null;
                                                    }

                                                    // Last fiducial and no vector: operator fallback.
                                                    // Its vector runs from the base fiducial actually
                                                    // used (UsedBaseFiducial) to the rotational operator
                                                    // fiducial when that has an image, otherwise to the
                                                    // selected rotational fiducial.
                                                    if (refVector == null)
                                                    {
                                                        if (runsettings.CancelAutomation())
                                                        {
                                                            tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                                                            return null;
                                                        }
                                                        try
                                                        {
                                                            Position cpowf = CalculateCameraPositionWithOffset(UsedBaseFiducial.RelativePositionOffset);
                                                            BaseFiducial af = GetCurrentRotationalOperatorFiducial();
                                                            if (af?.FiducialImage == null)
                                                            {
                                                                af = GetCurrentRotationalFiducial();
                                                            }

                                                            posWithOffset = CalculateCameraPositionWithOffset(af.RelativePositionOffset);
                                                            BaseXYZPVector baCorrected = new BaseXYZPVector()
                                                                { x = posWithOffset.x - cpowf.x, y = posWithOffset.y - cpowf.y };
                                                            MoveToOperatorFiducial(runsettings, tester, movSpeed,
                                                                af, foundToolPosZCorrected);
                                                            Position currentPos = tester.GetPosition();
                                                            var locResult = PerformManualOperatorFiducial(tester,
                                                                remoteErrorDisplay, af,
                                                                GetFiducialNameWithPostFix("Rotational"), baseControl, owner);
                                                            if (locResult == ENFiducialLocatorResult.Cancel)
                                                            {
                                                                findfducial = true;
                                                                refVector = null;
                                                            }
                                                            else if (locResult == ENFiducialLocatorResult.ConfirmVerify)
                                                            {
                                                                //This shows the first correction, the second time the accept level is extended
                                                                Position mp = tester.GetPosition();
                                                                // The operator's jog shifts posWithOffset, and
                                                                // continue reruns the pass: it moves to the shifted
                                                                // position and searches with the camera again.
                                                                result.OffsetX = mp.x - currentPos.x;
                                                                result.OffsetY = mp.y - currentPos.y;
                                                                result.OffsetP = mp.p - currentPos.p;
                                                                posWithOffset.x += result.OffsetX;
                                                                posWithOffset.y += result.OffsetY;
                                                                posWithOffset.p += result.OffsetP;
                                                                continue;
                                                            }
                                                            else if (locResult == ENFiducialLocatorResult.Confirm)
                                                            {
                                                                Utils.ClearReportProgress();
                                                                Position mp = tester.GetPosition();
                                                                // Confirm: the jog corrects the rotational position,
                                                                // and the vector to cpowf is verified against
                                                                // baCorrected.
                                                                result.OffsetX = mp.x - currentPos.x;
                                                                result.OffsetY = mp.y - currentPos.y;
                                                                result.OffsetP = mp.p - currentPos.p;
                                                                posWithOffset.x += result.OffsetX;
                                                                posWithOffset.y += result.OffsetY;
                                                                posWithOffset.p += result.OffsetP;
                                                                BaseXYZPVector rotVector =
                                                                    new BaseXYZPVector()
                                                                    {
                                                                        x = posWithOffset.x - cpowf.x,
                                                                        y = posWithOffset.y - cpowf.y
                                                                    };

                                                                refVector = new ReferenceVector(rotVector, baCorrected);
                                                                if (refVector != null)
                                                                {
                                                                    refVector.Calculate();
                                                                    if (refVector.Verify(Tolerance, out double t) == false)
                                                                    {
                                                                        return null;
                                                                    }
                                                                }

                                                                findfducial = true;
                                                            }
                                                        }
                                                        catch (Exception exception)
                                                        {
                                                            // An exception in the fallback is reported;
                                                            // findfducial stays false, so the pass repeats.
                                                            Utils.HandleException(exception, false);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                } while (findfducial == false);
                                // The first fiducial that produces a vector ends the loop.
                                if (refVector != null)
                                {
                                    break;
                                }

                                cnt++;
                            }
                        }
                    }
                    finally
                    {
                        tester.CameraFocusService.SetFocusSettings(camera.GetSerialNumber(), initialFocusSettings);
                    }
                }
            }

            return refVector;
        }

        /// <summary>
        /// The VerifyBaseOperatorFiducials
        /// </summary>
        public void VerifyBaseOperatorFiducials()
        {
            // Makes sure one operator fiducial exists and selects it. With an empty list, the new
            // item is numbered 1 and the index becomes 0.
            if (BaseOperatorFiducials.Count == 0)
            {
                var no = new BaseFiducial(Resources.Base_Operator_Fiducial_Name, BaseOperatorFiducials.Count + 1);
                BaseOperatorFiducials.Add(no);
                SelectedBaseOperatorFiducial = BaseOperatorFiducials.Count - 1;
            }
        }

        /// <summary>
        /// The VerifyRotationalOperatorFiducials
        /// </summary>
        public void VerifyRotationalOperatorFiducials()
        {
            // Same as the base version, and the new fiducial's offset is also seeded from
            // PositionForRotationalCorrection when that is set.
            if (RotationalOperatorFiducials.Count == 0)
            {
                var no = new BaseFiducial(Resources.Rotational_Operator_Fiducial_Name, RotationalOperatorFiducials.Count + 1);
                RotationalOperatorFiducials.Add(no);
                if (PositionForRotationalCorrection != null)
                {
                    no.RelativePositionOffset = PositionForRotationalCorrection;
                }

                SelectedRotationalOperatorFiducial = RotationalOperatorFiducials.Count - 1;
            }
        }

        /// <summary>
        /// Takes pictures and asks the tester for the fiducial offset, retrying up to
        /// MaxNrOfRetriesToFindFiducial times on ImageProcessingException; a FindFiducialException
        /// stops the retries. Any failure yields not found with the last expected exception
        /// attached. Cancellation throws OperatorCancelRequested, and a cancel seen afterwards
        /// forces not found.
        /// </summary>
        private async Task<FindFiducialResult> FindFiducialAsync(ITester tester, StagePosition fiducialCameraPosition, bool autofocus, FocusFindingModel focusFindingModel)
        {
            var result = new FindFiducialResult();
            var runSettings = GetActiveRunSettings();
            Exception latestException = null;
            try
            {
                var cam = tester.CameraFromStagePosition(fiducialCameraPosition);
                if (cam != null)
                {
                    try
                    {
                        SetRunAutomationMessage(
                            string.Format("Fiducial under camera {0}. Loading and checking fiducial: '{1}'",
                                fiducialCameraPosition, Name));

                        if (runSettings.CancelAutomation())
                        {
                            return result;
                        }

                        // The default (0, 0) never reaches the result, because offsets are copied
                        // only when IsFiducialFound is set.
                        Tuple<double, double> xyOffsets = new Tuple<double, double>(0, 0);
                        try
                        {
                            // With a setting of 0, the loop never runs and the result stays not
                            // found, with no exception attached.
                            for (int c = 0; c < AutomationModel.Properties.Settings.Default.MaxNrOfRetriesToFindFiducial; c++)
                            {
                                try
                                {
                                    xyOffsets = await tester.TakePictureGetOffsetOfFiducialInInMetersAsync(runSettings.CancellationToken, cam, 
                                        focusFindingModel, autofocus).ConfigureAwait(false);
                                    result.IsFiducialFound = true;
                                    break;
                                }
                                catch (ImageProcessingException ipe)
                                {
                                    Utils.HandleExpectedException(ipe, displayMessageToUser: false);
                                    latestException = ipe;
                                }
                            }
                        }
                        catch (FindFiducialException ffe)
                        {
                            Utils.HandleExpectedException(ffe, displayMessageToUser: false);
                            latestException = ffe;
                        }
                        catch (OperationCanceledException oce)
                        {
                            throw new RunAutomationException("The operation has been canceled manually",
                                AutomationApplicationErrors.OperatorCancelRequested, oce);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }

                        if (result.IsFiducialFound)
                        {
                            result.OffsetX = xyOffsets.Item1;
                            result.OffsetY = xyOffsets.Item2;
                        }
                        else
                        {
                            result.Exception = latestException;
                        }
                    }
                    catch (Exception exception)
                    {
                        Utils.HandleException(exception, false);
                    }

                    if (runSettings.CancelAutomation())
                    {
                        result.IsFiducialFound = false;
                        return result;
                    }
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }

            return result;
        }

        /// <summary>
        /// Shape-model path, used when the fiducial has no FiducialImage: optional autofocus, one
        /// picture, analysis with the fiducial's parameters, then pixel offsets turned into
        /// distances.
        /// </summary>
        public async Task<FindFiducialResult> FindHalconFiducialAsync(ITester tester, Fiducial fiducial, StagePosition fiducialCameraPosition, bool autofocus)
        {
            var result = new FindFiducialResult();
            RunSettings runSettings = GetActiveRunSettings();
            try
            {
                if (runSettings.CancelAutomation())
                {
                    return result;
                }

                var cam = tester.CameraFromStagePosition(fiducialCameraPosition);
                if (cam != null && runSettings.ImageProcessingService != null)
                {
                    // The run's shape-model dictionary is placed in the shared singleton before
                    // analysis, and its values are emptied after each analysis.
                    if (runSettings.ShapeModelDictionary != null)
                        ShapeModelDictionarySingleton.Instance.ShapeModelDictionary = runSettings.ShapeModelDictionary;

                    SetRunAutomationMessage(string.Format(
                        "Fiducial under camera {0} with Halcon. Loading and checking fiducial: '{1}'", fiducialCameraPosition,
                        Name));
                    if (autofocus)
                    {
                        try
                        {
                            var findFocusSettings = tester.CameraFocusService.GetFocusSettings(cam.GetSerialNumber());
                            // The focus search uses the fiducial's own model when it overrides the
                            // camera settings, and the camera's model otherwise.
                            var focusFindingModel = fiducial.OverruleFocusSettings ? fiducial.FocusFindingModel : findFocusSettings;
                            await tester.FindFocusUnconditionallyAsync(cam, runSettings.CancellationToken, focusFindingModel).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException oce)
                        {
                            throw new RunAutomationException("The operation has been canceled manually", AutomationApplicationErrors.OperatorCancelRequested, oce);
                        }
                    }

                    var (pictureTaken, imagepath, pixelSizeWidth, pixelSizeHeight) = await MakeHalconPictureAsync(FiducialCameraPosition).ConfigureAwait(false);
                    if (pictureTaken)
                    {
                        var fiducialResult = runSettings.ImageProcessingService.ExecuteFiducialAnalyse(imagepath, fiducial.TheFiducialParameters);
                        ShapeModelDictionarySingleton.Instance.EmptyShapeModelValues(true);
                        // A NaN in x, y or p counts as not found and is followed by a one-second
                        // pause.
                        if (fiducialResult.HasValue &&
                            !(double.IsNaN(fiducialResult.Value.Item1) || double.IsNaN(fiducialResult.Value.Item2) ||
                              double.IsNaN(fiducialResult.Value.Item3)))
                        {
                            var (offSetX, offsetY, offsetP) = fiducialResult.Value;
                            // After flip correction, x is scaled by the pixel width and y by the
                            // pixel height with its sign inverted; p passes through unchanged.
                            // Example: pixels (10, 4) at pixel size 2e-6 give OffsetX 2e-5 and
                            // OffsetY -8e-6.
                            CameraExtensions.CorrectPixelLocationsFiducialsForFlipping(cam, ref offSetX, ref offsetY);
                            result.OffsetX = offSetX * pixelSizeWidth;
                            result.OffsetY = -1 * offsetY * pixelSizeHeight;
                            result.OffsetP = offsetP;
                            result.IsFiducialFound = true;
                        }
                        else
                        {
                            await Task.Delay(1000).ConfigureAwait(false);
                        }

                        // A cancel requested during analysis turns a find into not found.
                        if (runSettings.CancelAutomation())
                        {
                            result.IsFiducialFound = false;
                            return result;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }

            return result;
        }

#pragma warning disable S4457 // Parameter validation in "async"/"await" methods should be wrapped, Required for async so wrapping is not possible
        /// <summary>
        /// Searches at the current spot and, when ExtendFieldOfView is on, at twelve more spots
        /// around it, moving back after each miss so every offset is relative to the start. Returns
        /// the result and the offset where it was found; on success the stage stays there.
        /// </summary>
        private async Task<(FindFiducialResult result, BaseXYVector targetOffset)> FindFiducialExtendedFieldOfViewAsync(ITester tester, StagePosition fiducialCameraPosition, Fiducial fiducial, bool autofocus)
#pragma warning restore S4457 // Parameter validation in "async"/"await" methods should be wrapped
        {
            BaseXYVector target = new BaseXYVector();
            List<BaseXYVector> fieldOfViews = new List<BaseXYVector>
            {
                target
            };

            FindFiducialResult result = null;
            if (fiducial.ExtendFieldOfView)
            {
                var cam = tester.CameraFromStagePosition(fiducialCameraPosition);
                // Offsets use half the field of view: width 4 and height 3 give rx 2 and ry 1.5.
                // The inner ring is then (±1, ±0.75), and the outer ring reaches (±2, ±1.5) plus
                // the four axis points.
                double ry = cam.GetCurrentFieldOfViewHeight() / 2.0;
                double rx = cam.GetCurrentFieldOfViewWidth() / 2.0;

                //Add all derivations from the current position in the matrix
                fieldOfViews.AddRange(
                [
                    new BaseXYVector { x = rx / 2, y = ry / 2 },
                    new BaseXYVector { x = rx / 2, y = -ry / 2 },
                    new BaseXYVector { x = -rx / 2, y = ry / 2 },
                    new BaseXYVector { x = -rx / 2, y = -ry / 2 },
                    new BaseXYVector { x = rx, y = ry },
                    new BaseXYVector { x = 0, y = ry },
                    new BaseXYVector { x = -rx, y = ry },
                    new BaseXYVector { x = rx, y = 0 },
                    new BaseXYVector { x = -rx, y = 0 },
                    new BaseXYVector { x = rx, y = -ry },
                    new BaseXYVector { x = 0, y = -ry },
                    new BaseXYVector { x = -rx, y = -ry }
                ]);
            }

            int counter = 0;
            foreach (var vector in fieldOfViews)
            {
                // When automation stops between spots, the stage is back at the start, and the
                // method returns not found with a null offset.
                if (tester.RunningAutomation == false)
                    return (new FindFiducialResult() { IsFiducialFound = false }, null);
                if (vector.Distance() != 0.0)
                {
                    ((IMoveXY)tester).MoveXY(vector.x, vector.y);
                }
                // Autofocus runs on every spot only when AutoFocusAllExtendedFieldOfViews is set;
                // otherwise it runs only on the first spot (counter 0), with & joining the two
                // booleans.
                bool af = fiducial.AutoFocusAllExtendedFieldOfViews ? autofocus : counter == 0 & autofocus;
                result = await FindFiducialAsync(tester, fiducialCameraPosition, fiducial, af);
                target = vector;
                if (result.IsFiducialFound)
                {
                    break;
                }
                else
                {
                    //Go back only in case of failure. In case of success the next command will also move the system.
                    if (vector.Distance() != 0.0)
                    {
                        ((IMoveXY)tester).MoveXY(-vector.x, -vector.y);
                    }
                }
                counter++;
            }

            // A final not-found result reports its attached exception.
            if (!result.IsFiducialFound && result.Exception != null)
            {
                Utils.HandleException(result.Exception, false);
            }
            return (result, target);
        }

        /// <summary>
        /// Sets the Autofocus on or off dependend on the value of the parameter "useAutoFocus"
        /// </summary>
        /// <returns>An object of type Task which returns an object of type FindFiducialResult</returns>
        private Task<FindFiducialResult> FindFiducialAsync(ITester tester, StagePosition fiducialCameraPosition, Fiducial fiducial, bool autofocus)
        {
            // A FiducialImage means the image-based search by the tester, with the fiducial's
            // focus model or the camera's; without one, the shape-model path is used.
            if (fiducial.FiducialImage != null)
            {
                var camera = tester.CameraFromStagePosition(fiducialCameraPosition);
                var findFocusSettings = tester.CameraFocusService.GetFocusSettings(camera.GetSerialNumber());
                var focusFindingModel = fiducial.OverruleFocusSettings ? fiducial.FocusFindingModel : findFocusSettings;
                return FindFiducialAsync(tester, fiducialCameraPosition, autofocus, focusFindingModel);
            }
            else
            {
                return FindHalconFiducialAsync(tester, fiducial, fiducialCameraPosition, autofocus);
            }
        }

        /// <summary>
        /// The GetFiducialPosition
        /// </summary>
        /// <param name="start">The start<see cref="Position"/></param>
        /// <returns>The <see cref="Position"/></returns>
        internal Position GetFiducialPosition(Position start)
        {
            // The start is the stored result when FiducialOk is set, else the programmed start,
            // and relative fiducials add start. Example: relative start (1, 2) and start (10, 20)
            // give (11, 22); an absolute start is returned as it is.
            var pos = ProgrammedFiducialStartPosition;
            if (GetFiducialPosition(Name)?.FiducialOk == true)
            {
                pos = GetFiducialPosition(Name).StartPosition;
            }

            if (!IsRelativeMove)
                return pos;

            var newPos = Position.Add(pos, start);
            return newPos;
        }

        private BasePELVILIAVector GetToolToCameraOffset(IndexedAutomationEntry indexedentry)
        {
            // No tester gives null; otherwise the offset is computed for the entry's calculated
            // start at the current stage.
            if (GetTester() == null)
            {
                return null;
            }
            var calcPos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry);
            return GetToolToCameraOffset(calcPos);
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// The Dispose
        /// </summary>
        /// <param name="disposing">The disposing<see cref="bool"/></param>
        protected override void Dispose(bool disposing)
        {
            // Runs only once. The lists and UsedBaseFiducial are cleared only for an explicit
            // dispose, before the base class disposes.
            if (_disposed) return;

            if (disposing)
            {
                UsedBaseFiducial = null;
                BaseOperatorFiducials.Clear();
                BaseFiducials.Clear();
                RotationalOperatorFiducials.Clear();
                RotationalFiducials.Clear();
            }

            _disposed = true;
            base.Dispose(disposing);
        }

        #endregion
    }
}
