/*
 * Automation step that finds a reference mark, by jogging the tool with the joystick or by camera
 * image recognition, and records the corrected start position and an optional rotation reference
 * under its Name for other entries. Action, Execute and ExecFiducial can each lead into
 * ExecuteThisFiducial, which computes the programmed start, calls FindBaseFiducial and, when
 * rotational correction is on, FindRotationalFiducial, then fills the FiducialPosition record.
 * Camera searches walk a sorted copy of the fiducial list, try FindFiducial or FindHalconFiducial,
 * and fall back to the manual locator when the last one fails. The selected indices, the
 * programmed tool-to-camera offset and each fiducial's RelativePositionOffset are shared by the
 * offset helpers and the search loops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using AutomationModel.Services;

namespace AutomationModel
{
    /// <summary>
    /// Automation entry for fiducial.
    /// </summary>
    public class SetFiducialEntry : SensorEntry, IAutomationEntryWithPosition, IToolToCameraProvider
    {
        #region Private fields

        /// <summary>
        /// Backing field for FiducialPerformed. ExecuteThisFiducial sets it to false before each
        /// search and back to true only after the base fiducial, and the rotational one when
        /// enabled, has been found and accepted.
        /// </summary>
        private bool _fiducialPerformed;
        private bool _ExecuteAtStart;
        private string _Name;
        private AsyncObservableCollection<Fiducial> _baseFiducials;
        private AsyncObservableCollection<Fiducial> _rotationalFiducials;
        /// <summary>
        /// Assigned only here. The property setter and Refresh copy coordinates into this same
        /// instance, so the reference handed out by the getter and by GetPosition keeps showing the
        /// latest values.
        /// </summary>
        private Position _programmedFiducialStartPosition = new Position();
        private bool _IsRelativeMove;
        /// <summary>
        /// -1 means nothing selected yet. The CurrentBaseFiducial and CurrentRotationalFiducial
        /// getters turn a negative index into 0 once the matching list has entries.
        /// </summary>
        private int _selectedBaseFiducial = -1;
        private int _selectedRotationalFiducial = -1;
        /// <summary>
        /// Default limit passed to ReferenceVector.Verify when the rotation reference is checked,
        /// both in ManualRotationalReference and in ExecuteThisFiducial.
        /// </summary>
        private double _Tolerance = 4;
        private bool _UseCamera;
        private bool _EnableRotationalCorrection;
        private bool _enableManualFiducial;
        /// <summary>
        /// Picks the camera through CameraFromStagePosition and selects which sensor-specific
        /// tool-to-camera offset is looked up; Stage1 until the entry is edited.
        /// </summary>
        private StagePosition _fiducialCameraPosition = StagePosition.Stage1;
        private bool _useCameraAutoFocusForBase;
        private bool _useCameraAutoFocusForRotation;
        /// <summary>
        /// Compared with the TypeName of each entry in tester.FiducialRecognitionApis to pick the
        /// recognition interface in ExecuteThisFiducial and FindHalconFiducial.
        /// </summary>
        private string _fiducialType;
        /// <summary>
        /// Tool position captured by MoveToStagePosition when it leaves the tool position for a
        /// camera; it is used as the target when moving back, in place of the computed start
        /// position.
        /// </summary>
        private Position rememberToolPosition;

        #endregion

        #region Public properties

        /// <summary>
        /// Type name of this entry.
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Set_fiducial; }
        }

        /// <summary>
        /// This entry can be edited. Let the list of entries enable the Edit button.
        /// </summary>
        [XmlIgnore]
        public bool SupportEditAction
        {
            get { return true; }
        }

        /// <summary>
        /// This entry can be edited. Let the list of entries enable the Edit button.
        /// </summary>
        [XmlIgnore]
        public bool SupportEditRefresh
        {
            get { return true; }
        }

        /// <summary>
        /// This entry can be edited. Let the list of entries enable the Edit button.
        /// </summary>
        [XmlIgnore]
        public bool SupportEditTeach
        {
            get { return true; }
        }

        /// <summary>
        /// This entry can be edited. Let the list of entries enable the Edit button.
        /// </summary>
        [XmlIgnore]
        public bool SupportEditMove
        {
            get { return true; }
        }

        /// <summary>
        /// Save the start point used by the fiducial for selection in assembly list.
        /// </summary>
        [XmlIgnore]
        public Position StartPosition { get; set; }

        /// <summary>
        /// Save the status of the fiducial.
        /// </summary>
        [XmlIgnore]
        public bool FiducialPerformed
        {
            get { return _fiducialPerformed; }
            set
            {
                // Notifies only on a real change, so the reset to false at the start of every run
                // stays silent when the flag is already false.
                if (_fiducialPerformed != value)
                {
                    _fiducialPerformed = value;
                    OnPropertyChanged("FiducialPerformed");
                }
            }
        }

        /// <summary>
        /// Should the fiducial be executed at the start of the entrylist or when
        /// this entry is encountered
        /// </summary>
        public bool ExecuteAtStart
        {
            get { return _ExecuteAtStart; }
            set
            {
                // Unlike most setters here, this one notifies even when the value is unchanged.
                // The flag decides whether ExecFiducial or Execute runs the search, so exactly one
                // of the two acts for a given setting.
                _ExecuteAtStart = value;
                OnPropertyChanged("ExecuteAtStart");
            }
        }

        /// <summary>
        /// Name of the fiducial, used for saving the position on disk
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                // Used as the key for GetFiducialPosition and AddFiducialPosition, so renaming the
                // entry points it at a different stored result. Refresh fills an empty or
                // whitespace name with GetNextAvailableName("Fiducial").
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public Position ProgrammedFiducialStartPosition
        {
            get
            {
                return _programmedFiducialStartPosition;
            }
            set
            {
                // A null value zeroes X, Y, Z and P instead of storing null, so the getter never
                // returns null and callers can read coordinates without a null check.
                if (value == null)
                {
                    _programmedFiducialStartPosition.x = 0;
                    _programmedFiducialStartPosition.y = 0;
                    _programmedFiducialStartPosition.z = 0;
                    _programmedFiducialStartPosition.p = 0;
                    OnPropertyChanged("ProgrammedFiducialStartPosition");
                }
                else if (!value.Equals(_programmedFiducialStartPosition))
                {
                    // Copies component by component into the existing instance instead of keeping
                    // the caller's object, so later changes to the caller's Position do not leak
                    // into this entry. PropertyChanged fires only when Equals reports a
                    // difference.
                    _programmedFiducialStartPosition.x = value.x;
                    _programmedFiducialStartPosition.y = value.y;
                    _programmedFiducialStartPosition.z = value.z;
                    _programmedFiducialStartPosition.p = value.p;
                    OnPropertyChanged("ProgrammedFiducialStartPosition");
                }
            }
        }

        /// <summary>
        /// Position for the measurement for 2D rotational correction.
        /// </summary>
        public Position PositionForRotationalCorrection { get; set; }

        /// <summary>
        /// Programmed tool to camera offset (used, when missing in sensor).
        /// </summary>
        public BasePELVILIAVector ProgrammedToolToCameraOffset { get; set; }

        /// <summary>
        /// List of base fiducials.
        /// </summary>
        public AsyncObservableCollection<Fiducial> BaseFiducials
        {
            get { return _baseFiducials; }
            set
            {
                // Compares references only. Adding or removing items does not pass through this
                // setter, which is why AddBaseFiducial and RemoveBaseFiducial raise the
                // notification themselves.
                if (_baseFiducials != value)
                {
                    _baseFiducials = value;
                    OnPropertyChanged("BaseFiducials");
                }
            }
        }

        /// <summary>
        /// List of rotational fiducial.
        /// </summary>
        public AsyncObservableCollection<Fiducial> RotationalFiducials
        {
            get { return _rotationalFiducials; }
            set
            {
                if (_rotationalFiducials != value)
                {
                    _rotationalFiducials = value;
                    OnPropertyChanged("RotationalFiducials");
                }
            }
        }

        /// <summary>
        /// Index in basic fiducial list.
        /// </summary>
        public int SelectedBaseFiducial
        {
            get { return _selectedBaseFiducial; }
            set
            {
                // Also written by the CurrentBaseFiducial getter when it normalizes the index and
                // by FindBaseFiducial while it walks the list, so a search leaves the index on the
                // last fiducial it tried.
                if (_selectedBaseFiducial != value)
                {
                    _selectedBaseFiducial = value;
                    OnPropertyChanged("SelectedBaseFiducial");
                }
            }
        }

        /// <summary>
        /// Selected rotational fiducial
        /// </summary>
        public int SelectedRotationalFiducial
        {
            get { return _selectedRotationalFiducial; }
            set
            {
                if (_selectedRotationalFiducial != value)
                {
                    _selectedRotationalFiducial = value;
                    OnPropertyChanged("SelectedRotationalFiducial");
                }
            }
        }

        /// <summary>
        /// Is this position relative to the current position
        /// </summary>
        public bool IsRelativeMove
        {
            get { return _IsRelativeMove; }
            set
            {
                if (_IsRelativeMove != value)
                {
                    _IsRelativeMove = value;
                    OnPropertyChanged("IsRelativeMove");
                }
            }
        }

        /// <summary>
        /// The allowed tolerance in angles in degrees (used for rotational fiducial)
        /// </summary>
        public double Tolerance
        {
            get { return _Tolerance; }
            set
            {
                // Used by ManualRotationalReference to reject a reference vector and again in
                // ExecuteThisFiducial, where a failed Verify raises
                // RotationalFiducialNotWithinTolerance with this value in the message.
                if (_Tolerance != value)
                {
                    _Tolerance = value;
                    OnPropertyChanged("Tolerance");
                }
            }
        }

        /// <summary>
        /// Should the integrated camera be used for fiducial
        /// </summary>
        public bool UseCamera
        {
            get { return _UseCamera; }
            set
            {
                // Switches the whole entry between the joystick path, where the operator places
                // the tool, and the camera path, where offsets between tool and camera must be
                // known. Checked in ExecuteThisFiducial, FindBaseFiducial, FindRotationalFiducial,
                // CheckFiducialParameters and FiducialParameterIsCorrect.
                if (_UseCamera != value)
                {
                    _UseCamera = value;
                    OnPropertyChanged("UseCamera");
                }
            }
        }

        /// <summary>
        /// Enables rotational correction
        /// </summary>
        public bool EnableRotationalCorrection
        {
            get { return _EnableRotationalCorrection; }
            set
            {
                if (_EnableRotationalCorrection != value)
                {
                    _EnableRotationalCorrection = value;
                    OnPropertyChanged("EnableRotationalCorrection");
                }
            }
        }

        /// <summary>
        /// Enables manual fiducial
        /// </summary>
        public bool EnableManualFiducial
        {
            get { return _enableManualFiducial; }
            set
            {
                // Passed as the manual flag to FindFiducial and to the locator window. When set,
                // FiducialMonitorRequired returns false, so no fiducial monitor is opened during
                // execution.
                if (_enableManualFiducial != value)
                {
                    _enableManualFiducial = value;
                    OnPropertyChanged("EnableManualFiducial");
                }
            }
        }

        /// <summary>
        /// Stageposition, when fiducial used
        /// </summary>
        public StagePosition FiducialCameraPosition
        {
            get { return _fiducialCameraPosition; }
            set
            {
                // Changing the stage position changes both the camera used and the sensor-specific
                // offset that CheckFiducialParameters and ExecuteThisFiducial look up for it.
                if (value != _fiducialCameraPosition)
                {
                    _fiducialCameraPosition = value;
                    OnPropertyChanged("FiducialCameraPosition");
                }
            }
        }

        /// <summary>
        /// Use camera autofocus before making fiducial
        /// </summary>
        public bool UseCameraAutoFocusForBase
        {
            get { return _useCameraAutoFocusForBase; }
            set
            {
                // Forwarded as the autofocus argument of FindFiducial during the base search; the
                // rotational search uses UseCameraAutoFocusForRotation instead.
                if (_useCameraAutoFocusForBase != value)
                {
                    _useCameraAutoFocusForBase = value;
                    OnPropertyChanged("UseCameraAutoFocusForBase");
                }
            }
        }

        /// <summary>
        /// Use camera autofocus before making rotational fiducial
        /// </summary>
        public bool UseCameraAutoFocusForRotation
        {
            get { return _useCameraAutoFocusForRotation; }
            set
            {
                if (_useCameraAutoFocusForRotation != value)
                {
                    _useCameraAutoFocusForRotation = value;
                    OnPropertyChanged("UseCameraAutoFocusForRotation");
                }
            }
        }

        /// <summary>
        /// Type of fiducal, CogTool or Halcon
        /// </summary>
        public string FiducialType
        {
            get { return _fiducialType; }
            set
            {
                // Must match the TypeName of an available recognition interface when the monitor
                // is required; otherwise ExecuteThisFiducial stops automation with
                // FiducialNotFound.
                if (_fiducialType != value)
                {
                    _fiducialType = value;
                    OnPropertyChanged("FiducialType");
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the SetFiducialEntry class.
        /// </summary>
        public SetFiducialEntry()
        {
            // Both lists start empty but not null, so the Current getters and search loops see an
            // empty list rather than a missing one until real fiducials are added or GetCopy
            // replaces them.
            CommandType = AutomationCommandTypes.SetFiducial;
            BaseFiducials = new AsyncObservableCollection<Fiducial>();
            RotationalFiducials = new AsyncObservableCollection<Fiducial>();
        }
        #endregion

        #region IAutomationEntryWithPosition implementation

        /// <summary>
        /// Returns position for visualization on XYStage
        /// </summary>
        /// <param name="position">Position to return</param>
        /// <param name="isrelative">Indicates if position is relative,
        /// in IDS it returns always absolute position</param>
        public void GetPosition(out Position position, out bool isrelative)
        {
            // Hands out the live backing instance, not a copy, so later edits through the setter
            // or Refresh show up in the returned object.
            position = ProgrammedFiducialStartPosition;
            isrelative = IsRelativeMove;
        }

        /// <summary>
        /// Gets the absolute position of this entry
        /// </summary>
        /// <param name="position">The resulting position.</param>
        public void GetAbsolutePosition(out Position position)
        {
            // Resolves the programmed start through CalculateMovementPosition with IsRelativeMove,
            // the same call MoveTo and CheckFiducialParameters use, so all three agree on the
            // absolute target.
            position = CalculateMovementPosition(ProgrammedFiducialStartPosition, IsRelativeMove);
        }

        /// <summary>
        /// Sets the position for this entry
        /// </summary>
        /// <param name="position">Position to set</param>
        /// <param name="isrelative">Indicates if position is relative,
        /// Not used in IDS</param>
        public void SetPosition(Position position, bool isrelative)
        {
        }

        /// <summary>
        /// Sets the properties isrelative
        /// </summary>
        /// <param name="isrelative">given value</param>
        public void SetIsRelative(bool isrelative)
        {
            IsRelativeMove = isrelative;
        }

        /// <summary>
        /// Indicates if this entry can contain childeren
        /// </summary>
        /// <returns>True for container, false for single element</returns>
        public bool IsContainer()
        {
            return false;
        }
        #endregion

        #region IToolToCameraProvider

        /// <summary>
        /// return tool to camera offset if sensor not there
        /// </summary>
        /// <returns>retrn tool to camera offset</returns>
        public BasePELVILIAVector GetToolToCameraOffset(Position calcpos)
        {
            // At the tool position no offset applies and null is returned. Otherwise a programmed
            // offset always wins; only when none is stored is the tester asked for the offset at
            // its current stage position and the given calculation position.
            ITester tester = GetTester();
            if (tester.IsAtToolPosition)
                return null;

            if (ProgrammedToolToCameraOffset == null)
                return tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, calcpos, true);
            else
                return ProgrammedToolToCameraOffset;
        }

        #endregion

        #region Fiducial helper functions

        /// <summary>
        /// Adds fiducial to a collection
        /// </summary>
        /// <param name="fid"></param>
        public void AddBaseFiducial(Fiducial fid)
        {
            // The collection's own Add does not go through the BaseFiducials setter, so the change
            // is announced here to refresh bindings.
            BaseFiducials.Add(fid);
            OnPropertyChanged("BaseFiducials");
        }

        /// <summary>
        /// Remove fiducial from collection
        /// </summary>
        /// <param name="index"></param>
        public void RemoveBaseFiducial(int index)
        {
            // SelectedBaseFiducial is not adjusted here. If it now points past the end, the next
            // read of CurrentBaseFiducial resets it to 0 and returns null for that one read.
            BaseFiducials.RemoveAt(index);
            OnPropertyChanged("BaseFiducials");
        }

        /// <summary>
        /// Get base fiducial
        /// </summary>
        public Fiducial CurrentBaseFiducial
        {
            get
            {
                if (BaseFiducials == null || BaseFiducials.Count == 0)
                    return null;

                // If the stored index is beyond the list, it is reset to 0 but null is still
                // returned for this call, so callers treat it as no selection once. A negative
                // index selects the first entry.
                if (SelectedBaseFiducial < 0)
                    SelectedBaseFiducial = 0;

                if (BaseFiducials.Count <= SelectedBaseFiducial)
                {
                    SelectedBaseFiducial = 0;
                    return null;
                }

                return BaseFiducials[SelectedBaseFiducial];
            }
        }

        /// <summary>
        /// Get rotational fiducial
        /// </summary>
        public Fiducial CurrentRotationalFiducial
        {
            get
            {
                if (RotationalFiducials == null || RotationalFiducials.Count == 0)
                    return null;

                // Same rule as the base getter. Example: two rotational fiducials and index 2
                // gives index 0 and null on this read; the next read returns the first fiducial.
                if (SelectedRotationalFiducial < 0)
                    SelectedRotationalFiducial = 0;

                if (RotationalFiducials.Count <= SelectedRotationalFiducial)
                {
                    SelectedRotationalFiducial = 0;
                    return null;
                }

                return RotationalFiducials[SelectedRotationalFiducial];
            }
        }

        /// <summary>
        /// Calculate camera position
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="toc"></param>
        /// <returns></returns>
        public Position CalculateCameraPosition(Position pos, BasePELVILIAVector toc)
        {
            // Adds the offset to X, Y and Z and keeps P. Example: pos (10, 20, 5, p 30) with toc
            // (1, -2, 0.5) gives (11, 18, 5.5, p 30). A missing input gives null.
            if (toc == null || pos == null)
                return null;

            Position result = new Position();
            // camera position is a corrected tool position (with tool to camera offset)
            result.x = pos.x + toc.x;
            result.y = pos.y + toc.y;
            result.z = pos.z + toc.z;
            result.p = pos.p;

            return result;
        }

        /// <summary>
        /// Calculate relative position offset for all fiducial
        /// </summary>
        public void CalculateRelativeOffsetFromStartPositions()
        {
            // Each selected fiducial's RelativePositionOffset is replaced by itself minus
            // ProgrammedToolToCameraOffset. Example: (10, 0, 0) with offset (2, 0, 0) becomes (8,
            // 0, 0), and a second call makes it (6, 0, 0). With no programmed offset the helpers
            // return null, so the offset becomes null.
            Fiducial fiducial = CurrentBaseFiducial;

            if ((fiducial != null))
                fiducial.RelativePositionOffset = CalculateBaseCameraPositionWithOffset();

            Fiducial fiducial2 = CurrentRotationalFiducial;

            if ((fiducial2 != null))
                fiducial2.RelativePositionOffset = CalculateRotationalCameraPositionWithOffset();
        }

        /// <summary>
        /// Calculates the base camera position
        /// 
        /// Calla after modifying the programmed start position
        /// </summary>
        /// <returns></returns>
        public Position CalculateBaseCameraPositionWithOffset()
        {
            Fiducial fiducial = CurrentBaseFiducial;
            if (fiducial != null)
            {
                // Result is the fiducial's relative offset minus the programmed tool-to-camera
                // offset, with P taken from the programmed start. Example: rbp (40, 10, 5) and ptc
                // (30, -5, 2) give (10, 15, 3). Null when no fiducial is selected or either vector
                // is missing; FindBaseFiducial then skips that fiducial.
                BasePELVILIAVector ptc = ProgrammedToolToCameraOffset;
                Position rbp = fiducial.RelativePositionOffset;

                if (ptc != null && rbp != null)
                {
                    var pos = new Position
                    {
                        x = rbp.x - ptc.x,
                        y = rbp.y - ptc.y,
                        z = rbp.z - ptc.z,
                        p = ProgrammedFiducialStartPosition.p
                    };
                    return pos;
                }
            }

            return null;
        }

        /// <summary>
        /// Calculates the rotational camera position
        /// 
        /// Call after modifying the programmed start position
        /// </summary>
        /// <returns></returns>
        public Position CalculateRotationalCameraPositionWithOffset()
        {
            // Same arithmetic as the base version but for the selected rotational fiducial;
            // CameraRotationalReference uses the result as the camera target distance and as the
            // programmed end of the reference vector.
            Fiducial fiducial = CurrentRotationalFiducial;

            if (fiducial != null)
            {
                BasePELVILIAVector ptc = ProgrammedToolToCameraOffset;
                Position rbp = fiducial.RelativePositionOffset;

                if (ptc != null && rbp != null)
                {
                    var pos = new Position
                    {
                        x = rbp.x - ptc.x,
                        y = rbp.y - ptc.y,
                        z = rbp.z - ptc.z,
                        p = ProgrammedFiducialStartPosition.p
                    };
                    return pos;
                }
            }

            return null;
        }

        /// <summary>
        /// Is fiducial monitor necessary to perform fiducial
        ///  - not manual?
        ///  - fiducial list not empty?
        /// </summary>
        /// <returns></returns>
        public bool FiducialMonitorRequired()
        {
            // True only with the camera on, manual mode off and at least one base fiducial. The
            // rotational list is not considered, so a rotational-only setup never opens the
            // monitor.
            if (UseCamera && !EnableManualFiducial)
            {
                if (BaseFiducials != null && BaseFiducials.Count > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Check if base fiducial and rotational fiducial are defined (saved)
        /// </summary>
        /// <returns></returns>
        public bool FiducialParameterIsCorrect(out string message)
        {
            message = null;
            // Without the camera there is nothing to validate and the call returns true with a
            // null message. Checks run base first, then rotational, and the first failure sets the
            // message and returns false. Reading CurrentBaseFiducial can reset a stale index, so
            // the same setup may fail once and pass on the next check.
            if (UseCamera)
            {
                if (BaseFiducials == null || BaseFiducials.Count == 0 || CurrentBaseFiducial == null)
                {
                    message = Resources.FiducialWindow_BaseFiducialNotSaved;
                    return false;
                }
                // Every base fiducial needs a relative offset, not just the selected one, because
                // FindBaseFiducial may fall through to any entry in the list. The message names
                // the failing fiducial by Order and FiducialName.
                foreach (Fiducial fid in BaseFiducials)
                {
                    if (fid.RelativePositionOffset == null)
                    {
                        message = string.Format(Resources.FiducialWindow_BaseFiducialPositionNotSet, fid.Order, fid.FiducialName);
                        return false;
                    }
                }
                // Rotational fiducials are validated only when rotational correction is enabled;
                // otherwise an empty or incomplete rotational list is accepted.
                if (EnableRotationalCorrection)
                {
                    if (RotationalFiducials == null || RotationalFiducials.Count == 0 || CurrentRotationalFiducial == null)
                    {
                        message = Resources.FiducialWindow_RotationalFiducialNotSaved;
                        return false;
                    }
                    foreach (Fiducial fid in RotationalFiducials)
                    {
                        if (fid.RelativePositionOffset == null)
                        {
                            message = string.Format(Resources.FiducialWindow_RotationalFiducialPositionNotSet, fid.Order, fid.FiducialName);
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Edit control
        /// </summary>
        /// <param name="automationEntry"></param>
        /// <param name="tester"></param>
        /// <param name="choices"></param>
        /// <returns></returns>
        public UIElement GetEditControl(AutomationEntry automationEntry, ITester tester, Dictionary<int, string> choices)
        {
            return null;
        }

        /// <summary>
        /// Gets the fiducial window.
        /// </summary>
        /// <returns>window</returns>
        public Window GetFiducialEditWindow(Window parent)
        {
            // The window is given a fresh copy with the same parent rather than this entry, so its
            // edits go to separate lists and fiducial objects. The safe Z height comes from the
            // active run settings.
            var entryOrginal = new SetFiducialEntry();
            GetCopy(this, entryOrginal);
            entryOrginal.SetParent(Parent);
            return new WindowEditFiducial(parent, entryOrginal, GetTester(), GetActiveRunSettings().SafeZHeight);
        }

        /// <inheritdoc />
        public static SetFiducialEntry GetCopy(SetFiducialEntry from, SetFiducialEntry to)
        {
            // Copies every persisted setting from one entry to another and returns the target.
            // Setting the index before the lists exist is harmless because the setters do no range
            // checks.
            to.UseCamera = from.UseCamera;
            to.UseCameraAutoFocusForBase = from.UseCameraAutoFocusForBase;
            to.UseCameraAutoFocusForRotation = from.UseCameraAutoFocusForRotation;
            to.SelectedBaseFiducial = from.SelectedBaseFiducial;
            to.SelectedRotationalFiducial = from.SelectedRotationalFiducial;
            to.EnableManualFiducial = from.EnableManualFiducial;
            to.EnableRotationalCorrection = from.EnableRotationalCorrection;
            to.ExecuteAtStart = from.ExecuteAtStart;
            to.FiducialCameraPosition = from.FiducialCameraPosition;
            to.FiducialType = from.FiducialType;
            to.IsRelativeMove = from.IsRelativeMove;
            to.Tolerance = from.Tolerance;
            to.Name = from.Name;
            to.PositionForRotationalCorrection = from.PositionForRotationalCorrection;
            // The start position goes through the setter, so coordinates are copied.
            // PositionForRotationalCorrection and ProgrammedToolToCameraOffset are assigned by
            // reference, so both entries share those objects.
            to.ProgrammedFiducialStartPosition = from.ProgrammedFiducialStartPosition;
            to.ProgrammedToolToCameraOffset = from.ProgrammedToolToCameraOffset;
            // Fresh lists are built on the target so adding or removing fiducials on one entry
            // does not affect the other. Each item is copied with CopyFiducial, and null items
            // stay null.
            to.BaseFiducials = new AsyncObservableCollection<Fiducial>();
            foreach (Fiducial fid in from.BaseFiducials)
            {
                to.BaseFiducials.Add(CopyFiducial(fid));
            }

            to.RotationalFiducials = new AsyncObservableCollection<Fiducial>();
            foreach (Fiducial fid in from.RotationalFiducials)
            {
                to.RotationalFiducials.Add(CopyFiducial(fid));
            }

            return to;
        }

        private static Fiducial CopyFiducial(Fiducial fid)
        {
            if (fid == null)
                return null;

            // Member-wise copy. Reference-typed members such as RelativePositionOffset and the
            // parameter objects end up shared, so changing their contents in place affects both
            // copies, while assigning a new object to one does not.
            return new Fiducial
            {
                ExposureParameters = fid.ExposureParameters,
                FiducialImage = fid.FiducialImage,
                FiducialName = fid.FiducialName,
                FiducialResult = fid.FiducialResult,
                OffsetX = fid.OffsetX,
                OffsetY = fid.OffsetY,
                Order = fid.Order,
                RelativePositionOffset = fid.RelativePositionOffset,
                TheFiducialParameters = fid.TheFiducialParameters
            };
        }

        /// <summary>
        /// Store fiducial result in parent of the entry
        /// </summary>
        /// <param name="fiducialName"></param>
        /// <param name="fidpos"></param>
        public override void AddFiducialPosition(string fiducialName, FiducialPosition fidpos)
        {
            base.AddFiducialPosition(fiducialName, fidpos);
        }

        /// <summary>
        /// Execute this entry.
        /// </summary>
        public override void Action()
        {
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();
            try
            {
                // Always runs with safe Z height true, whatever ExecuteAtStart says, wrapped by
                // the stage position and spread handling. The finally block closes the fiducial
                // monitor even when the search throws.
                TesterServices.WrapAroundStagePositionAndSpread(tester, runsettings, false, () =>
                    {
                        ExecuteThisFiducial(true);
                    });
            }
            finally
            {
                runsettings.CleanupFiducialMonitorWindow();
            }
        }

        /// <summary>
        /// Execute fiducial if before first execution
        /// </summary>
        public void ExecFiducial(bool safeZHeight = true)
        {
            // Counterpart of Execute: this one acts only when ExecuteAtStart is set and Execute
            // only when it is not, so a caller invoking both runs the search once.
            if (ExecuteAtStart)
            {
                ExecuteThisFiducial(safeZHeight);
            }
        }

        /// <summary>
        /// check fiducial parameters, especially 'use integrated camera'
        /// </summary>
        public void CheckFiducialParameters()
        {
            ITester tester = GetTester();

            ISensorAssembly assy = tester.CurrentlyActiveSensorAssembly;
            if (assy != null)
            {
                ISensor sensor = assy.Sensor;
                if (sensor != null)
                {
                    BasePELVILIAVector toc = null;
                    if (UseCamera)
                    {
                        // The offset is looked up only on the camera path, for the sensor's serial
                        // number, the camera stage position and the absolute tool start position.
                        Position toolpos = CalculateMovementPosition(ProgrammedFiducialStartPosition, IsRelativeMove);
                        toc = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(sensor.SerialNumber, FiducialCameraPosition, toolpos, false);
                    }

                    // The sensor's serial number, force range and type are stored so that
                    // ExecuteThisFiducial can find the matching assembly again through
                    // GetSensorSerialNumber.
                    PreferredSensorSerialNumber = sensor.SerialNumber;
                    ForceRange = assy.GetForceRange();
                    SensorType = assy.GetSensorType();

                    // Fills the programmed offset only while none is stored. A later refresh with
                    // a different sensor or stage position keeps the first value unless it is
                    // cleared elsewhere.
                    if (toc != null && ProgrammedToolToCameraOffset == null)
                        ProgrammedToolToCameraOffset = toc;
                }
            }
        }

        /// <summary>
        /// Execute fiducial
        /// </summary>
        internal void ExecuteThisFiducial(bool safeZHeight = true)
        {
            var runsettings = GetActiveRunSettings();
            ITester tester = GetTester();

            // Only a missing StartPosition is seeded from the programmed start. The value is
            // replaced further down by the calculated position once it is known.
            if (StartPosition == null)
                StartPosition = new Position(ProgrammedFiducialStartPosition);

            // use tool
            // go to position
            if (!UseCamera)
                base.Execute(safeZHeight);

            // Reset here so that after any exception or early return below the entry reports the
            // fiducial as not performed.
            FiducialPerformed = false;

            // Read before the search so a missing record can be created later. The same object is
            // then updated in place with the start position and result.
            FiducialPosition fidstartpos = GetFiducialPosition(Name);

            if (FiducialMonitorRequired())
            {
                var fiducial = CurrentBaseFiducial;

                if (fiducial != null)
                {
                    // The recognition interface is chosen by FiducialType. If it is missing or
                    // CheckIfAvailable fails, automation is stopped and a FiducialNotFound error
                    // is thrown before any motion.
                    var apifiducial = tester.FiducialRecognitionApis.Find((f) => { return f.TypeName == FiducialType; });
                    if (apifiducial != null && apifiducial.CheckIfAvailable())
                    {
                        if (fiducial.FiducialImage == null)  // This is a Halcon fiducial
                        {
                            runsettings.ShowFiducialMonitor(tester, apifiducial, fiducial);
                        }
                        else
                        {
                            // A fiducial with a stored image uses image-based recognition, so the
                            // monitor opens without a recognition interface or fiducial.
                            runsettings.ShowFiducialMonitor(tester, null, null);
                        }
                    }
                    else
                    {
                        tester.RunningAutomation = false;
                        throw new RunAutomationException(string.Format("Fiducial API of type {0} is not available or not working as expected. For advanced fiducial recognition make sure to check for a valid Halcon license.", FiducialType),
                            AutomationApplicationErrors.FiducialNotFound);
                    }
                }
            }
            else
            {
                // close fiducial monitor if left open by previous fiducial
                runsettings.CleanupFiducialMonitorWindow();
            }

            // The monitor calls above may have stopped automation, so nothing moves after an
            // abort.
            if (!tester.RunningAutomation)
                return;

            Position position = null;
            // A relative start needs a parent to resolve against. Without one, position stays
            // null, the null is logged, and the method returns without searching.
            if (IsRelativeMove)
            {
                if (Parent != null)
                    position = CalculateMovementPosition(ProgrammedFiducialStartPosition, IsRelativeMove);
            }
            else
                position = new Position(ProgrammedFiducialStartPosition);

            SetLogAutomationMessage(string.Format("Calculated fiducial position: {0}", position));

            if (position == null)
                return;

            //Store start position
            StartPosition = position;

            // Only the joystick path moves the tool here; on the camera path FindBaseFiducial
            // moves the camera itself.
            if (!UseCamera)
                TesterServices.GotoPosition(tester, runsettings, this, position, runsettings.MaxSpeed,
                    safeZHeight, false, false, true);

            // The first run under this Name creates the record, with this entry as its parameters,
            // and reads it back so the fields set below go to the stored object.
            if (fidstartpos == null)
            {
                AddFiducialPosition(Name, new FiducialPosition { Parameters = this });
                fidstartpos = GetFiducialPosition(Name);
            }

            // find fiducial
            position = FindBaseFiducial(tester, runsettings?.RemoteHostParameters?.remoteHost, null, position, runsettings.BaseControl as UIElement,
                runsettings.MaxSpeed, runsettings.SafeZHeight);
            // Null after an abort ends quietly; null while automation is still running is a search
            // failure and raises BaseFiducialNotFound.
            if (position == null)
            {
                if (!tester.RunningAutomation)
                    return;
                throw new ResolvableNotSkippableRunAutomationException("Base fiducial not found. Make sure the fiducial was teached correctly",
                    AutomationApplicationErrors.BaseFiducialNotFound);
            }

            // Correct start position with TCO
            // Get corrected start position
            BasePELVILIAVector vectorres = new BasePELVILIAVector();
            // On the camera path the correction is the measured offset for the current sensor
            // minus the programmed one. Example: programmed (30, -5, 2), measured (30.2, -5.1, 2)
            // gives (0.2, -0.1, 0); a found position (120, 80, 10) becomes start (119.8, 80.1,
            // 10). Without the camera the vector stays zero.
            if (UseCamera)
            {
                // camera to tool offset for the fiducial stage position
                BasePELVILIAVector camPositionToToolOffsetForFiducial = null;
                // programmed tool to camera offset
                BasePELVILIAVector ProgrammedToolToCameraOffsetForFiducial = this.ProgrammedToolToCameraOffset;
                if (ProgrammedToolToCameraOffsetForFiducial == null)
                    throw new RunAutomationException(string.Format("Programmed camera to tool offset for fiducial camera stageposition {0} and sensor {1} not found",
                        FiducialCameraPosition, PreferredSensorSerialNumber), AutomationApplicationErrors.ToolToCameraOffsetInvalid);

                // Resolves the serial number of the sensor to use from the preferred serial
                // number, type and force range; an empty result leaves the offset null and raises
                // ToolToCameraOffsetInvalid.
                string cfassy = TesterServices.GetSensorSerialNumber(tester, PreferredSensorSerialNumber, SensorType, ForceRange);

                if (!string.IsNullOrEmpty(cfassy))
                    camPositionToToolOffsetForFiducial = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(cfassy, FiducialCameraPosition, position, false);

                if (camPositionToToolOffsetForFiducial == null)
                    throw new RunAutomationException(string.Format("Camera to tool offset for fiducial camera stageposition {0} and sensor {1} not found",
                        FiducialCameraPosition, PreferredSensorSerialNumber), AutomationApplicationErrors.ToolToCameraOffsetInvalid);

                vectorres = new BasePELVILIAVector
                {
                    x = camPositionToToolOffsetForFiducial.x - ProgrammedToolToCameraOffsetForFiducial.x,
                    y = camPositionToToolOffsetForFiducial.y - ProgrammedToolToCameraOffsetForFiducial.y,
                    z = camPositionToToolOffsetForFiducial.z - ProgrammedToolToCameraOffsetForFiducial.z
                };
            }

            // Without rotational correction the base result alone makes the record valid. The
            // stored start position below keeps P from StartPosition, not from the found position.
            if (EnableRotationalCorrection == false)
            {
                fidstartpos.FiducialOk = true;
                FiducialPerformed = true;
            }

            // tcro
            fidstartpos.StartPosition = new Position
            {
                x = position.x - vectorres.x,
                y = position.y - vectorres.y,
                z = position.z - vectorres.z,
                p = StartPosition.p
            };

            // With rotational correction, FiducialOk and FiducialPerformed are set only after the
            // reference vector passes Verify; a missing or out-of-tolerance reference closes the
            // monitor and throws.
            if (EnableRotationalCorrection)
            {
                ReferenceVector rotationalReference =
                    FindRotationalFiducial(tester, runsettings?.RemoteHostParameters?.remoteHost, null, position, runsettings.BaseControl as UIElement,
                        runsettings.MaxSpeed, runsettings.SafeZHeight);
                if (rotationalReference != null)
                {
                    double pctToleranceError;
                    // Verify reports the measured deviation through pctToleranceError, which goes
                    // into the error message next to Tolerance.
                    if (rotationalReference.Verify(Tolerance, out pctToleranceError))
                    {
                        fidstartpos.RotationCorrection = rotationalReference;
                        fidstartpos.FiducialOk = true;
                        FiducialPerformed = true;
                    }
                    else
                    {
                        runsettings.CleanupFiducialMonitorWindow();
                        {
                            throw new ResolvableNotSkippableRunAutomationException(string.Format("Rotational fiducial not within set tolerance of {0,1:F3} %. Current tolerance is {1,1:F3} %", Tolerance, pctToleranceError),
                                AutomationApplicationErrors.RotationalFiducialNotWithinTolerance);
                        }
                    }
                }
                else
                {
                    // A null reference also comes from ManualRotationalReference when its own
                    // tolerance check fails, so that case is reported as not found as well.
                    runsettings.CleanupFiducialMonitorWindow();
                    {
                        throw new ResolvableNotSkippableRunAutomationException("Rotational fiducial not found. Make sure the fiducial was teached correctly",
                                AutomationApplicationErrors.RotationalFiducialNotFound);
                    }
                }
            }
        }

        /// <summary>
        /// Execute fiducial wether executeAtStart is set or not
        /// </summary>
        public override void Execute(bool safeZHeight = true)
        {
            // Runs the search when the entry is reached in the list, and only when ExecuteAtStart
            // is off; with it on, ExecFiducial performs the search instead.
            if (!ExecuteAtStart)
            {
                ExecuteThisFiducial(safeZHeight);
            }
        }

        /// <summary>
        /// Move tool to this Position.
        /// </summary>
        public override void MoveTo()
        {
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();

            // Moves the tool to the absolute start position with safe Z height enabled, at the
            // run's maximum speed.
            Position position = CalculateMovementPosition(ProgrammedFiducialStartPosition, IsRelativeMove);

            TesterServices.GotoPosition(tester, runsettings, this, position, runsettings.MaxSpeed, true, false, false, true);
        }

        /// <summary>
        /// Refresh the entry. Loads the latest position in memory
        /// </summary>
        public override void Refresh()
        {
            // RefreshPosition supplies the latest position for the relative or absolute setting;
            // null keeps the current programmed start.
            var pos = RefreshPosition(IsRelativeMove);

            if (pos != null)
            {
                // Writing the components directly bypasses the property setter, so no
                // PropertyChanged is raised for the start position here.
                ProgrammedFiducialStartPosition.x = pos.x;
                ProgrammedFiducialStartPosition.y = pos.y;
                ProgrammedFiducialStartPosition.z = pos.z;
                ProgrammedFiducialStartPosition.p = pos.p;
            }

            if (string.IsNullOrWhiteSpace(Name))
                Name = GetNextAvailableName("Fiducial");

            // Run last so the start position just loaded is the one used for the offset lookup.
            CheckFiducialParameters();
        }

        /// <summary>
        /// return edit window
        /// </summary>
        /// <returns></returns>
        public override UIElement GetEditControl()
        {
            UserControlEditFiducial window = new UserControlEditFiducial(this);
            return window;
        }
        #region Object overrides

        /// <summary>
        /// Return a useful description of this object
        /// </summary>
        public override string ToString()
        {
            return string.Format("Set fiducial, Fiducial name: {0}", Name);
        }

        #endregion

        /// <summary>
        /// Move to fiducial camera position
        /// 
        /// Moves with a flyheight.
        /// </summary>
        public void MoveToStagePosition()
        {
            // Shortcut that uses the configured FiducialCameraPosition as the target stage
            // position.
            MoveToStagePosition(FiducialCameraPosition);
        }

        /// <summary>
        /// Move to stage position
        /// 
        /// Moves with a flyheight
        /// </summary>
        /// <param name="stagePos"></param>
        public void MoveToStagePosition(StagePosition stagePos)
        {
            RunSettings runsettings = GetActiveRunSettings();
            ITester tester = GetTester();

            // No movement when the tester already reports the requested stage position.
            if (tester.CurrentStagePosition != stagePos)
            {
                if (stagePos == StagePosition.ToolPosition)
                {
                    AutomationLogging.LogAutomation("Move to tool position");

                    // Prefers the tool position captured when the tool was last moved to a camera;
                    // only without one is the programmed start recalculated.
                    Position toolpos = rememberToolPosition;

                    if (toolpos == null)
                        toolpos = CalculateMovementPosition(ProgrammedFiducialStartPosition, IsRelativeMove);

                    tester.GotoPositionWithFlyHeight(new PositionWithEnabledAxes(toolpos), runsettings.MaxSpeed,
                        runsettings.SafeZHeight, false);
                    // use move none to set status of apparatus right
                    tester.SetStagePosition(StagePosition.ToolPosition);
                }
                else
                {
                    // Captured only when leaving the tool position, so moving between two camera
                    // positions keeps the original tool position.
                    if (tester.IsAtToolPosition)
                        rememberToolPosition = tester.GetPosition();

                    AutomationLogging.LogAutomation(string.Format("Moving to stage position: {0}", FiducialCameraPosition));
                    // The camera target is the tool start plus the programmed offset. Example:
                    // tool (100, 50, 10) and offset (30, -5, 2) give (130, 45, 12). The tool start
                    // is passed along as the second argument of the move.
                    var toc = new Position(ProgrammedToolToCameraOffset);
                    Position position = CalculateMovementPosition(ProgrammedFiducialStartPosition, IsRelativeMove);
                    var addedPos = AddPosition(position, toc);
                    tester.GotoPositionWithFlyHeight(new PositionWithEnabledAxes(addedPos),
                        position, runsettings.MaxSpeed, runsettings.SafeZHeight, true);
                    tester.SetStagePosition(stagePos);
                }
            }
        }
        /// <summary>
        /// Perform base fiducial
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="remoteErrorDisplay"></param>
        /// <param name="owner"></param>
        /// <param name="progToolPos"></param>
        /// <param name="movSpeed"></param>
        /// <param name="safeZheight"></param>
        /// <returns></returns>
        public Position FindBaseFiducial(ITester tester, IRemoteErrorDisplay remoteErrorDisplay, Window owner, Position progToolPos,
            UIElement baseControl, Velocity movSpeed, double safeZheight)
        {
            // Returns the corrected tool start position, or null when automation stops, no camera
            // or fiducials are available, or every attempt failed. progToolPos is the uncorrected
            // start that camera targets are computed from.
            Position result = null;

            Position position = progToolPos;

            RunSettings runsettings = GetActiveRunSettings();

            if (!tester.RunningAutomation)
                return null;

            // Joystick path: the tool is moved to the start if needed, the operator jogs onto the
            // mark and presses the test button, and the current position is returned as found.
            if (!UseCamera)
            {
                if (!tester.IsAtToolPosition)
                {
                    tester.GotoPositionWithFlyHeight(new PositionWithEnabledAxes(position), movSpeed, safeZheight, false);
                    tester.SetStagePosition(StagePosition.ToolPosition);
                }
                TesterServices.WaitOnJoystickTestButton(tester, GetActiveRunSettings(), Resources.Base_fiducial, true, runsettings.Cancellation);
                return tester.GetPosition();
            }
            else if (BaseFiducials == null || BaseFiducials.Count == 0)
                return null;

            // For each fiducial in base list
            ICameraApi cAPI = tester.CameraFromStagePosition(FiducialCameraPosition);
            // Without a camera for the stage position the search returns null. KeepAlive and
            // activation are restored in the finally block, so a camera that was already active
            // stays active.
            if (cAPI != null)
            {
                cAPI.KeepAlive = true;
                bool isactive = cAPI.IsActive;
                if (!isactive)
                    cAPI.Activate();

                try
                {
                    int index = 0;
                    int maxindex = BaseFiducials.Count;
                    // A sorted copy is iterated so the search order does not depend on list order;
                    // IndexOf maps each item back to its list index, and a fiducial no longer in
                    // the list ends the search.
                    List<Fiducial> tmpbfid = new List<Fiducial>(BaseFiducials);
                    tmpbfid.Sort(new FiducialOrderComparerDescending());
                    foreach (Fiducial fiducial in tmpbfid)
                    {
                        if (!tester.RunningAutomation)
                            return null;

                        var selpos = BaseFiducials.IndexOf(fiducial);
                        if (selpos == -1)
                            break;

                        // Selecting the fiducial first is required because
                        // CalculateBaseCameraPositionWithOffset reads CurrentBaseFiducial.
                        SelectedBaseFiducial = selpos;

                        //Formatter
                        FormatterLengthToUserPreference formatter = new FormatterLengthToUserPreference();

                        SetRunAutomationMessage(string.Format("Performing base fiducial: {0}", Name));
                        SetLogAutomationMessage(string.Format("Programmed fiducial offsets: X {0}, Y {1}{2}", formatter.Convert(fiducial.OffsetX, typeof(string), null, UnitLengthPreset.Culture), 
                            formatter.Convert(fiducial.OffsetY, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets));
                        Trace.WriteLine(string.Format("Relative position offset: {0}", fiducial.RelativePositionOffset));

                        // es geht um die Startposition des Tools
                        // daher muss die Kamera berechnet werden
                        var cpo = CalculateBaseCameraPositionWithOffset();
                        // A fiducial without offset data is skipped and does not advance index.
                        // The camera target is the start minus the computed offset: start (120,
                        // 80, 10) and offset (10, 15, 3) give (110, 65, 7), with P kept.
                        if (cpo != null)
                        {
                            // calculate cameraposition

                            Position cameraposition = new Position
                            {
                                x = position.x - cpo.x,
                                y = position.y - cpo.y,
                                z = position.z - cpo.z,
                                p = position.p
                            };

                            // Exposure, reference image and recognition parameters are applied
                            // before moving so the camera is set up for this fiducial.
                            tester.ApplyCameraParameters(cAPI, fiducial.ExposureParameters, fiducial.FiducialImage, fiducial.TheFiducialParameters);

                            // Coming from another stage position needs a fly-height move and a
                            // stage position update; when already under the camera a plain move is
                            // enough.
                            if (tester.CurrentStagePosition != FiducialCameraPosition)
                            {
                                if (!tester.RunningAutomation)
                                    return null;

                                tester.GotoPositionWithFlyHeight(new PositionWithEnabledAxes(cameraposition), movSpeed, safeZheight, true);
                                tester.SetStagePosition(FiducialCameraPosition);

                                if (!tester.RunningAutomation)
                                    return null;
                            }
                            // apparatus is alread there
                            else
                            {
                                if (!tester.RunningAutomation)
                                    return null;

                                tester.GotoPosition(cameraposition, movSpeed);

                                if (!tester.RunningAutomation)
                                    return null;
                            }

                            // Make sure stage was moved in correct position
                            if (tester.CurrentStagePosition == FiducialCameraPosition)
                            {
                                if (!tester.RunningAutomation)
                                    return null;

                                // Both the programmed offset and the fiducial's relative offset
                                // are needed to turn the found camera position back into a tool
                                // position, so either missing one stops the run with an error.
                                BasePELVILIAVector toc = ProgrammedToolToCameraOffset;
                                if (toc == null)
                                    throw new RunAutomationException("No valid tool to camera offset available for this fiducial position.",
                                        AutomationApplicationErrors.ToolToCameraOffsetInvalid);

                                Position rbp = fiducial.RelativePositionOffset;
                                if (rbp == null)
                                    throw new RunAutomationException("Relative base position is not set. Fiducial is not correct.",
                                        AutomationApplicationErrors.RelativeBasePositionNotSet);

                                // The loop repeats the same fiducial while proceed stays false,
                                // which happens after a ConfirmVerify answer or when the manual
                                // locator fails.
                                bool proceed = false;
                                do // while (!proceed)
                                {
                                    double offsetX = 0;
                                    double offsetY = 0;
                                    double offsetP = 0;

                                    // let the fiducial find it
                                    proceed = false;
                                    if (FindFiducial(tester, owner, FiducialCameraPosition, fiducial, EnableManualFiducial, UseCameraAutoFocusForBase, baseControl, out offsetX, out offsetY, out offsetP))
                                    {
                                        Utils.ClearReportProgress();

                                        // move to the unsafezheight with offsets
                                        SetLogAutomationMessage(string.Format("Offset to fiducial = ({0} {1}, {2} {3})", formatter.Convert(offsetX, typeof(string), null, UnitLengthPreset.Culture),
                                            UnitLengthPreset.UnitInBrackets, formatter.Convert(offsetY, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets));

                                        // Moving by the negated offsets centres the mark under the
                                        // camera, so the position read next is the camera position
                                        // of the mark.
                                        tester?.MoveXY(-offsetX, -offsetY);

                                        // here we must specify indirectly true because we are in the automation thread.
                                        Position position1 = tester.GetPosition();

                                        // Tool start is the camera position plus (rbp − toc).
                                        // Example: camera (110.1, 64.9, 7), rbp (40, 10, 5), toc
                                        // (30, -5, 2) give (120.1, 79.9, 10), with P set to 0.
                                        result = CalculateBasePositionSimplified(position1, rbp, toc);
                                        SetLogAutomationMessage(string.Format("Uncorrected start position: {0}", progToolPos));
                                        SetLogAutomationMessage(string.Format("Corrected start position: {0}", result));
                                        proceed = true;
                                    }
                                    else
                                    {
                                        // On failure an abort ends the search. If further
                                        // fiducials remain, the loop exits and the next one is
                                        // tried; on the last one the manual locator window is
                                        // shown.
                                        if (!tester.RunningAutomation)
                                            return null;

                                        // jetzt noch testen ob es noch weiterhin Fiducial in der Liste gibt
                                        if (index < maxindex - 1)
                                        {
                                            proceed = true;
                                        }
                                        else
                                        {
                                            // in first attempt
                                            if (result == null)
                                            {
                                                // let the fiducialimage appear
                                                Position currentpos;
                                                double max = 0;
                                                currentpos = tester.GetPosition();
                                                try
                                                {
                                                    max = currentpos.p;
                                                    // jetzt müsste die Fiducial Kontrolle angezeigt werden, dalvitix der man den Fiducial führt
                                                    // das Fiducial zu finden und dann ein Ok
                                                    ENFiducialLocatorResult locatorresult = PerformManualFiducial(tester, remoteErrorDisplay, fiducial, baseControl, owner);
                                                    // Cancel ends the loop with no result; ConfirmVerify
                                                    // repeats automatic recognition from where the
                                                    // operator left the stage; Confirm takes the current
                                                    // stage position as the found mark.
                                                    if (locatorresult == ENFiducialLocatorResult.Cancel)
                                                    {
                                                        proceed = true;
                                                        result = null;
                                                    }
                                                    else if (locatorresult == ENFiducialLocatorResult.ConfirmVerify)
                                                    {
                                                        // nochmals machen
                                                        proceed = false;
                                                    }
                                                    else if (locatorresult == ENFiducialLocatorResult.Confirm)
                                                    {
                                                        //< then we can take the current position
                                                        Utils.ClearReportProgress();
                                                        Position position1 = tester.GetPosition();
                                                        result = CalculateBasePositionSimplified(position1, rbp, toc);
                                                        SetLogAutomationMessage(string.Format("Uncorrected start position: {0}", progToolPos));
                                                        SetLogAutomationMessage(string.Format("Corrected start position: {0}", result));
                                                        proceed = true;
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    // An exception from the locator leaves proceed
                                                    // false, so the loop runs recognition and the
                                                    // locator again for the same fiducial.
                                                    Utils.HandleException(e);
                                                }
                                            
                                            }
                                        }
                                    }
                                }
                                while (!proceed);

                                // The first fiducial that yields a result ends the search;
                                // remaining fiducials in the sorted order are not tried.
                                if (result != null)
                                    break;

                                ++index;
                            }
                        }
                    }
                }
                finally
                {
                    // Deactivates only a camera this method activated, then clears KeepAlive, on
                    // every exit including returns and exceptions.
                    if (!isactive)
                        cAPI.DeActivate();

                    cAPI.KeepAlive = false;
                }

            }

            return result;
        }

        /// <summary>
        /// Perform manual fiducial using a virtual joystick
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="fiducial"></param>
        /// <returns></returns>
        private ENFiducialLocatorResult PerformManualFiducial(ITester tester, IRemoteErrorDisplay remoteErrorDisplay, Fiducial fiducial, UIElement baseControl, Window owner)
        {

            // Stays Wait unless the window closes normally. Callers treat Wait like a failed
            // attempt and repeat it.
            ENFiducialLocatorResult result = ENFiducialLocatorResult.Wait;

            var runSettings = GetActiveRunSettings();


            // The stage position is set before the window opens so the tester reports the camera
            // stage position during manual jogging.
            tester.SetStagePosition(FiducialCameraPosition);

            // The Thread should be interruptible during window showing
            tester.WrapAroundEnabledJoyStick(() =>
                {
                    TesterServices.WrapAroundMachineBusy(tester, ()=>
                        {
                            runSettings.WrapAroundFiducialMonitorNotShown( tester, ()=>
                                {

                                    // The window is created and shown modally through
                                    // baseControl.Invoke, wrapped by joystick enable, machine-busy
                                    // and monitor handling. A remote error display, when given, is
                                    // told which fiducial to locate. The closure writes the
                                    // window's result back to the local variable.
                                    baseControl.Invoke(()=>
                                        {
                                            try
                                            {
                                                if (remoteErrorDisplay != null)
                                                {
                                                    remoteErrorDisplay.DisplayError(new RunAutomationException(string.Format("Manually locate {0}", fiducial.FiducialName),
                                                                                   AutomationApplicationErrors.FiducialNotFound));
                                                }
                                                WindowFiducialLocator win = new WindowFiducialLocator(tester.GetUserControlCameraAndFiducialRecognitionParameters(null, null, true, false, true), 
                                                    owner, fiducial.FiducialName, tester, fiducial.FiducialImage, EnableManualFiducial);

                                                win.ShowDialog();
                                                result = win.LocatorResult;
                                            }
                                            catch (Exception exp)
                                            {
                                                Utils.HandleException(exp);
                                            }
                                            return;
                                                  });

                            });
                        });
                });

            return result;
        }

        /// <summary>
        /// Calculate base position with offset = must correspond to IDS PositionControl.TeachTool
        /// 
        /// </summary>
        /// <param name="fpo"></param>
        /// <param name="rbp"></param>
        /// <param name="ptc"></param>
        /// <returns></returns>
        private Position CalculateBasePositionSimplified(Position fpo, Position rbp, BasePELVILIAVector ptc)
        {
            // Tool start equals the found camera position plus the fiducial's offset minus the
            // tool-to-camera offset, for X, Y and Z. P is always 0.
            Position position = new Position
            {
                // Absolute position of fiducial + (current position - tco) 
                x = fpo.x + (rbp.x - ptc.x),
                y = fpo.y + (rbp.y - ptc.y),
                z = fpo.z + (rbp.z - ptc.z),
                p = 0
            };

            return position;
        }

        /// <summary>
        /// Adds (rbp − ptc) to ppo with P set to p, then subtracts offsetX, offsetY and offsetP. Z
        /// is not corrected. Example: ppo (100, 50, 10), rbp (40, 10, 5), ptc (30, -5, 2), offsets
        /// (0.1, -0.2) give (109.9, 65.2, 13).
        /// </summary>
        private Position CalculateBasePositionWithOffset(BasePELVILIAVector ptc, Position ppo, Position rbp, double p, double offsetX, double offsetY, double offsetP)
        {
            // get distance to fiducial (movement between this two points)
            Position tmppos = new Position
            {
                x = rbp.x - ptc.x,
                y = rbp.y - ptc.y,
                z = rbp.z - ptc.z,
                p = rbp.p
            };

            // calculate fiducial position
            Position fidpos = new Position
            {
                x = ppo.x + tmppos.x,
                y = ppo.y + tmppos.y,
                z = ppo.z + tmppos.z,
                p = p
            };

            // Difference between fiducial position and current position should be zero regarding X and Y
            Position position = new Position
            {
                x = fidpos.x - offsetX,
                y = fidpos.y - offsetY,
                z = fidpos.z,
                p = fidpos.p - offsetP
            };

            return position; 
        }

        /// <summary>
        /// Perform rotational fiducial
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="remoteErrorDisplay"></param>
        /// <param name="owner"></param>
        /// <param name="foundToolPos"></param>
        /// <param name="movSpeed"></param>
        /// <param name="safeZheight"></param>
        /// <returns></returns>
        public ReferenceVector FindRotationalFiducial(ITester tester, IRemoteErrorDisplay remoteErrorDisplay, Window owner, Position foundToolPos, UIElement baseControl, Velocity movSpeed, double safeZheight)
        {
            // The joystick path needs only PositionForRotationalCorrection; the camera path needs
            // at least one rotational fiducial, otherwise null is returned.
            if (!UseCamera)
                return ManualRotationalReference(tester, foundToolPos, movSpeed, safeZheight);

            if (RotationalFiducials == null || RotationalFiducials.Count == 0)
                return null;

            return CameraRotationalReference(tester, remoteErrorDisplay, owner, foundToolPos, movSpeed, safeZheight, baseControl);
        }

        private Position CalculateRotationalPosition(Position pos, Position rot)
        {
            Position position = null;
            // The stored record is checked for FiducialOk; only a relative move with a valid
            // earlier result takes the first branch.
            FiducialPosition fidstartpos = FindFiducial();

            if (IsRelativeMove && (fidstartpos != null) && fidstartpos.FiducialOk)
            {
                Position distdelta = SubstractPositions(ProgrammedFiducialStartPosition, pos);
                Position posmodstart = AddPosition(ProgrammedFiducialStartPosition, rot);
                position = AddPosition(distdelta, CalculateMovementPosition(posmodstart, IsRelativeMove));
            }
            else
            {
                // Absolute case or no valid earlier result: the rotational target is the found
                // position plus the stored offset. Example: (100, 50, 10) plus (40, 0, 0) gives
                // (140, 50, 10).
                position = AddPosition(pos, rot);
            }

            return position;
        }

        private ReferenceVector ManualRotationalReference(ITester tester, Position foundToolPos, Velocity movSpeed, double safeZHeight)
        {
            var runsettings = GetActiveRunSettings();

            ReferenceVector result = null;

            // Copy of the found tool position so the position read after jogging can be compared
            // against it.
            Position position1 = new Position(foundToolPos);
            Position refrotpos = PositionForRotationalCorrection;

            if (position1 != null && refrotpos != null)
            {
                if ((!tester.RunningAutomation))
                    return null;

                Position posproposal = CalculateRotationalPosition(position1, refrotpos);

                // we need an unsafeZ height
                tester.GotoPositionWithFlyHeight(posproposal, safeZHeight);

                if ((!tester.RunningAutomation))
                    return null;

                // drive with joystck to fiducial
                Position position2 = null;
                BaseXYZPVector modvec = null;

                TesterServices.WaitOnJoystickTestButton (tester, GetActiveRunSettings() , Resources.Rotational_fiducial, true, runsettings.Cancellation);

                if ((!tester.RunningAutomation))
                    return null;

                position2 = tester.GetPosition();

                // calculate x/y movement
                modvec = new BaseXYZPVector
                {
                    x = position2.x - position1.x,
                    y = position2.y - position1.y,
                    z = position2.z - position1.z,
                    p = 0
                };

                result = new ReferenceVector(new BaseXYVector(), new BaseXYVector());
                // calculate the reference lines
                result = new ReferenceVector(refrotpos, modvec);

                double tolerance = 0;
                if (result != null)
                {
                    // An out-of-tolerance result returns null before the move back, leaving the
                    // tool at the rotational mark.
                    result.Calculate();
                    if (!result.Verify(Tolerance, out tolerance))
                        return null;
                }

                // move back to stage position
                if ((!tester.RunningAutomation))
                    return null;

                // The tool returns to the found base position at fly height after a successful
                // check.
                tester.GotoPositionWithFlyHeight(foundToolPos, safeZHeight);
            }

            return result;
        }

        private ReferenceVector CameraRotationalReference(ITester tester, IRemoteErrorDisplay remoteErrorDisplay, Window owner, Position foundToolPos, Velocity movSpeed,
            double safeZHeight, UIElement baseControl)
        {
            Position rotpos = null;
            ReferenceVector result = null;

            ICameraApi cAPI = tester.CameraFromStagePosition(FiducialCameraPosition);
            if (cAPI != null)
            {
                bool isactive = cAPI.IsActive;
                if (!isactive)
                    cAPI.Activate();

                cAPI.KeepAlive = true;
                try
                {
                    FormatterLengthToUserPreference formatter = new FormatterLengthToUserPreference();

                    // Base camera offset, used as the start point of both the programmed and the
                    // measured vector.
                    Position pos1 = CalculateBaseCameraPositionWithOffset();

                    int index = 0;
                    int maxindex = RotationalFiducials.Count;

                    List<Fiducial> tmprfid = new List<Fiducial>(RotationalFiducials);
                    // Same ordering and IndexOf mapping as the base search, with
                    // SelectedRotationalFiducial set so the offset helper reads this fiducial.
                    tmprfid.Sort(new FiducialOrderComparerDescending());

                    foreach (Fiducial fiducial in tmprfid)
                    {
                        if (!tester.RunningAutomation)
                            return null;

                        SetRunAutomationMessage(string.Format("Performing rotational fiducial {0}", Name));

                        var selpos = RotationalFiducials.IndexOf(fiducial);
                        if (selpos == -1)
                            break;

                        SelectedRotationalFiducial = selpos;

                        tester.ApplyCameraParameters(cAPI, fiducial.ExposureParameters, fiducial.FiducialImage, fiducial.TheFiducialParameters);

                        bool proceed = false;

                        // Computed once per fiducial; the manual answers below change this object,
                        // so later passes of the loop move to the adjusted target.
                        Position dist = CalculateRotationalCameraPositionWithOffset();

                        if (dist != null)
                        {
                            do //(!proceed)
                            {

                                if (!tester.RunningAutomation)
                                    return null;
                                // calculate realtive position = startposition - programmed fiducial positon

                                rotpos = new Position
                                {
                                    x = foundToolPos.x - dist.x,
                                    y = foundToolPos.y - dist.y,
                                    z = foundToolPos.z - dist.z
                                };

                                // From the tool position the move uses fly height and leaves P
                                // unchanged; when already under a camera, the current P is copied
                                // into the target and a direct move is made.
                                if (tester.IsAtToolPosition)
                                {
                                    // use robot arm to move to fid position
                                    if (!tester.RunningAutomation)
                                        return null;

                                    tester.GotoPositionWithFlyHeight(new PositionWithEnabledAxes(rotpos) { MoveP = false}, movSpeed,
                                        safeZHeight, true);
                                    tester.SetStagePosition(FiducialCameraPosition);

                                    if (!tester.RunningAutomation)
                                        return null;
                                }
                                else
                                {
                                    if (!tester.RunningAutomation)
                                        return null;
                                    rotpos.p = tester.GetPosition().p;
                                    tester.GotoPosition(rotpos, movSpeed);

                                    if (!tester.RunningAutomation)
                                        return null;
                                }

                                if (rotpos != null)
                                {
                                    Position position2 = dist;

                                    if (pos1 != null && position2 != null)
                                    {
                                        if (!tester.RunningAutomation)
                                            return null;

                                        bool fidOk = false;

                                        //< Instead of p we use the x and y movements to correct the first fiducial
                                        BaseXYVector modvecxy = new BaseXYVector
                                                {
                                                    x = position2.x - pos1.x,
                                                    y = position2.y - pos1.y
                                                };

                                        double offsetX, offsetY, offsetP;

                                        fidOk = FindFiducial(tester, owner, FiducialCameraPosition, fiducial, EnableManualFiducial, UseCameraAutoFocusForRotation, baseControl,
                                            out offsetX, out offsetY, out offsetP);

                                        if (fidOk)
                                        {
                                            if (!tester.RunningAutomation)
                                                return null;

                                            // do automatic zero
                                            Utils.ClearReportProgress();

                                            // Measured vector is (dist − camera offsets) − pos1.
                                            // Example: pos1 (2, 3), dist (52, 3), offsets (0.1,
                                            // -0.4) give programmed (50, 0) and corrected (49.9,
                                            // 0.4).
                                            Position pos1corrected = new Position(pos1);
                                            Position pos2corrected = new Position
                                            {
                                                x = position2.x - offsetX,
                                                y = position2.y - offsetY,
                                                z = rotpos.z,
                                                p = rotpos.p
                                            };

                                            BaseXYZPVector modveccorrected = new BaseXYZPVector
                                            {
                                                x = pos2corrected.x - pos1corrected.x,
                                                y = pos2corrected.y - pos1corrected.y
                                            };

                                            SetLogAutomationMessage(string.Format("Rotational offset = ({0},{1})",
                                                 formatter.Convert(offsetX, typeof(string), null, UnitLengthPreset.Culture),
                                                 formatter.Convert(offsetY, typeof(string), null, UnitLengthPreset.Culture)));
                                            SetLogAutomationMessage(string.Format("Base vector : {0}, corrected vector {1}", modvecxy, modveccorrected));
                                            // The corrected vector comes first and the programmed
                                            // vector second; Calculate is called before the
                                            // reference is returned.
                                            result = new ReferenceVector(modveccorrected, modvecxy);

                                            if (result != null)
                                                result.Calculate();

                                            proceed = true;
                                        }
                                        else
                                        {
                                            // jetzt noch testen ob es noch weiterhin Fiducial in der Liste gibt
                                            if (index < maxindex - 1)
                                            {
                                                proceed = true;
                                            }
                                            else
                                            {
                                                // in erstem Versuch
                                                if (!tester.RunningAutomation)
                                                    return null;

                                                if (result == null)
                                                {
                                                    // jetzt die manuellen Fiducial zeigen
                                                    // let the fiducialimage appear
                                                    if (!tester.RunningAutomation)
                                                        return null;

                                                    Position currentposori = tester.GetPosition();
                                                    try
                                                    {
                                                        double max = currentposori.p;

                                                        // jetzt müsste die Fiducial Kontrolle angezeigt werden, dalvitix der man den Fiducial führt
                                                        // das Fiducial zu finden und dann ein Ok
                                                        ENFiducialLocatorResult locatorresult = PerformManualFiducial(tester, remoteErrorDisplay, fiducial, baseControl, owner);
                                                        if (locatorresult == ENFiducialLocatorResult.Cancel)
                                                        {
                                                            proceed = true;
                                                            result = null;
                                                        }
                                                        else if (locatorresult == ENFiducialLocatorResult.ConfirmVerify)
                                                        {
                                                            // ConfirmVerify shifts the target by the operator's
                                                            // stage movement, so the next loop pass moves to the
                                                            // adjusted spot and tries automatic recognition
                                                            // again.
                                                            Position currentpos1 = tester.GetPosition();
                                                            offsetX = currentpos1.x - currentposori.x;
                                                            offsetY = currentpos1.y - currentposori.y;
                                                            offsetP = currentpos1.p - currentposori.p;

                                                            // korrigiere deine Position, damit beim nächsten Versuch das Fiducial on ist
                                                            // beside X and Y correct just P
                                                            // correct position for next automatic fiducial
                                                            dist.x += offsetX;
                                                            dist.y += offsetY;
                                                            dist.p += offsetP;
                                                        }
                                                        //< now we take the first and second fiducial to calculate the rotational offset
                                                        else if (locatorresult == ENFiducialLocatorResult.Confirm)
                                                        {
                                                            Utils.ClearReportProgress();
                                                            Position currentpos1 = tester.GetPosition();
                                                            // Confirm applies the same shift and builds the
                                                            // reference from the adjusted target minus pos1 in
                                                            // place of a measured offset.
                                                            offsetX = currentpos1.x - currentposori.x;
                                                            offsetY = currentpos1.y - currentposori.y;
                                                            offsetP = currentpos1.p - currentposori.p;

                                                            dist.x += offsetX;
                                                            dist.y += offsetY;
                                                            dist.p += offsetP;
                                                            //< now calculate rotationalreference

                                                            result = new ReferenceVector(new BaseXYZPVector { x = dist.x - pos1.x, y = dist.y - pos1.y }, modvecxy);
                                                            if (result != null)
                                                                result.Calculate();
                                                            proceed = true;
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Utils.HandleException(e);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            } while (proceed == false);

                            if (result != null)
                                break;

                            ++index;
                        }

                    }
                }
                finally
                {
                    if (!isactive)
                        cAPI.DeActivate();
                    cAPI.KeepAlive = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Image-based recognition. Offsets start at 0, so any failure returns false with zero
        /// offsets; exceptions are handled and reported as false.
        /// </summary>
        private bool FindFiducial(ITester tester, Window owner, StagePosition fiducialCameraPosition, bool manual, bool autofocus, UIElement baseControl, out double offsetX, out double offsetY, out double offsetP)
        {
            offsetX = 0;
            offsetY = 0;
            offsetP = 0;
            bool fidOk = false;
            try
            {
                ICameraApi subicapi = tester.CameraFromStagePosition(fiducialCameraPosition);
                if (subicapi != null)
                {
                    try
                    {
                        if (manual)
                        {
                            if (!tester.RunningAutomation)
                                return false;
                            if (tester.AbortInProgress)
                                return false;

                            SetRunAutomationMessage(string.Format("Manual fiducial under camera {0}. Loading and checking fiducial: {1}.", fiducialCameraPosition, Name));

                            // In manual mode up to two pictures are taken, but fidOk is never set
                            // on this branch, so the method returns false and the caller tries the
                            // next fiducial or opens the locator.
                            for (int retry = 0; retry < 2; retry++)
                            {
                                try
                                {
                                    tester.TakePictureGetOffsetOfFiducialInInMeters(subicapi, out offsetX, out offsetY, autofocus);
                                    break;
                                }
                                catch (ImageProcessingException e)
                                {
                                    Utils.HandleException(e);
                                }
                            }
                        }
                        else
                        {
                            // get the image

                            SetRunAutomationMessage(string.Format("Fiducial under camera {0}. Loading and checking fiducial: {1}.", fiducialCameraPosition, Name));

                            // Automatic mode makes up to three rounds of two pictures, so at most
                            // six attempts; abort checks run before each round.
                            for (int maxretry = 1; maxretry < 4; maxretry++)
                            {
                                if (!tester.RunningAutomation)
                                    return false;
                                if (tester.AbortInProgress)
                                    return false;

                                double offsetxsub = 0;
                                double offsetysub = 0;
                                try
                                {
                                    // try 2 times automatically
                                    for (int retry = 0; retry < 2; retry++)
                                    {
                                        try
                                        {
                                            tester.TakePictureGetOffsetOfFiducialInInMeters(subicapi, out offsetxsub, out offsetysub, autofocus);
                                            fidOk = true;
                                            break;
                                        }
                                        catch (ImageProcessingException e)
                                        {
                                            Utils.HandleException(e);
                                        }
                                    }
                                }
                                catch (FindFiducialException e)
                                {
                                    Utils.HandleException(e);
                                }
                                catch (Exception e)
                                {
                                    Utils.HandleException(e);
                                }

                                if (fidOk)
                                {
                                    // Offsets start at zero and are added once, because the loop
                                    // breaks on the first successful picture.
                                    offsetX += offsetxsub;
                                    offsetY += offsetysub;
                                    break;
                                }
                                else
                                    continue;
                            }

                            // everything was tested, so then we should perform a manual fiducial...
                            if (fidOk == false)
                            {
                                return false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }

                    if (!tester.RunningAutomation)
                        return false;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }

            return fidOk;
        }

        /// <summary>
        /// Recognition through the interface matching FiducialType. Up to nine attempts, each with
        /// optional autofocus and a new picture; a failed recognition waits one second, while a
        /// failed picture retries at once. Exceptions give false.
        /// </summary>
        public bool FindHalconFiducial(ITester tester, Fiducial fiducial, StagePosition fiducialCameraPosition, bool autofocus, CancellationToken cancelationToken, out double offsetX, out double offsetY, out double offsetP)
        {
            offsetX = 0;
            offsetY = 0;
            offsetP = 0;
            bool fidOk = false;
            try
            {
                if (!tester.RunningAutomation)
                    return false;

                ICameraApi subicapi = tester.CameraFromStagePosition(fiducialCameraPosition);
                if (subicapi != null)
                {
                    var fidapi = tester.FiducialRecognitionApis.Find((f) => { return f.TypeName == FiducialType; });
                    if (fidapi != null)
                    {
                        double pixelsizex, pixelsizey;
                        subicapi.GetPixelSizes(out pixelsizex, out pixelsizey);

                        string fileId;
                        for (int retry = 1; retry < 10; retry++)
                        {
                            SetRunAutomationMessage(string.Format("Fiducial under camera {0} with Halcon. Loading and checking fiducial: {1}, try number {2}.", fiducialCameraPosition, Name, retry));
                            if (autofocus)
                                tester.FindFocusUnconditionally(subicapi, cancelationToken);

                            if (!tester.RunningAutomation)
                                return false;

                            if (MakeHalconPicture(FiducialCameraPosition, out fileId))
                            {
                                double offsetXFiducial = 0, offsetYFiducial = 0;
                                fidOk = fidapi.GetFiducial(fileId, fiducial.TheFiducialParameters, fiducial.FiducialResult,
                                    out offsetXFiducial, out offsetYFiducial, out offsetP);
                                if (fidOk)
                                {
                                    // Pixel results are scaled by the camera's pixel sizes, and Y
                                    // changes sign. Example: 12 and 8 pixels at 0.005 per pixel
                                    // give X 0.06 and Y -0.04. offsetP comes from the recognition
                                    // call unchanged.
                                    offsetX = offsetXFiducial * pixelsizex;
                                    offsetY = (-1) * offsetYFiducial * pixelsizey;
                                    break;
                                }
                                else
                                {
                                    System.Threading.Thread.Sleep(1000);
                                    if (!tester.RunningAutomation)
                                        return false;

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }

            return fidOk;
        }

        private bool FindFiducial(ITester tester, Window owner, StagePosition fiducialCameraPosition, Fiducial fiducial,
            bool manual, bool autofocus, UIElement baseControl, out double offsetX, out double offsetY, out double offsetP)
        {
            offsetX = 0;
            offsetY = 0;
            offsetP = 0;
            bool fidOk = false;

            // Fiducials with a stored image use the image-based overload; those without one go
            // through FindHalconFiducial with the run's cancellation token.
            if (fiducial.FiducialImage != null)
            {
                fidOk = FindFiducial(tester, owner, fiducialCameraPosition,  manual, autofocus, baseControl,
                    out offsetX, out offsetY, out offsetP);
            }
            else
            {
                var runsettings = GetActiveRunSettings();
                fidOk = FindHalconFiducial(tester, fiducial, fiducialCameraPosition, autofocus, runsettings.Cancellation,
                    out offsetX, out offsetY, out offsetP);
            }
            return fidOk;
        }

        /// <summary>
        /// 
        /// Get absolute fiducial position
        /// </summary>
        /// <returns></returns>
        internal Position GetFiducialPosition(Position start)
        {
            Position toolPosRef;
            // Once a valid result is stored under Name, the measured start replaces the programmed
            // start as the reference. Relative entries add the given offset to it; absolute
            // entries return the reference unchanged.
            if ((GetFiducialPosition(Name)?.FiducialOk) ?? false)
                toolPosRef = GetFiducialPosition(Name).StartPosition;
            else
                toolPosRef = ProgrammedFiducialStartPosition;

            if (IsRelativeMove)
                return AddPosition(toolPosRef, start);
            else
                return toolPosRef;
        }

    }
}
