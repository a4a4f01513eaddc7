/*
 * Lets the operator move the stage to a point given as an offset from a stored reference point,
 * and maintain that reference point and the safe Z height. The target is computed on the UI thread
 * from ReferencePoint, RelativePosition and the ReverseX/ReverseY flags. Each machine action then
 * runs on a background task through CoreCondorSigma, and exceptions are reported by
 * Utils.HandleException. The handlers expect CoreCondorSigma to be set, which only the
 * two-argument constructor does. Access to the buttons and check boxes is applied on Loaded, from
 * the authorisations supplied for this control's Name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.MoveApi;
using WELRORA.SharedClasses.Users;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.CoreCondorSigma;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlMoveToRelativePositions.xaml
    /// </summary>
    public partial class UserControlMoveToRelativePositions : UserControlNotifyPropertyChanged, WELRORA.CondorSigma.IUserControlWithAuthorisations
    {
        private Position _referencePoint;
        private BaseXYZPVector _relativePosition;

        #region ReverseX

        /// <summary>
        /// Stored in Settings.Default rather than a field, so it shares its value with anything
        /// else reading that setting; PropertyChanged fires only on a change.
        /// </summary>
        public bool ReverseX
        {
            get => Settings.Default.ReverseXForRelativeMoves;
            set
            {
                if (Settings.Default.ReverseXForRelativeMoves != value)
                {
                    Settings.Default.ReverseXForRelativeMoves = value;
                    OnPropertyChanged(nameof(ReverseX));
                }
            }
        }

        #endregion ReverseX

        #region ReverseY

        /// <summary>
        /// Same pattern as ReverseX, for the Y offset.
        /// </summary>
        public bool ReverseY
        {
            get => Settings.Default.ReverseYForRelativeMoves;
            set
            {
                if (Settings.Default.ReverseYForRelativeMoves != value)
                {
                    Settings.Default.ReverseYForRelativeMoves = value;
                    OnPropertyChanged(nameof(ReverseY));
                }
            }
        }

        #endregion ReverseY

        #region ReferencePoint

        /// <summary>
        /// Initialised from CoreCondorSigma.ReferencePoint in the constructor; the update button
        /// changes it through Position.Update, not through this setter.
        /// </summary>
        public Position ReferencePoint
        {
            get { return _referencePoint; }
            set
            {
                if (_referencePoint != value)
                {
                    _referencePoint = value;
                    OnPropertyChanged(nameof(ReferencePoint));
                }
            }
        }

        #endregion ReferencePoint

        #region RelativePosition

        /// <summary>
        /// Offset added to the reference point; the trace output multiplies it by 1e6 and labels it
        /// µm, treating the values as meters.
        /// </summary>
        public BaseXYZPVector RelativePosition
        {
            get { return _relativePosition; }
            set
            {
                if (_relativePosition != value)
                {
                    _relativePosition = value;
                    OnPropertyChanged(nameof(RelativePosition));
                }
            }
        }

        #endregion RelativePosition

        public bool IsDebug => false;

        #region CoreCondorSigma

        private CoreCondorSigma _coreCondorSigma;
        public CoreCondorSigma CoreCondorSigma
        {
            get => this._coreCondorSigma;
            private set
            {
                if (this._coreCondorSigma != value)
                {
                    this._coreCondorSigma = value;
                    OnPropertyChanged(nameof(CoreCondorSigma));
                }
            }
        }

        #endregion CoreCondorSigma

        /// <summary>
        /// Gives RelativePosition a fresh vector so the bindings and btnGo have an object to read,
        /// and binds the XAML to this control itself.
        /// </summary>
        public UserControlMoveToRelativePositions()
        {
            InitializeComponent();
            RelativePosition = new BaseXYZPVector();
            DataContext = this;
        }

        public UserControlMoveToRelativePositions(CoreCondorSigma coreCondorSigma, IAuthorizableUserControlFinder userauthorisations)
            : this()
        {
            this.CoreCondorSigma = coreCondorSigma;
            ReferencePoint = coreCondorSigma.ReferencePoint;

            // Authorisations are looked up by Name on each Loaded, so Name must be set by then; a
            // null finder leaves every element as the XAML defines it.
            Loaded += (s, e) =>
            {
                try
                {
                    if (userauthorisations != null)
                        UIAuthorisation.SetUiElementsWithAuthorizations(this, userauthorisations.GetUserControlAuthorisations(this.Name));
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };
        }

        /// <summary>
        /// Lists the six controls that can be restricted, all under one group name from resources.
        /// Each entry carries the owner's Name, the control's name, its type name, its tooltip text
        /// and an optional icon.
        /// </summary>
        public List<UIAuthorisation> GetUIElementsWithAuthorizations()
        {
            string groupName = global::WELRORA.CoreCondorSigma.Resources.Move_to_relative_positions;
            return new List<UIAuthorisation>
            {
                new UIAuthorisation         (Name,btnUpdateReferencePoint.Name,groupName         , btnUpdateReferencePoint.GetType().Name   ,btnUpdateReferencePoint.ToolTip as string   ,imageRefresh),
                new UIAuthorisation         (Name,btnSaveReferencePoint.Name  ,groupName         , btnSaveReferencePoint.GetType().Name     ,btnSaveReferencePoint.ToolTip as string     ,imageSave),
                new UIAuthorisation         (Name,btnUpdateSafeZHeight.Name   ,groupName         , btnUpdateSafeZHeight.GetType().Name      ,btnUpdateSafeZHeight.ToolTip as string      ,imageRefresh),
                new UIAuthorisation         (Name,btnGo.Name                  ,groupName         , btnGo.GetType().Name                     ,btnGo.ToolTip as string                     ,null),
                new UIAuthorisation         (Name,cbReverseX.Name             ,groupName         , cbReverseX.GetType().Name                ,cbReverseX.ToolTip as string                ,null),
                new UIAuthorisation         (Name,cbReverseY.Name             ,groupName         , cbReverseY.GetType().Name                ,cbReverseY.ToolTip as string                ,null)
            };
        }

        /// <summary>
        /// Runs CoreCondorSigma.UpdateSafeZHeight on a background task so the UI stays responsive.
        /// An exception from the task is rethrown at the await and reported; because of
        /// ConfigureAwait(false), the catch may run off the UI thread.
        /// </summary>
        private async void btnUpdateSafeZHeight_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnUpdateSafeZHeight_Click));
            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Get position z-axis", nameof(btnUpdateSafeZHeight_Click));
                    CoreCondorSigma.UpdateSafeZHeight();
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnGo_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnGo_Click));

            // Records the move inputs before moving; distances are scaled by 1e6 to µm with
            // invariant culture, so the decimal separator does not depend on locale.
            Trace.WriteLine($"ReferencePoint   = {ReferencePoint}");
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "SafeZHeight      = {0:F1} [µm]", 1e6 * CoreCondorSigma.SafeZHeight));
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "RelativePosition = {0:F1} [µm], {1:F1} [µm]", 1e6 * RelativePosition.x, 1e6 * RelativePosition.y));
            Trace.WriteLine($"ReverseX = {ReverseX}, ReverseY = {ReverseY}");

            try
            {
                // The target is the reference plus the offset, with the offset negated on reversed
                // axes. Example: reference x 0.010, offset x 0.002 and ReverseX set give 0.008. Z
                // always goes to SafeZHeight, and all three axes are enabled.
                var targetPosition = new PositionWithEnabledAxes
                {
                    x = ReferencePoint.x + (ReverseX ? -RelativePosition.x : RelativePosition.x),
                    y = ReferencePoint.y + (ReverseY ? -RelativePosition.y : RelativePosition.y),
                    z = CoreCondorSigma.SafeZHeight,
                    MoveX = true,
                    MoveY = true,
                    MoveZ = true
                };

                // The move runs on a background task through PerformAction with no cancellation;
                // targetPosition is fixed before the task starts.
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "GotoPosition", nameof(btnGo_Click));
                    CoreCondorSigma.PerformAction(() => CoreCondorSigma.GotoPosition(in targetPosition, true), CancellationToken.None);
                }, CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnUpdateReferencePoint_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnUpdateReferencePoint_Click));
            try
            {
                // LongRunning lets the scheduler give the blocking position read its own thread
                // instead of a pool thread.
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "GetPosition", nameof(btnUpdateReferencePoint_Click));
                    var position = CoreCondorSigma.GetPositionRaw(false, true);
                    Trace.WriteLine($"ReferencePoint = {position}");
                    // Copies the read position into the existing ReferencePoint object on the
                    // background thread; the setter is not used, so no PropertyChanged for
                    // ReferencePoint is raised here.
                    ReferencePoint.Update(position);
                }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private async void btnSaveReferencePoint_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(btnSaveReferencePoint_Click));
            try
            {
                // Writes the configuration through CoreCondorSigma.StoreConfiguration on a
                // background task; nothing else in the control changes.
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(null, nameof(btnSaveReferencePoint_Click));
                    CoreCondorSigma.StoreConfiguration();
                }).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
