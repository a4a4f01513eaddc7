/*
 * Defines an automation step that moves a tester's tool to a test point and runs a measurement
 * there, optionally at a point along a wire between a start point and an end point. The start
 * point lives in the inherited MovePosition. The end point is a stored offset: it is added to the
 * start point, or, when EndPointParentName names a fiducial entry in the same branch, to that
 * fiducial's position. The SetEndPoint flag decides which point Position, CalculatePosition,
 * Refresh and MoveTo work on, and the Calculate and Refresh methods set it for the length of a
 * helper call and restore it in finally blocks. ExecuteAsync derives the test point from both
 * positions and the percentage and side settings, passes through a safe Z height, moves to the
 * point and runs the test, wrapped in autohook settings when wire detect mode is on.
 */
namespace AutomationModel.Entries
{
    using AutomationModel.Helpers;
    using AutomationModel.Services;
    using AutomationModel.ViewModels;
    using AutomationModel.Views;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Xml.Serialization;
    using WELRORA.MoveApi;
    using WELRORA.SharedClasses;

    /// <summary>
    /// test entry
    /// </summary>
    [Serializable]
    public class TestAtPositionEntry : TestEntry, IAutomationEntryWithPosition, IAutomationEntryWithEndPoint, IToolToCameraProvider
    {
        /// <summary>
        /// Not serialized, because the property over it is XmlIgnore; it only raises change
        /// notifications when assigned.
        /// </summary>
        private SetFiducialEntry _startPointSetFiducial;
        private bool _isRelativeMove;
        private double _distanceFrom;
        private double _safeZheight;
        private bool _useZHeightCorrection;
        private double _relativZHeightCorrection;

        /// <summary>
        /// When true, an end point is used and tests run through autohook along the wire.
        /// </summary>
        private bool _wireDetectMode;
        /// <summary>
        /// Selects which point Position, CalculatePosition, Refresh and MoveTo act on: false means
        /// the start point, true means the end point.
        /// </summary>
        private bool _setEndPoint;
        /// <summary>
        /// Persisted name of the fiducial entry that the end point is an offset from;
        /// EndPointSetFiducial resolves it again on each read.
        /// </summary>
        private string _endPointParentName;

        /// <summary>
        /// Gets the type name.
        /// </summary>
        [XmlIgnore]
        public override string TypeName

        {
            get { return Resources.Test_at_position; }
        }

        /// <summary>
        /// Indicates whether 'Edit move' should be added to context menu of GUI tree view
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditMove => true;

        /// <summary>
        /// Indicates whether 'Edit refresh' should be added to context menu of GUI tree view
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditRefresh => true;

        /// <summary>
        /// This position is deprecated. It has been replaced by StartPoint
        /// This property only is kept for backwards compatibility
        /// </summary>
        [XmlIgnore]
        public virtual Position StartPoint
        {
            // Start point and MovePosition are the same storage, so writing either one changes
            // both.
            get { return MovePosition; }
            set { MovePosition = value; }
        }

        /// <summary>
        /// This position is deprecated. It has been replaced by EndPoint
        /// This property only is kept for backwards compatibility
        /// </summary>
        [XmlIgnore]
        public Position Position
        {
            get
            {
                // The point returned follows SetEndPoint at the moment of the call, which is why
                // the Calculate and Refresh methods flip SetEndPoint before calling shared
                // helpers.
                return SetEndPoint ? this.EndPoint : this.StartPoint;
            }

            set
            {
                // Coordinates are copied into the existing object instead of replacing the
                // reference, so code holding the EndPoint or StartPoint instance sees the new
                // values. Writes made through this property raise no EndPoint change notification.
                if (SetEndPoint)
                {
                    if (EndPoint == null)
                    {
                        EndPoint = new Position();
                    }
                    EndPoint.x = value.x;
                    EndPoint.y = value.y;
                    EndPoint.z = value.z;
                    EndPoint.p = value.p;
                }
                else
                {
                    StartPoint.x = value.x;
                    StartPoint.y = value.y;
                    StartPoint.z = value.z;
                    StartPoint.p = value.p;
                }
            }
        }


        /// <summary>
        /// Gets or sets the setfiducial position as start point.
        /// </summary>
        /// <value>The position.</value>
        [XmlIgnore]
        public SetFiducialEntry StartPointSetFiducial
        {
            get { return _startPointSetFiducial; }
            set
            {
                _startPointSetFiducial = value;
                this.OnPropertyChanged("StartPointSetFiducial");
            }
        }

        /// <summary>
        /// Gets the setfiducial position as end point.
        /// </summary>
        /// <value>The position.</value>
        [XmlIgnore]
        public SetFiducialEntry EndPointSetFiducial
        {
            // Resolved by a branch search on every read, so the result is null until
            // EndPointParentName matches a fiducial entry in this entry's branch.
            get { return this.GetEndPointParentFromParentName(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TestAtPositionEntry" /> is relative.
        /// </summary>
        /// <value><c>true</c> if relative; otherwise, <c>false</c>.</value>
        public bool IsRelativeMove
        {
            get { return _isRelativeMove; }
            set
            {
                _isRelativeMove = value;
                this.OnPropertyChanged("IsRelativeMove");
            }
        }

        private bool _highSpeedMove = true;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TestAtPositionEntry" /> uses high speed move.
        /// Default value true
        /// </summary>
        /// <value><c>true</c> if high speed move; otherwise, <c>false</c>.</value>
        public bool HighSpeedMove
        {
            get { return _highSpeedMove; }
            set
            {
                _highSpeedMove = value;
                this.OnPropertyChanged("HighSpeedMove");
            }
        }

        /// <summary>
        /// Never replaced by the setter below, which only copies coordinates into this instance, so
        /// the reference stays stable for the life of the entry.
        /// </summary>
        private Position _endPoint = new Position();

        /// <summary>
        /// Gets or sets the second position .
        /// </summary>
        /// <value>The position.</value>
        public Position EndPoint
        {
            get { return _endPoint; }
            set
            {
                // A null assignment resets the point to all zeros in place; a notification is
                // raised only when the point was not already equal to a new Position.
                if (value == null)
                {
                    if (!_endPoint.Equals(new Position()))
                    {
                        _endPoint.x = 0;
                        _endPoint.y = 0;
                        _endPoint.z = 0;
                        _endPoint.p = 0;
                        this.OnPropertyChanged("EndPoint");
                    }
                }
                else
                {
                    // The notification fires only when Equals reports a difference, so assigning
                    // an equal point is silent.
                    if (!value.Equals(_endPoint))
                    {
                        _endPoint.x = value.x;
                        _endPoint.y = value.y;
                        _endPoint.z = value.z;
                        _endPoint.p = value.p;
                        this.OnPropertyChanged("EndPoint");
                    }
                }
            }
        }

        /// <summary>
        /// Default of 50 places the test point half way from start to end, according to the
        /// property description.
        /// </summary>
        private double _distanceFromStartPointAsPercentage = 50;
        /// <summary>
        /// Gets or sets a value indicating the part of distance from start position to end position
        /// 50% means middle, 0 means start, 100 means end
        /// </summary>
        public double DistanceFromStartPointAsPercentage
        {
            get { return _distanceFromStartPointAsPercentage; }
            set
            {
                // Like the other setters here, it raises change notifications only on a real
                // change, so the editor is not refreshed for repeated equal values.
                if (_distanceFromStartPointAsPercentage != value)
                {
                    _distanceFromStartPointAsPercentage = value;
                    this.OnPropertyChanged("DistanceFromStartPointAsPercentage");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance from start Position to the start measurement position.
        /// </summary>
        public double DistanceFrom
        {
            get { return _distanceFrom; }
            set
            {
                if (_distanceFrom != value)
                {
                    _distanceFrom = value;
                    this.OnPropertyChanged("DistanceFrom");
                }
            }
        }

        /// <summary>
        /// Gets or sets the safe Z height lower than start position.
        /// </summary>
        public double SafeZheight
        {
            // A value above zero is subtracted from the test point's Z in MoveToSafeZHeight; zero
            // or below makes that method use the run settings' SafeZHeight instead.
            get { return _safeZheight; }
            set
            {
                if (_safeZheight != value)
                {
                    _safeZheight = value;
                    this.OnPropertyChanged("SafeZheight");
                }
            }
        }

        /// <summary>
        /// Indicates to use a Z height correction
        /// The correction height is relative to the Z position of the EasyAutomation tool
        /// Tool to wire position has to be defined in teh EasyAutomation
        /// </summary>
        public bool UseZHeightCorrection
        {
            get { return _useZHeightCorrection; }
            set
            {
                if (_useZHeightCorrection != value)
                {
                    _useZHeightCorrection = value;
                    this.OnPropertyChanged("UseZHeightCorrection");
                }
            }
        }

        /// <summary>
        /// Gets or sets the relative Z height from start position to test point
        /// </summary>
        public double RelativZHeightCorrection
        {
            // Subtracted from the test point's Z in MoveToTestPosition, and only while
            // UseZHeightCorrection is true.
            get { return _relativZHeightCorrection; }
            set
            {
                if (_relativZHeightCorrection != value)
                {
                    _relativZHeightCorrection = value;
                    this.OnPropertyChanged("RelativZHeightCorrection");
                }
            }
        }

        /// <summary>
        /// Sets the mode to wire detect mode. 
        /// Mostly there is zero distance between fiducial position and actual wire position.
        /// The distance from  the wire is at the second bond and is calculate from first to second bond.
        ///  set point is 0,0,0,0
        /// </summary>
        /// <value>When set to <c>true</c> [wire detect mode].</value>
        public bool WireDetectMode
        {
            get { return _wireDetectMode; }
            set
            {
                if (_wireDetectMode != value)
                {
                    _wireDetectMode = value;

                    // Ensures an end point exists once wire detect mode is switched on.
                    if (_wireDetectMode)
                    {
                        if (EndPoint == null)
                        {
                            EndPoint = new Position();
                        }
                    }
                    this.OnPropertyChanged("WireDetectMode");
                }
            }
        }

        public bool SetEndPoint
        {
            get { return _setEndPoint; }
            set
            {
                if (_setEndPoint != value)
                {
                    _setEndPoint = value;
                    this.OnPropertyChanged("SetEndPoint");
                }
            }
        }

        /// <summary>
        /// Defaults to true. Passed to the autohook wrapper in ExecuteAsync and to the wire vector
        /// calculation in CalculateTestPosition.
        /// </summary>
        private bool _clockWise = true;
        /// <summary>
        /// Gets or sets a value indicating whether this loop is clock wise is not.
        /// Used to determine the loop, clock wise or not
        /// </summary>
        /// <value><c>true</c> if [clock wise]; otherwise, <c>false</c>.</value>
        public bool ClockWise
        {
            get { return _clockWise; }
            set
            {
                if (_clockWise != value)
                {
                    _clockWise = value;
                    this.OnPropertyChanged("ClockWise");
                }
            }
        }

        /// <summary>
        /// Defaults to true. Passed to the wire vector calculation to pick which side of the wire
        /// the test point is offset to.
        /// </summary>
        private bool _left = true;
        /// <summary>
        /// Gets or sets a value indicating whether test position is at left side of wire or right.
        /// </summary>
        /// <value><c>true</c> if left; otherwise, <c>false</c>.</value>
        public bool Left
        {
            get { return _left; }
            set
            {
                if (_left != value)
                {
                    _left = value;
                    this.OnPropertyChanged("Left");

                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the end point parent.
        /// </summary>
        /// <value>
        /// The name of the end point parent.
        /// </value>
        public string EndPointParentName
        {
            get { return _endPointParentName; }
            set
            {
                if (_endPointParentName != value)
                {
                    _endPointParentName = value;
                    this.OnPropertyChanged("EndPointParentName");
                }
            }
        }

        /// <summary>
        /// Method parameters are store here temporarily during 'Only test'.
        /// Make it possible to change method parameters for one measurement.
        /// </summary>
        public byte[] MethodParametersForThisMeasurement { get; set; }

        #region Constructor

        public TestAtPositionEntry()
        {
            // Tags the entry with its command type, which both constructors rely on because the
            // second one chains to this one.
            this.CommandType = (byte)ENAutomationCommandTypes.TestAtPosition;
        }

        public TestAtPositionEntry(bool useLatestSettings) : this()
        {
            if (useLatestSettings)
            {
                // Overwrites the defaults with the values kept by
                // LatestSettingsForTestAtPosition.Remember, which RefreshEndPosition calls after
                // it changes the end point.
                LatestSettingsForTestAtPosition.Restore(this);
            }
        }

        #endregion

        /// <summary>
        /// Opens dialog for selecting the second bond fiducial for this test 
        /// </summary>
        public bool SelectSecondBondFiducial(IndexedAutomationEntry indexedentry)
        {
            // The first lookup finds the fiducial that governs this entry, shown as the first
            // bond. The second collects every fiducial entry in the branch as second bond
            // candidates.
            var fiducial = FindFiducialHelpers.FindIndexedEntryWithFiducialFromIndexedEntry(indexedentry, false);
            List<SetFiducialEntry> entries = FindFiducialHelpers.FindFiducialEntriesForBranche(this, new List<SetFiducialEntry>());

            SetFiducialEntry entrywithfiducial = fiducial?.Item as SetFiducialEntry;

            // With no candidates, no dialog opens and the method returns false, so Refresh leaves
            // the end point untouched.
            if (entries != null && entries.Count > 0)
            {
                ViewModelFirstBondSecondBondFiducial vm = new ViewModelFirstBondSecondBondFiducial(entries, entrywithfiducial, this.EndPointSetFiducial);
                ViewWindowFirstBondSecondBondFiducial window = new ViewWindowFirstBondSecondBondFiducial();
                window.DataContext = vm;
                window.Owner = ViewModelAutomationCommands.Instance.GetEditorWindow();
                window.ShowDialog();
                // Cancelling returns false and keeps the old name. Confirming without a selection
                // stores a null name, which makes EndPointSetFiducial null, so the end point is
                // afterwards taken relative to the start point.
                if (vm.Confirmed)
                {
                    this.EndPointParentName = vm.SecondBondFiducial?.Name;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the position to the current machine position.
        /// </summary>
        public override void Refresh(IndexedAutomationEntry indexedEntry)
        {
            // The indexed entry is attached for the duration of the refresh and cleared at the
            // end, also when no tool position is available.
            this.SetIndexedAutomationEntry(indexedEntry);
            bool updaterequired = false;
            Position curpos = this.GetToolPosition();
            if (curpos != null)
            {
                if (WireDetectMode && SetEndPoint)
                {
                    // The dialog must run on the dispatcher thread, so it is invoked there. The
                    // end point is only refreshed when the user confirms a second bond fiducial.
                    WELRORA.Wpf.MVVM.TaskServices.PerformInvokeDispatcherAction(() => { updaterequired = this.SelectSecondBondFiducial(indexedEntry); }, "Refresh", true);
                    if (updaterequired)
                    {
                        this.RefreshEndPosition(curpos, indexedEntry);
                    }
                }
                else
                {
                    updaterequired = true;
                    // Outside the end point case the start point is always refreshed, using the
                    // current tool position.
                    this.RefreshStartPosition(curpos, indexedEntry);
                }
                if (updaterequired)
                {
                    // Copies whichever point Position maps to under the current SetEndPoint,
                    // keeping later calculations on the refreshed values.
                    this.MovePositionForCalculations = this.Position;
                }
            }
            ClearIndexedAutomationEntry();
        }

        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            // Outside wire detect end point mode, the start point is resolved like a normal move,
            // through the shared helper with the IsRelativeMove flag.
            if (WireDetectMode && SetEndPoint && this.EndPoint != null)
            {
                if (this.EndPointSetFiducial == null)
                {
                    // Without an end fiducial the end point is an offset from the start point. For
                    // example, a start of x 10, y 5 and an end point of x 2, y -1 gives x 12, y 4
                    // before the helper applies relative move and fiducial handling.
                    return CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative, new PositionWithIsRelative(Position.Add(this.StartPoint, this.EndPoint), this.IsRelativeMove, false), fiducialposition, calculatedstartpos);
                }
                else
                {
                    // With an end fiducial the absolute end position replaces the incoming
                    // position and is marked as not relative, so fiducialposition and
                    // calculatedstartpos play no part.
                    var entry = IndexedAutomationHelpers.GetFirstIndexedAutomationEntryFromEntry(this, ViewModelAutomationCommands.Instance.GetIndexedAutomation());
                    var position = CalculateEndPosition(entry, false);
                    poswithisrelative.Position = position;
                    poswithisrelative.IsRelative = false;
                    return poswithisrelative;
                }
            }
            return CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative, new PositionWithIsRelative(StartPoint, IsRelativeMove, false), fiducialposition, calculatedstartpos);
        }

        internal async Task ExecuteTestOnlyAsync(IndexedAutomationEntry indexedentry)
        {
            var sampledefinition = GetSampleDefinition();
            RunSettings runsettings = GetActiveRunSettings();
            try
            {
                // The one-shot parameters are swapped in only when they, the sample definition and
                // its method are all present and the method supports them. The finally block
                // checks the same condition, so the restore matches the swap even when the test
                // throws.
                if (MethodParametersForThisMeasurement != null && sampledefinition != null && sampledefinition.Method != null)
                {
                    if (sampledefinition.Method is WELRORA.CondorSigma.IMethodParametersForOneMeasurement method)
                    {
                        method.SetMethodParametersForOneMeasurement(MethodParametersForThisMeasurement);
                    }
                }

                TesterServices.UnSpread(GetTester(), runsettings);
                // Filters are removed and the stage is switched to the tool before both positions
                // are calculated. The end position is null unless wire detect mode is on, and
                // ExecuteTestAsync receives it that way.
                Parent.ToToolStagePosition(false);
                Position startpos = CalculateStartPosition(indexedentry, false);
                Position endpos = CalculateEndPosition(indexedentry, false);

                await ExecuteTestAsync(sampledefinition, startpos, endpos).ConfigureAwait(false);
            }
            finally
            {
                //Restore the method parameters
                if (MethodParametersForThisMeasurement != null && sampledefinition != null && sampledefinition.Method != null)
                {
                    if (sampledefinition.Method is WELRORA.CondorSigma.IMethodParametersForOneMeasurement method)
                    {
                        method.Restore();
                    }
                }
            }
        }

        /// <summary>
        /// Executes
        /// </summary>
        /// <param name="indexedentry"></param>
        /// <param name="useSafeZHeight">True indicates to always move to the save Z height else in case the tool is already at a safe Z height do not move up.</param>
        /// <returns></returns>
        public override async Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // The steps run in a fixed order: remove filters, calculate the test point, pass
            // through the safe Z height, move to the point, test, then lift again.
            this.SetIndexedAutomationEntry(indexedentry);
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();
            SampleDefinition sampledefinition = GetSampleDefinition();

            //  Uninstall all filters.
            TesterServices.UnSpread(GetTester(), runsettings);
            // The test point is calculated once. MoveToTestPosition changes its Z in place when Z
            // correction is on, so it must run after the safe height move has used the uncorrected
            // value.
            Position testpos = CalculateTestPosition(indexedentry);
            this.MoveToSafeZHeight(testpos, tester, runsettings, useSafeZHeight);

            this.MoveToTestPosition(testpos, tester, runsettings, false);

            // In skip test mode, or without a sample definition, the tool stays at the test point
            // and no test or final lift takes place.
            if (!runsettings.SkipTestMode && sampledefinition != null)
            {
                // When the method reports its OCAP condition as okay, the call ends here: no test
                // runs and the tool is not lifted.
                if (sampledefinition.Method.OCAPConditionOkay())
                {
                    return;
                }
                if (WireDetectMode)
                {
                    // Autohook parameters from the run settings take precedence over those of the
                    // method. Both autohook and positioning along the wire must be enabled, or the
                    // run stops with an AutoHookNotAvailable error.
                    var AutoHookParameters = runsettings.ActiveAutohookParameters ?? (sampledefinition.Method as WELRORA.CondorSigma.IMethodAutoHook)?.AutoHookParameters;
                    if (AutoHookParameters == null || !AutoHookParameters.EnableAutoHook || !AutoHookParameters.EnablePositionAlongWire)
                    {
                        throw new RunAutomationException("Test at position with endpoint requires autohook to be enabled and along the wire for the pull test or loopheight measurement. Please verify the method settings", AutomationApplicationErrors.AutoHookNotAvailable);
                    }
                    await AutohookSettings.WrapAroundOverruleAsync(() => this.ExecuteTestOnlyAsync(indexedentry), AutoHookParameters, this.ClockWise).ConfigureAwait(false);
                }
                else
                {
                    await this.ExecuteTestOnlyAsync(indexedentry).ConfigureAwait(false);
                }
                // Lifts from the tester's actual position after the test, not the calculated one,
                // and with useSafeHeight false.
                this.MoveToSafeZHeight(tester.GetPosition(true, true), tester, runsettings, false);
            }
            ClearIndexedAutomationEntry();
        }

        /// <summary>
        /// moves the sigma to the postion 
        /// </summary>
        /// <param name="indexedEntry"></param>
        public override Task MoveToAsync(IndexedAutomationEntry indexedEntry)
        {
            this.SetIndexedAutomationEntry(indexedEntry);
            // The move itself is synchronous, so the returned task is already complete, and safe Z
            // height handling is requested.
            this.MoveTo(indexedEntry, true);
            ClearIndexedAutomationEntry();
            return Task.CompletedTask;
        }

        private Position CalculateTestPosition(IndexedAutomationEntry indexedentry)
        {
            RunSettings runsettings = GetActiveRunSettings();
            SampleDefinition sampledefinition = GetSampleDefinition();
            Position startpos = CalculateStartPosition(indexedentry, false);
            Position endpos = CalculateEndPosition(indexedentry, false);
            // A null end position occurs outside wire detect mode, or when the end fiducial has no
            // indexed entry. In those cases the test runs at the start position and the
            // percentage, distance and side settings are not applied.
            if (endpos == null)
            {
                return startpos;
            }
            // The end-minus-start vector drives both the percentage point and the wire direction.
            // For example, a start x of 2 and an end x of 12 give a difference x of 10, which
            // together with the default 50 percent is handed to CalculateActualPercentagePosition.
            Position difference = Position.Subtract(endpos, startpos);
            Position actualtestpoint = CalculationsForPosition.CalculateActualPercentagePosition(startpos, difference, this.DistanceFromStartPointAsPercentage);

            var autoHookParameters = runsettings.ActiveAutohookParameters ?? (sampledefinition?.Method as WELRORA.CondorSigma.IMethodAutoHook)?.AutoHookParameters;
            // The flag passed is true when no autohook parameters exist or positioning along the
            // wire is off, and it is combined with DistanceFrom, ClockWise and Left to offset the
            // point from the wire.
            return CalculationsForPosition.CalculateDistanceFromWireVector(this.WireDetectMode, this.DistanceFrom, actualtestpoint, this.ClockWise, this.Left, autoHookParameters == null || !autoHookParameters.EnablePositionAlongWire, difference);
        }

        private void MoveToSafeZHeight(Position testPosition, ITester tester, RunSettings runSettings, bool useSafeHeight)
        {
            // When an enabled EasyAutomation is attached, no separate safe height move is made.
            EasyAutomation easyautomation = Parent?.EasyAutomation;
            if (easyautomation != null && easyautomation.IsEnabled)
            {
                return;
            }

            // Works on a copy, so the caller's test point keeps its Z.
            Position posatsafeheight = new Position(testPosition);

            if (this.SafeZheight > 0)
            {
                // A relative safe height: a test Z of 30 with SafeZheight 5 gives 25. Otherwise
                // the run settings' SafeZHeight is used as an absolute Z.
                posatsafeheight.z = posatsafeheight.z - this.SafeZheight;
            }
            else
            {
                posatsafeheight.z = runSettings.SafeZHeight;
            }
            TesterServices.GotoPosition(tester, runSettings, null, this, posatsafeheight, runSettings.MaxSpeed, useSafeHeight, false, false, true);
        }

        private void MoveToTestPosition(Position testpos, ITester tester, RunSettings runsettings, bool safeZHeight)
        {
            if (this.UseZHeightCorrection)
            {
                // Changes the caller's object in place: a Z of 30 with a correction of 2 becomes
                // 28.
                testpos.z = testpos.z - this.RelativZHeightCorrection;
            }

            //move back to to tool position, the intention is first to go the underlying microscope/man.pos. position
            //Because of the spreading and filters used when going from machine microscope center to toont stage position
            //spreading and filters are filled in the state correctly.
            if (!GetActiveRunSettings().ActionAndVerifyAtCurrentStagePoistion)
            {
                // Skipped when the run settings ask for actions at the current stage position, in
                // which case the stage is not switched before the move.
                this.Parent.ToToolStagePosition(true);
            }

            // Unlike the safe height move, this move passes the parent's EasyAutomation to
            // GotoPosition and first applies the EasyAutomation alignment height.
            testpos = this.EasyAutomationAlignmentHeightPosition(testpos);

            TesterServices.GotoPosition(tester, runsettings, this.Parent.EasyAutomation, this, testpos, runsettings.MaxSpeed, safeZHeight, false, false, true);
        }

        private void MoveTo(IndexedAutomationEntry indexedEntry, bool safeZHeight)
        {
            ITester tester = GetTester();
            RunSettings runsettings = GetActiveRunSettings();
            Parent.ToToolStagePosition(false);

            Position testpos;
            // Chooses the same point that CalculatePosition would resolve. If the chosen position
            // is null, no move happens.
            if (WireDetectMode && SetEndPoint && this.EndPoint != null)
            {
                testpos = CalculateEndPosition(indexedEntry, false);
            }
            else
            {
                testpos = CalculateStartPosition(indexedEntry, false);
            }

            if (testpos != null)
            {
                testpos = EasyAutomationAlignmentHeightPosition(testpos);
                TesterServices.GotoPosition(tester, runsettings, this.Parent.EasyAutomation, this, testpos, runsettings.MaxSpeed, safeZHeight, false, false, true);
            }
        }

        /// <summary>
        /// to string for debug and logging
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Test at position entry, Position {0}, {1}", this.EasyAutomationPosition(), this.Parameters());
        }

        /// <summary>
        /// Gets the sensor specific PELVILIA tool to camera offset
        /// </summary>
        /// <returns>
        /// ToolToCameraOffSet specific to camera sensor
        /// Return null if tool to camera offset is not enabled
        /// </returns>
        public virtual BasePELVILIAVector GetToolToCameraOffset(Position calcpos)
        {
            ITester tester = GetTester();
            // No offset is needed while the tester is already at the tool position.
            if (tester.IsAtToolPosition)
            {
                return null;
            }

            SetFiducialEntry fiducial = this.FindFiducialEntry();
            // When the stage is at the camera position recorded by this entry's fiducial, the
            // fiducial supplies the offset; otherwise the tester's sensor-specific offset for the
            // current stage position is used.
            if ((fiducial != null) && (tester.CurrentStagePosition == fiducial.FiducialCameraPosition))
            {
                return fiducial.GetToolToCameraOffset(calcpos);
            }
            else
            {
                return tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, calcpos, true);
            }
        }
        #region IAutomationEntryWithPosition

        public void GetPosition(out Position position, out bool isrelative)
        {
            // Always reports the start point, whatever SetEndPoint is set to.
            position = this.MovePosition;
            isrelative = this.IsRelativeMove;
        }

        public void SetPosition(Position position, bool isrelative)
        {
            // Writes the start point, the relative flag and the position used for calculations
            // together, so later calculations use the new point.
            this.MovePosition = position;
            this.IsRelativeMove = isrelative;
            this.MovePositionForCalculations = position;
        }
        public void SetIsRelative(bool isrelative)
        {
            this.IsRelativeMove = isrelative;
        }

        public bool CanCalculatePosition()
        {
            return true;
        }
        public bool IsContainer()
        {
            return false;
        }
        #endregion

        /// <summary>
        /// Calculates the position of the microscope when this entry was called.
        /// </summary>
        public Position CalculateStartPosition(IndexedAutomationEntry indexedentry, bool ignorefiducials = false)
        {
            // SetEndPoint is forced false for the helper call, so Position and CalculatePosition
            // resolve the start point. The finally block restores the caller's flag even when the
            // helper throws.
            Position curpos = null;
            bool saveendpoint = SetEndPoint;
            try
            {
                SetEndPoint = false;
                curpos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, ignorefiducials);
            }
            finally
            {
                SetEndPoint = saveendpoint;
            }
            return curpos;
        }

        public Position CalculateEndPosition(IndexedAutomationEntry indexedentry, bool ignorefiducials)
        {
            Position curpos = null;
            // Outside wire detect mode, or with no end point, the result is null.
            if (WireDetectMode && EndPoint != null)
            {
                bool saveendpoint = SetEndPoint;
                try
                {
                    SetEndPoint = true;
                    if (this.EndPointSetFiducial != null)
                    {
                        IndexedAutomationEntry endpointentry = IndexedAutomationHelpers.GetFirstIndexedAutomationEntryFromEntry(this.EndPointSetFiducial, ViewModelAutomationCommands.Instance.GetIndexedAutomation());
                        // Returns null when the end fiducial entry is not in the indexed
                        // automation. The finally block still restores SetEndPoint.
                        if (endpointentry == null)
                        {
                            return curpos;
                        }
                        FiducialPosition fiducialposition = EndPointSetFiducial.GetParent()?.GetFiducialPosition(EndPointSetFiducial.Name);
                        // With a valid fiducial measurement, the end point offset is rotated into
                        // the measured fiducial frame and added to the fiducial's start position.
                        if (!ignorefiducials && fiducialposition != null && fiducialposition.FiducialOk)
                        {
                            Position correction = fiducialposition.RotationCorrection.CalculateOriginalToFiducialPosition(EndPoint, false);
                            curpos = Position.Add(fiducialposition.StartPosition, correction);
                        }
                        else
                        {
                            // Without a usable measurement, the offset is added to the fiducial
                            // entry's calculated move. For example, a move of x 100, y 50 with an
                            // end point of x 3, y 4 gives x 103, y 54.
                            curpos = CalculateMoveHelpersForIndexedItems.CalculateMove(endpointentry, ignorefiducials);
                            curpos = Position.Add(curpos, this.EndPoint);
                        }
                    }
                    else
                    {
                        // Without an end fiducial, this entry's own move is calculated with
                        // SetEndPoint true, so CalculatePosition returns start plus end.
                        curpos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, ignorefiducials);
                    }
                }
                finally
                {
                    SetEndPoint = saveendpoint;
                }
            }
            return curpos;
        }


        public void RefreshStartPosition(Position curpos, IndexedAutomationEntry indexedentry)
        {
            bool saveendpoint = SetEndPoint;
            try
            {
                SetEndPoint = false;
                // The helper returns the correction between the current tool position and the
                // calculated one; null means nothing changes.
                Position diff = CalculateMoveHelpersForIndexedItems.RefreshPosition(indexedentry, curpos);
                if (diff != null)
                {
                    this.StartPoint = Position.Add(this.StartPoint, diff);
                }
            }
            finally
            {
                SetEndPoint = saveendpoint;
            }
        }

        public void RefreshEndPosition(Position curpos, IndexedAutomationEntry indexedentry)
        {
            bool saveendpoint = SetEndPoint;
            try
            {
                // SetEndPoint is true for the whole refresh, so the writes to Position below
                // update the end point.
                SetEndPoint = true;

                if (this.EndPointSetFiducial != null)
                {
                    IndexedAutomationEntry endpointentry = IndexedAutomationHelpers.GetFirstIndexedAutomationEntryFromEntry(this.EndPointSetFiducial, ViewModelAutomationCommands.Instance.GetIndexedAutomation());
                    FiducialPosition fiducial = this.EndPointSetFiducial.GetParent()?.GetFiducialPosition(this.EndPointSetFiducial.Name);

                    if (fiducial != null && fiducial.FiducialOk)
                    {
                        // Both positions ignore fiducials, so the current end position equals the
                        // fiducial entry's move plus EndPoint. The measured offset from the
                        // fiducial is rotated back into the original frame, and adding the
                        // difference makes EndPoint equal to that offset. For example, an EndPoint
                        // of x 3, y 4 and a rotated offset of x 5, y 2 leave EndPoint at x 5, y 2.
                        Position seconpoint = CalculateMoveHelpersForIndexedItems.CalculateMove(endpointentry, true);
                        Position currenttotest = CalculateEndPosition(indexedentry, true);
                        Position diff = Position.Subtract(curpos, fiducial.StartPosition);
                        diff = fiducial.RotationCorrection.CalculateFiducialToOriginalPosition(diff, true);
                        Position reldiff = Position.Subtract(Position.Add(seconpoint, diff), currenttotest);
                        if (reldiff != null)
                        {
                            this.Position = Position.Add(this.Position, reldiff);
                            // Stores these settings so that new entries built with
                            // useLatestSettings start from them.
                            LatestSettingsForTestAtPosition.Remember(this);
                        }
                    }
                    else
                    {
                        // Without a valid fiducial measurement, the end point is shifted by the
                        // helper's correction for the current tool position.
                        Position diff = CalculateMoveHelpersForIndexedItems.RefreshPosition(indexedentry, curpos);
                        if (diff != null)
                        {
                            this.Position = Position.Add(this.Position, diff);
                            LatestSettingsForTestAtPosition.Remember(this);
                        }
                    }
                }
                else
                {
                    Position diff = CalculateMoveHelpersForIndexedItems.RefreshPosition(indexedentry, curpos);
                    if (diff != null)
                    {
                        this.Position = Position.Add(this.Position, diff);
                        LatestSettingsForTestAtPosition.Remember(this);
                    }
                }
            }
            finally
            {
                SetEndPoint = saveendpoint;
            }
        }

        private SetFiducialEntry GetEndPointParentFromParentName()
        {
            if (!string.IsNullOrEmpty(this.EndPointParentName))
            {
                List<SetFiducialEntry> entries = FindFiducialHelpers.FindFiducialEntriesForBranche(this, new List<SetFiducialEntry>());
                if (entries != null)
                {
                    // The name comparison is exact, and with duplicate names the first fiducial
                    // found in the branch wins.
                    return entries.Find(s => { return s.Name == this.EndPointParentName; });
                }
            }
            return null;
        }
    }
}
