using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WafermapBitmapManipulation;
using DrawingColor = System.Drawing.Color;
using WELRORA.Wpf.MVVM;
using WELRORA.AutoFocus.Models;
using System.Globalization;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// A dialog with a user control that shows the wafermap, based on the contents of the file that the user browses to.
	/// The user can also click at a die in the wafermap, which will make the bondtester move in X and Y towards the die.
	/// </summary>

	[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "Instantiated using reflection when loaded with Castle.Windsor.")]
	// ReSharper disable once InconsistentNaming
	public partial class WindowWaferMap : Window, INotifyPropertyChanged, INotifyDieSelected, IDieClickHandler1
	{
		/// <summary>
		/// Assigned from a pool thread by the constructor and from the UI thread by Browse.
		/// </summary>
		private IWaferMapFormat waferMap = null;

		// user currently only has to do selection of a die that has a defect; if he want to find its location within the die, the position on the csv file for the defect will be used.
		private IDie selectedDie = null;

		// when clicking a die, this is the the defect with which the current location of the tool will be associated.
		private IDefect lastDefect = null;

		/// <summary>
		/// Assigned when reference point 2 is marked, and cleared when the reference points are reset.
		/// </summary>
		private Matrix2D rotationMatrix = null;
		private readonly IReportGenerator reportGenerator;
		private readonly IMeasurementsCurrentSampleProvider measurementsCurrentSampleProvider;
		public IUserRightsEvaluator UserRightsEvaluator
		{
			get => _userRightsEvaluator;
			private set
			{
				if (this._userRightsEvaluator != value)
				{
					this._userRightsEvaluator = value;
					OnPropertyChanged();
				}
			}
		}
		private IUserRightsEvaluator _userRightsEvaluator;


		public IAxisLinear AxisX
		{
			get => _axisX;
			private set
			{
				if (this._axisX != value)
				{
					this._axisX = value;
					OnPropertyChanged();
				}
			}
		}
		private IAxisLinear _axisX;

		public IAxisLinear AxisY
		{
			get => _axisY;
			private set
			{
				if (this._axisY != value)
				{
					this._axisY = value;
					OnPropertyChanged();
				}
			}
		}
		private IAxisLinear _axisY;

		public ITester Tester
		{
			get => _tester;
			private set
			{
				if (this._tester != value)
				{
					this._tester = value;
					OnPropertyChanged();
				}
			}
		}
		private ITester _tester;

		/// <summary>
		/// Path to the file with the wafermap. Is backed by the application settings.
		///  </summary>
		public string WaferMapFile
		{
			get
			{
				return Properties.Settings.Default.LastPathToWaferMap;
			}
			set
			{
				if (Properties.Settings.Default.LastPathToWaferMap != value)
				{
					Properties.Settings.Default.LastPathToWaferMap = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// A list of all supported types of wafermap files (number of columns, names of the columns etc).
		/// </summary>
		public IList<IWaferMapFormat> WaferMapFormatTypesList
		{
			get { return _waferMapFormatTypesList; }
			set
			{
				if (this._waferMapFormatTypesList != value)
				{
					this._waferMapFormatTypesList = value;
					OnPropertyChanged();
				}
			}
		}
		private IList<IWaferMapFormat> _waferMapFormatTypesList;

		/// <summary>
		/// The absolute position which corresponds with a click on the die we want to move to.
		/// </summary>
		public Point? AbsolutePosition
		{
			get => _absolutePosition;
			private set
			{
				if (this._absolutePosition != value)
				{
					this._absolutePosition = value;
					OnPropertyChanged();
				}
			}
		}
		private Point? _absolutePosition;

		
		/// <summary>
		/// The rotation angle of the wafer, as calculated and updated after marking reference points.
		/// </summary>
		public double RotationAngleWafer
		{
			get => _rotationAngleWafer;
			private set
			{
				if (this._rotationAngleWafer != value)
				{
					this._rotationAngleWafer = value;
					// Stored in radians and logged in degrees with invariant formatting, so the
					// log reads the same on every culture.
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "RotationAngleWafer = {0:F2} [°]", SiUnitsBase.DegreesFromRadians(_rotationAngleWafer)));
					OnPropertyChanged();
				}
			}
		}
		private double _rotationAngleWafer;

		/// <summary>
		/// The calibration factor for the X axis, based on wafer pitch and steps on the X axis between the 2 marked reference points.
		/// Can later on be used to set the scalingfactor in the XML file with parameter settings.
		/// </summary>
		public double CalculatedScalingFactorX
		{
			get => _calculatedScalingFactorX;
			set
			{
				if (this._calculatedScalingFactorX != value)
				{
					this._calculatedScalingFactorX = value;
					Trace.WriteLine(string.Format("CalculatedScalingFactorX = {0}", _calculatedScalingFactorX));
					OnPropertyChanged();
				}
			}
		}
		private double _calculatedScalingFactorX;

		/// <summary>
		/// The calibration factor for the Y axis, based on wafer pitch and steps on the Y axis between the 2 marked reference points.
		/// Can later on be used to set the scalingfactor in the XML file with parameter settings.
		/// </summary>
		public double CalculatedScalingFactorY
		{
			get => _calculatedScalingFactorY;
			set
			{
				if (this._calculatedScalingFactorY != value)
				{
					this._calculatedScalingFactorY = value;
					Trace.WriteLine(string.Format("CalculatedScalingFactorY = {0}", _calculatedScalingFactorY));
					OnPropertyChanged();
				}
			}
		}
		private double _calculatedScalingFactorY;

		/// <summary>
		/// The new calibration factor for the X axis, based on the existing one and the calculated one.
		/// </summary>
		public double NewAxisScalingFactorX
		{
			get => _newAxisScalingFactorX;
			set
			{
				if (this._newAxisScalingFactorX != value)
				{
					this._newAxisScalingFactorX = value;
					Trace.WriteLine(string.Format("NewAxisScalingFactorX = {0}", _newAxisScalingFactorX));
					OnPropertyChanged();
				}
			}
		}
		private double _newAxisScalingFactorX;

		/// <summary>
		/// The new calibration factor for the Y axis, based on the existing one and the calculated one.
		/// </summary>
		public double NewAxisScalingFactorY
		{
			get => _newAxisScalingFactorY;
			set
			{
				if (this._newAxisScalingFactorY != value)
				{
					this._newAxisScalingFactorY = value;
					Trace.WriteLine(string.Format("NewAxisScalingFactorY = {0}", _newAxisScalingFactorY));
					OnPropertyChanged();
				}
			}
		}
		private double _newAxisScalingFactorY;

		/// <summary>
		/// The position which the user has indicated corresponds to the position of die with index stored in <see cref="IndexReferencePoint1"/> 
		/// </summary>
		public Point ReferencePoint1
		{
			get => _referencePoint1;
			private set
			{
				if (this._referencePoint1 != value)
				{
					this._referencePoint1 = value;
					Trace.WriteLine(string.Format("ReferencePoint1 = {0}", _referencePoint1));
					OnPropertyChanged();
				}
			}
		}
		private Point _referencePoint1;


		/// <summary>
		/// The index of the die which the user uses a reference point.
		/// </summary>
		public System.Drawing.Point IndexReferencePoint1
		{
			get => _indexReferencePoint1;
			private set
			{
				if (this._indexReferencePoint1 != value)
				{
					this._indexReferencePoint1 = value;
					OnPropertyChanged();
				}
			}
		}
		private System.Drawing.Point _indexReferencePoint1;


		/// <summary>
		/// The position which the user has indicated corresponds to the position of die with index stored in <see cref="IndexReferencePoint2"/> 
		/// Undefined when <see cref="IndexReferencePoint2"/> is still undefined.
		/// </summary>
		public Point ReferencePoint2
		{
			get => _referencePoint2;
			private set
			{
				if (this._referencePoint2 != value)
				{
					this._referencePoint2 = value;
					Trace.WriteLine(string.Format("ReferencePoint2 = {0}", _referencePoint2));
					OnPropertyChanged();
				}
			}
		}
		private Point _referencePoint2;


		/// <summary>
		/// The index of the die which the user uses a reference point.
		/// </summary>
		public System.Drawing.Point IndexReferencePoint2
		{
			get => _indexReferencePoint2;
			private set
			{
				if (this._indexReferencePoint2 != value)
				{
					this._indexReferencePoint2 = value;
					OnPropertyChanged();
				}
			}
		}
		private System.Drawing.Point _indexReferencePoint2;


		/// <summary>
		/// Holds more machine parameters.
		/// </summary>
		public MachineParameters MachineParameters
		{
			get => _machineParameters;
			private set
			{
				if (this._machineParameters != value)
				{
					this._machineParameters = value;
					OnPropertyChanged();
				}
			}
		}
		private MachineParameters _machineParameters;

		/// <summary>
		/// Whether the X-move should be reversed.
		/// </summary>
		public bool ReverseX
		{
			get
			{
				return Properties.Settings.Default.ReverseXForRelativeMoves;
			}
			set
			{
				if (Properties.Settings.Default.ReverseXForRelativeMoves != value)
				{
					Properties.Settings.Default.ReverseXForRelativeMoves = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Whether the Y-move should be reversed.
		/// </summary>
		public bool ReverseY
		{
			get
			{
				return Properties.Settings.Default.ReverseYForRelativeMoves;
			}
			set
			{
				if (Properties.Settings.Default.ReverseYForRelativeMoves != value)
				{
					Properties.Settings.Default.ReverseYForRelativeMoves = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets and sets the number of BinCode of the selected die.
		/// </summary>
		public int SelectedBinCode
		{
			get => _selectedBinCode;
			set
			{
				if (this._selectedBinCode != value)
				{
					this._selectedBinCode = value;
					OnPropertyChanged();
				}
			}
		}
		private int _selectedBinCode;

		// Holds the binCodes with Colors, for the second window
		// ReSharper disable once MemberCanBePrivate.Global
		public ObservableCollection<BinCodeWithColor> BinCodeWithColorsData { get; } = new ObservableCollection<BinCodeWithColor>();

		// New collection for the selected BinCodeWithColors, for the second window
		// ReSharper disable once MemberCanBePrivate.Global
		public ObservableCollection<BinCodeWithColor> SelectedBinCodeWithColorsData { get; } = new ObservableCollection<BinCodeWithColor>();
		// ReSharper disable once EmptyConstructor
		/// <summary>
		/// The default constructor that the Xaml designer can load.
		/// </summary>
		public WindowWaferMap()
		{
			// it is recommended to call InitializeComponent first
			InitializeComponent();
		}

		/// <summary>
		/// Constructor that requires tester, measrements sample provider, wafermap format list, machine parameters, user rights and report generator. Used when
		/// this window is maintained by the application.
		/// </summary>
		/// <param name="tester"></param>
		/// <param name="measurementsCurrentSampleProvider"></param>
		/// <param name="waferMapFormatTypesList"></param>
		/// <param name="machineParameters"></param>
		/// <param name="userRightsEvaluator"></param>
		/// <param name="reportGenerator"></param>
		public WindowWaferMap(ITester tester, IMeasurementsCurrentSampleProvider measurementsCurrentSampleProvider, IList<IWaferMapFormat> waferMapFormatTypesList, MachineParameters machineParameters, IUserRightsEvaluator userRightsEvaluator, IReportGenerator reportGenerator) : this()
		{
			try
			{
				// set the DataContext to itself, so that bindings in the XAML can easily refer to its properties
				DataContext = this;

				// remember the mandatory constructor args
				this.Tester = tester;
				this.measurementsCurrentSampleProvider = measurementsCurrentSampleProvider;
				this.WaferMapFormatTypesList = waferMapFormatTypesList;
				this.MachineParameters = machineParameters;
				this.UserRightsEvaluator = userRightsEvaluator;
				// when no report generator is passed, but the user wants to save as a pdf, this functionality is simply not available.
				this.reportGenerator = reportGenerator;

				// make a copy of the axis objects, used by the wafermap objects
				var axesLinear = Tester.AxesLinear;
				// With fewer than two axes, AxisX stays null and the next lines throw. The outer
				// catch then skips loading the map and all the event subscriptions below.
				if (axesLinear != null && axesLinear.Count >= 2)
				{
					AxisX = axesLinear[0];
					AxisY = axesLinear[1];
				}

				// calculated scaling factors initialized at 1, because they don't represent a useful value until reference points have been set
				CalculatedScalingFactorX = 1;
				CalculatedScalingFactorY = 1;

				// the calculated value for the scaling factor is initialized at the existing one
				NewAxisScalingFactorX = AxisX.ScalingFactor;
				NewAxisScalingFactorY = AxisY.ScalingFactor;

				if (File.Exists(WaferMapFile))
				{
					Cursor currentCursor = Cursor;
					Cursor = Cursors.Wait;
					try
					{
						// We use Task.Run and ContinueWith here, so that the wafermap UI is shown with a spinner and no blocking UI
						Task.Run(() =>
						{
							Utils45.LogStartBackgroundTask("Read wafermap from file etc.", ".ctor");
							try
							{
								// Written on a pool thread. The continuation below reads it only
								// after this task has finished.
								waferMap = WaferMapFromFileAndMore(WaferMapFile);
							}
							catch (Exception ex)
							{
								Utils.HandleException(ex);
							}
						}).ContinueWith((t) =>
						{
							try
							{
								Title = Path.GetFileNameWithoutExtension(WaferMapFile);
								if (waferMap == null)
								{
									this.placeHolderWaferMapDetails.Content = new System.Windows.Controls.TextBlock { Text = $"'{Title}' cannot be read or is not a supported wafermap file" };
								}
								else
								{
									this.placeHolderWaferMapDetails.Content = waferMap.GetUserControlWafer(this, AxisX, AxisY);
									LoadBinCodesForWaferMap();
								}
							}
							catch (Exception ex)
							{
								Utils.HandleException(ex);
							}
						}, TaskScheduler.FromCurrentSynchronizationContext()
						);
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
					finally
					{
						Cursor = currentCursor;
					}
				}

				// subscribe and unsubscribe to this event to automatically mark the die we're at as tested
				Loaded += (s, e) =>
				{
					// Removing the handler first keeps a single subscription if Loaded is raised
					// again.
					Tester.MeasurementFinished -= Tester_MeasurementFinished;
					Tester.MeasurementFinished += Tester_MeasurementFinished;
				};
				Unloaded += (s, e) =>
				{
					// While the window is unloaded, finished measurements no longer mark any die.
					Tester.MeasurementFinished -= Tester_MeasurementFinished;
				};

				// save setting when window closes, since this window may not be garbage collected
				Closing += (s, e) =>
				{
					try
					{
						Properties.Settings.Default.PlacementWafermapWindow = Utils.SerializeWindowPlacement(this);
						Properties.Settings.Default.Save();
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
				};
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		private void LoadBinCodesForWaferMap()
		{
			BinCodeWithColorsData.Clear();
			var binCodes = waferMap.GetBinCodes(); // from the array
			waferMap.ReloadBinCodeProperties(); // make sure the wafermap has up to date bin code properties loaded from database
			if (binCodes != null && binCodes.Count > 0)
			{
				foreach (Tuple<int, Color> binCode in binCodes)
				{
					BinCodeWithColorsData.Add(new BinCodeWithColor { BinCode = binCode.Item1, BinColor = binCode.Item2 });
				}
			}
		}

		/// <summary>
		/// Event listery for a measurement that finished, which we use to change colors (markings) in the wafermap.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Tester_MeasurementFinished(object sender, EventArgs e)
		{
			try
			{
				// Marks the defect that was last passed to GetPositionOfDefectWithinDie, not
				// selectedDie. Before any defect has been chosen, null is passed.
				waferMap?.MarkAsTested(lastDefect);
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// The window handle exists at this point and the window is not shown yet. The value
			// restored here is the one written by the Closing handler in the constructor.
			Utils.RestoreWindowPlacement(this, Properties.Settings.Default.PlacementWafermapWindow);
		}

		/// <summary>
		/// Some red-ish rectangle which shows where we are.
		/// </summary>
		/// <param name="die"></param>
		public void SelectDie(IDie die)
		{
			Trace.WriteLine(string.Format("{0}.{1}({2})", GetType().Name, Utils45.GetNameOfCallingFunction(), die));

			// Clears the target so the bound display does not show the position of the previously
			// clicked die. This is also called from the reference-point task on a pool thread.
			selectedDie = die;
			AbsolutePosition = null;
		}

		/// <summary>
		/// Gets the absolute position to move to for a certain die <param name="die"/>, and also marks the die as selected. 
		/// </summary>
		/// <param name="die"></param>
		/// <returns>The absolute position to move to</returns>
		public Point GetAbsolutePositionOfDieAndMarkDieAsSelected(IDie die)
		{
			Trace.WriteLine(string.Format("{0}.{1}({2})", GetType().Name, Utils45.GetNameOfCallingFunction(), die.Index));

			selectedDie = die;
			// selectedDie is updated before the calculation, so it stays changed even when no
			// reference point exists and the call throws; AbsolutePosition keeps its old value in
			// that case.
			var pos = GetAbsolutePositionOfDie(die.Index);
			AbsolutePosition = pos;
			return pos;
		}

		/// <summary>
		/// Gets the absolute position of a defect to move to for a certain die <param name="defect"/> (which contains an index to a die
		/// and a relative position within that die).
		/// </summary>
		/// <param name="defect">Defect, which is linked to a certain die by its die index property</param>
		/// <returns>The absolute position to move to</returns>
		public Point GetPositionOfDefectWithinDie(IDefect defect)
		{
			// the exact point to move to within a die, based on the values from the file
			var positionWithinDie = defect.RelativeLocation;

			Trace.WriteLine(string.Format("{0}(({1}, {2}), ({3} [µm], {4} [µm]))", Utils45.GetNameOfCallingFunction(), defect.Index.X, defect.Index.Y, positionWithinDie.X * 1000000d, positionWithinDie.Y * 1000000d));

			// Stored before the position is calculated, so this defect is remembered even when the
			// calculation below throws.
			lastDefect = defect;

			// the actual die we are at is centered at the current absolute position, so get that position
			var dieCenterAbsolutePosition = GetAbsolutePositionOfDie(selectedDie.Index);
			return WaferMapBitmapManipulation.ConvertRelativePointToAbsolutePoint(rotationMatrix, dieCenterAbsolutePosition, positionWithinDie);
		}

		/// <summary>
		/// Moves from the current position of the tool to the position that belongs with a die in the wafermap, which it does on a separate task/thread.
		/// </summary>
		/// <param name="position"></param>
		public void MoveToPosition(Point position)
		{
			Task.Run(() =>
			{
				try
				{
					Utils45.LogStartBackgroundTask(this, $"Move to position {position.X}, {position.Y}");

					// apply a small relative correction to get the camera directly above the die (rather than the tool/stylus)
					Point posCorrected = position;
					BaseXYZPVector offsetToolToCamera = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(_tester.CurrentStagePosition, _tester.GetPosition(false, true), true);
					posCorrected.X += offsetToolToCamera.x;
					posCorrected.Y += offsetToolToCamera.y;

					Tester.MoveToPositionSafeZHeight(posCorrected);
				}
				catch (Exception exception)
				{
					Utils.HandleException(exception);
				}
			});
		}

		/// <summary>
		/// Makes a certain reference point based on the position of the tool, using a function that is asynchronous.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="die"></param>
		public void MakeReferencePoint(int index, IDie die)
		{
			Trace.WriteLine(string.Format("{0}.{1}({2}, {3})", GetType().Name, Utils45.GetNameOfCallingFunction(), index, die.Index));
			var currentFunction = Utils45.GetNameOfCallingFunction();

			try
			{
				// Checked before the task starts, so the exception reaches the outer catch
				// synchronously and is shown in a message box.
				if (index < 1 || index > 2)
					throw new WindowWaferMapException($"Reference point with index {index} not supported", ApplicationErrors.Define1Or2ReferencePoints) { ShowInMessageBox = true };

				// Returns before the point is recorded. The properties change later on a pool
				// thread, so a caller cannot read ReferencePoint1/2 right after this call.
				Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(this, $"Get position of reference point {index}");
					try
					{

						// the correction is independent from the changes we might do, so do it before and store in a local value
						Point position = _tester.GetPositionRaw(false, true).XYToWindowPoint();
						BaseXYZPVector offsetToolToCamera = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(_tester.CurrentStagePosition, _tester.GetPosition(false, true), false);
						position.X -= offsetToolToCamera.x;
						position.Y -= offsetToolToCamera.y;

						if (index == 1) // set the first reference point
						{

							// after this the calculation of ReferencePoint2 (below) and the rotationMatrix will be skipped
							if (DifferenceOfReferencePointsTooSmall(position, ReferencePoint2))
							{
								Trace.WriteLine("Clearing reference point 2, since reference point 1 is defined too close to it");
								// clear the 2nd reference point 				
								IndexReferencePoint2 = default(System.Drawing.Point);
								ReferencePoint2 = default(Point);
							}

							IndexReferencePoint1 = die.Index;
							ReferencePoint1 = position;
							Utils.ReportProgress($"Reference point 1 set");
						}
						else // set the second reference point
						{
							IndexReferencePoint2 = die.Index;
							ReferencePoint2 = position;
							Utils.ReportProgress($"Reference point 2 set");

							// cannot be called without having done IndexReferencePoint1 and ReferencePoint1
							rotationMatrix = waferMap.GetRotationMatrix(IndexReferencePoint1, ReferencePoint1, IndexReferencePoint2, ReferencePoint2, out var rotationAngleWafer, this.ReverseX, this.ReverseY);
							RotationAngleWafer = rotationAngleWafer;
							// Self-check: the freshly computed matrix predicts where the marked
							// die should be, and that prediction is compared with where the
							// operator actually marked it. Example: predicted (0.0502, 0.0300) m
							// and marked (0.0510, 0.0307) m give a distance of about 0.00106 m.
							// That is above 1 mm, so it is reported, but the new points and matrix
							// are kept.
							var difference = SimpleVectorMathematics.Distance(GetAbsolutePositionOfDie(die.Index), ReferencePoint2);
							if (difference > 0.001) /* 1 mm */
								Utils.ReportError(new WindowWaferMapException($"Are the stages really at the die you now marked as a 2nd reference die? And are they at the same position within the die as when you marked the first reference die? Just asking since the deviation with what we calculate is quite large.", ApplicationErrors.SecondReferencePointProbablyNotOnSamePositionWithinDieAsFirst));
						}

						SelectDie(die);
					}
					catch (Exception exception)
					{
						Utils.HandleException(exception);
					}
				});
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		/// <summary>
		/// Gets the absolute position to move to for a certain die <param name="die"/>
		/// </summary>
		/// <param name="die"></param>
		/// <returns>The absolute position to move to</returns>
		private Point GetAbsolutePositionOfDie(System.Drawing.Point die)
		{
			return GetAbsolutePositionOfDie(waferMap, this.rotationMatrix, die, this.IndexReferencePoint1, this.ReferencePoint1, this.ReferencePoint2, this.ReverseX, this.ReverseY, out var _);
		}

		/// <summary>
		/// Gets the absolute position to move to for a certain die <param name="die"/>. Actual work is done in a the method in
		/// the wafermap specific object (which is passed as first argument).
		/// </summary>
		/// <param name="waferMap">Valid wafermap object.</param>
		/// <param name="rotationMatrix">An existing rotation matrix, based on marked reference points.</param>
		/// <param name="die">Index of the die to get the position for.</param>
		/// <param name="indexReferencePoint1"></param>
		/// <param name="referencePoint1"></param>
		/// <param name="referencePoint2"></param>
		/// <param name="reverseX"></param>
		/// <param name="reverseY"></param>
		/// <param name="absolutePosition1RefPoint"></param>
		/// <returns>The absolute position to move to</returns>
		private static Point GetAbsolutePositionOfDie(IWaferMapFormat waferMap, Matrix2D rotationMatrix, System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, Point referencePoint1, Point referencePoint2, bool reverseX, bool reverseY, out Point absolutePosition1RefPoint)
		{
			// A reference point equal to default(Point), that is (0, 0), counts as unset. The
			// clearing code in this class relies on this, so a point marked exactly at the stage
			// origin is also treated as unset.
			if (referencePoint1.X == 0 && referencePoint1.Y == 0)
			{
				var exception = new CalculationOfDiePositionInBondtesterWaferMapException("Calculation of a die's position within the bondtester only makes sense when at least one reference point has been defined", SigmaInterfaceApplicationErrors.CalculationOfDiePositionInBondtesterWaferMap_ReferencePoint1NotSet) { ShowInMessageBox = true, Accumulate = false };
				throw exception;
			}

			// With only the first reference point set, the position is still computed and
			// returned. The missing second point is reported, but it does not stop the
			// calculation.
			if (referencePoint2.X == 0 && referencePoint2.Y == 0)
				Utils.ReportError(new CalculationOfDiePositionInBondtesterWaferMapException("Calculation of a die's position within the bondtester is more accurate when 2 reference point are defined", SigmaInterfaceApplicationErrors.CalculationOfDiePositionInBondtesterWaferMap_ReferencePoint2NotSet));

			// Metres are converted to µm, right-aligned in 9 characters with one decimal;
			// 0.0123456 m logs as "  12345.6".
			Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "ReferencePoint1         = {0,9:F1}, {1,9:F1} [µm]", 1000000 * referencePoint1.X, 1000000 * referencePoint1.Y));
			Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "ReferencePoint2         = {0,9:F1}, {1,9:F1} [µm]", 1000000 * referencePoint2.X, 1000000 * referencePoint2.Y));

			// get the result
			var result = waferMap.GetAbsolutePositionOfDie(die, indexReferencePoint1, referencePoint1, rotationMatrix, reverseX, reverseY, out absolutePosition1RefPoint);

			Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "AbsolutePosition of die ({0}) = {1,9:F1}, {2,9:F1} [µm]", die, 1000000 * result.X, 1000000 * result.Y));

			return result;
		}

		/// <summary>
		/// Gets the absolute position of the midpoint of the die we selected.
		/// </summary>
		/// <returns></returns>
		private Point GetMidpointSelectedDie()
		{
			if (selectedDie == null)
				throw new WindowWaferMapException("No die selected");

			// the rotation matrix doesn't yet support the case when ReverseX || ReverseY
			if (ReverseX || ReverseY)
				throw new NotImplementedException("Not yet implemented for ReverseX || ReverseY");

			// the actual die we are at is centered at the current absolute position, so get that position
			var dieCenterAbsolutePosition = GetAbsolutePositionOfDie(selectedDie.Index);

			// we need to pass a position relative from the center of the die; that is, only half the size of a die is needed.
			// to deal with any applied rotation, we will have to adjust this later on though.
			var diePitch = waferMap.DiePitch;
			// Offsets the point returned for the die by half the pitch in each axis, then applies
			// the rotation. Example: a pitch of (0.004, 0.006) m gives an offset of (0.002, 0.003)
			// m before rotation.
			var positionHalfDisplacement = new Point { X = diePitch.X / 2, Y = diePitch.Y / 2 };
			var positionHalfDisplacementAbsolute = WaferMapBitmapManipulation.ConvertRelativePointToAbsolutePoint(rotationMatrix, dieCenterAbsolutePosition, positionHalfDisplacement);

			return positionHalfDisplacementAbsolute;
		}

		/// <summary>
		/// Gets the average z position of all the measured points (like from a width and hardness measurement).
		/// These points might include points where its hard to check its z-position (like any wedges and last half
		/// of the bondline in a ball bonding depth measurement), so we only search within the die we're currently at,
		/// with the size of the die as <param name="radius"/>
		/// </summary>
		/// <param name="positions"></param>
		/// <param name="midPoint">Point at which the position must lie</param>
		/// <param name="radius">Pitch of the die, used to determine range of positions that must be considered</param>
		/// <returns></returns>
		private static double GetAverageZPos(IList<Position> positions, Point midPoint, double radius)
		{
			var z = new List<double>();

			foreach (var p in positions)
			{
				var diffx = midPoint.X - p.x;
				var diffy = midPoint.Y - p.y;
				// Strictly closer than radius. A position exactly one radius away is left out.
				if (Math.Sqrt((diffx * diffx) + (diffy * diffy)) < radius)
					z.Add(p.z);
			}

			if (z.Count == 0)
				throw new WindowWaferMapException($"No measurement close enough to the selected die to get a useful z-position (which we need to focus the camera)");

			var avg = z.Average();

			// This is the largest deviation from the average, not the range of the values. For z
			// values 0 and 20 µm, the average is 10 µm and maxDiff is exactly 10 µm, which does
			// not exceed tol, so they are accepted. For 0, 0 and 20 µm, the average is 6.7 µm and
			// maxDiff is 13.3 µm, so the call throws.
			var maxDiff = z.Max(v => Math.Abs(avg - v));

			// BondLineDepth is ~2.7859590634999996E-05, but the spread is really small there
			double tol = 1.0e-5; // pretty much arbitrary; corresponds with a z-position in [m]
			if (maxDiff > tol)
				throw new WindowWaferMapException(string.Format(CultureInfo.InvariantCulture, "The z-position of all measurements within range of the selected die deviate {0:F1} [µm], which exceeds the acceptable tolerance {1:F1} [µm]", 1000000 * maxDiff, 1000000 * tol));
			else
				return avg;
		}

		/// <summary>
		/// Whether 2 reference points are too close to each other (and should be disregarded).
		/// </summary>
		/// <param name="ref1"></param>
		/// <param name="ref2"></param>
		/// <returns></returns>
		private static bool DifferenceOfReferencePointsTooSmall(Point ref1, Point ref2)
		{
			// Both axes must be within 0.01 m (10 mm) for the points to count as too close.
			// Example: (0.100, 0.050) and (0.105, 0.058) differ by 5 mm and 8 mm, so this returns
			// true. (0.100, 0.050) and (0.100, 0.065) differ by 15 mm in Y, so it returns false.
			if ((Math.Abs(ref1.X - ref2.X) < 0.01) && (Math.Abs(ref1.Y - ref2.Y) < 0.01))
				return true;

			return false;
		}

		/// <summary>
		/// Parses a wafer map using the list of supported wafermap formats, which the main application will provide.
		/// </summary>
		/// <param name="path">The full path of the file with the wafer map</param>
		/// <returns></returns>
		private IWaferMapFormat WaferMapFromFile(string path)
		{

			// A null list gives a null map, which callers show as an unreadable file.
			if (WaferMapFormatTypesList == null) // means we have no classes to parse it 
				return null;
			return WaferMapHelper.WaferMapFromFile(WaferMapFormatTypesList, path);
		}

		private IWaferMapFormat WaferMapFromFileAndMore(string path)
		{
			var result = WaferMapFromFile(path);

			// when the wafermap could not be read, just return null
			if (result == null)
				return null;

			// when the pitch and number of columns and rows haven't changed, we can keep our reference points and the calculated rotation matrix.
			if (waferMap != null && !PreserveReferencesBetweenWaferMaps(waferMap, result))
			{
				// Reset to the default values, which the position calculation treats as unset. Die
				// positions cannot be computed again until reference point 1 is marked.
				IndexReferencePoint1 = default(System.Drawing.Point);
				ReferencePoint1 = default(Point);
				IndexReferencePoint2 = default(System.Drawing.Point);
				ReferencePoint2 = default(Point);
				rotationMatrix = null;
			}

			AbsolutePosition = null;

			return result;
		}

		/// <summary>
		/// This method is called by the Set accessor of each property. The CallerMemberName attribute that is applied to the optional propertyName parameter causes the property name of the caller to be substituted as an argument
		/// </summary>
		/// <param name="name"></param>
		protected void OnPropertyChanged([CallerMemberName] string name = "")
		{
			// only raise if it has subscribers
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		private void btnSaveWaferMapAs_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);

			try
			{
				var saveFileDialog = new SaveFileDialog
				{
					InitialDirectory = Utils.BaseDir,
					RestoreDirectory = true,
					FileName = Utils.ProposeFileName(this.WaferMapFile, "_welrora")
				};
				// The dialog opens in Utils.BaseDir unless the current map's folder still exists.
				var foundPath = !string.IsNullOrEmpty(WaferMapFile);
				if (foundPath)
				{
					var folder = Path.GetDirectoryName(WaferMapFile);
					if (folder != null && Directory.Exists(folder))
						saveFileDialog.InitialDirectory = folder;
				}

				if (saveFileDialog.ShowDialog() == true)
				{
					// save to a file that is or is not, but probably should be in csv format. 
					// This format will only make a wafer map that can be opened with the application again
					waferMap.WriteToFile(saveFileDialog.FileName, Tester.SerialNumber);
					// Pointing the setting at the saved file makes it the map that is reloaded on
					// the next start.
					WaferMapFile = saveFileDialog.FileName;
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		private void btnBrowseWaferMapFile_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			var currentCursor = this.Cursor;
			try
			{
				// All files are offered because the format is recognised by the parsers in
				// WaferMapFormatTypesList, not by the extension.
				var dialog = new OpenFileDialog { Filter = @"All files (*.*)|*.*" };
				if (WaferMapFile != null && !string.IsNullOrEmpty(WaferMapFile))
				{
					if (File.Exists(WaferMapFile))
						dialog.FileName = WaferMapFile;
					if (Directory.Exists(Path.GetDirectoryName(WaferMapFile)))
						dialog.InitialDirectory = Path.GetDirectoryName(WaferMapFile);
				}

				if (dialog.ShowDialog() == true)
				{
					this.Cursor = Cursors.Wait;
					var originalWaferMap = waferMap;
					Utils45.LogStartBackgroundTask("Read wafermap from file etc.", nameof(btnBrowseWaferMapFile_Click));
					// Must run while this.waferMap still holds the previous map.
					// WaferMapFromFileAndMore compares the new map against that field to decide
					// whether the reference points survive; assigning the field first would
					// compare the new map with itself.
					this.waferMap = WaferMapFromFileAndMore(dialog.FileName);
					this.WaferMapFile = dialog.FileName;
					Title = Path.GetFileNameWithoutExtension(this.WaferMapFile);
					RotationAngleWafer = 0;

					if (this.waferMap == null)
						this.placeHolderWaferMapDetails.Content = new System.Windows.Controls.TextBlock { Text = $"'{Title}' cannot be read or is not a supported wafermap file" };
					else
					{
						if (originalWaferMap != null)
						{
							// The reference dies are handed to the new control only when pitch and
							// grid size match; otherwise it receives null for both.
							var preserveReferencesBetweenWaferMaps = PreserveReferencesBetweenWaferMaps(oldWaferMap: originalWaferMap, newWaferMap: waferMap);

							this.placeHolderWaferMapDetails.Content = this.waferMap.GetUserControlWafer(this, AxisX, AxisY, preserveReferencesBetweenWaferMaps ? IndexReferencePoint1 : (Nullable<System.Drawing.Point>)null, preserveReferencesBetweenWaferMaps ? IndexReferencePoint2 : (Nullable<System.Drawing.Point>)null);
							LoadBinCodesForWaferMap();
						}
						else
						{
							this.placeHolderWaferMapDetails.Content = this.waferMap.GetUserControlWafer(this, AxisX, AxisY);
							LoadBinCodesForWaferMap();
						}
					}
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
				this.placeHolderWaferMapDetails.Content = null;
			}
			finally
			{
				this.Cursor = currentCursor;
			}
		}

		private async void btnUpdateSafeZHeight_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);

			var currentFunction = Utils45.GetNameOfCallingFunction();
			try
			{
				await TaskServices.RunTask(currentFunction,
					() =>
					{
						Utils45.LogStartBackgroundTask(this, "Get position z-axis");
						// Runs off the UI thread. Nothing after the await touches the UI, so
						// ConfigureAwait(false) is allowed.
						this.Tester.UpdateSafeZHeight();
					}).ConfigureAwait(false);
			}
			catch (Exception exception) { Utils.HandleException(exception); }
		}

		/// <summary>
		/// Changed state of reverseX or reverseY in the GUI of the wafermap
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cbReverseXorY_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{

				// if a die is selected, this is probably an interactive way to correct the situation when
				// reverseX or reverse Y did change.
				if (selectedDie != null)
					AbsolutePosition = GetAbsolutePositionOfDie(selectedDie.Index);
			}
			catch (Exception exception) { Utils.HandleException(exception); }
		}

		/// <summary>
		/// Resets the new calibration factor X to one
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btn_ResetCalibrationFactorX_Click(object sender, RoutedEventArgs e)
		{
			// Unlike Calculate, Reset applies 1 to the axis and stores the configuration straight
			// away, without waiting for Set.
			NewAxisScalingFactorX = 1;
			await TaskServices.RunTask(Utils45.GetNameOfCallingFunction(), () =>
			{
				Utils45.LogStartBackgroundTask(this, "Reset scalingfactor X axis and store configuration");
				Tester.SetLinearStageScalingFactorAxis(AxisX, NewAxisScalingFactorX);
				Tester.StoreConfiguration();
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Calculates the calibration factor (new scaling factor) for X based on the known wafer pitch and number of steps on the test machine
		/// between the 2 reference points.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btn_CalcCalibrationFactorX_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// Index difference times pitch gives the distance the map expects. The difference
				// of the stored stage positions gives the distance the axis reported. Math.Abs
				// drops the sign, so the result does not depend on whether indices and stage run
				// in the same direction. Example: pitch 0.005 m and indices 2 and 12 give an
				// expected 0.05 m. A measured 0.0498 m then gives 1.00402, and with a current axis
				// factor of 1.002 the new factor is 1.00202.
				int nRefPointSteps = IndexReferencePoint2.X - IndexReferencePoint1.X;
				double realRefPointLength = ReferencePoint2.X - ReferencePoint1.X;
				// Double division does not throw here. Equal die indices give a factor of 0, and
				// two unset reference points give 0/0, which is NaN.
				double expectedRefPointLength = waferMap.DiePitch.X * nRefPointSteps;

				// we need the positive number, since the axis can't move in the negative direction
				CalculatedScalingFactorX = Math.Abs(expectedRefPointLength / realRefPointLength);
				NewAxisScalingFactorX = CalculatedScalingFactorX / AxisX.ScalingFactor;
			}
			catch (Exception exception) { Utils.HandleException(exception); }
		}

		/// <summary>
		/// Changes the scaling factor for X axis to the calculated value and stores the XML configuration file
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btn_SetCalibrationFactorX_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			await TaskServices.RunTask(Utils45.GetNameOfCallingFunction(), () =>
			{
				Utils45.LogStartBackgroundTask(this, "Set scalingfactor X axis and store configuration");
				// Writes the displayed NewAxisScalingFactorX, not CalculatedScalingFactorX, and
				// persists the configuration.
				Tester.SetLinearStageScalingFactorAxis(AxisX, NewAxisScalingFactorX);
				Tester.StoreConfiguration();
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Resets the new calibration factor Y to one
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btn_ResetCalibrationFactorY_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			NewAxisScalingFactorY = 1;
			await TaskServices.RunTask(Utils45.GetNameOfCallingFunction(), () =>
			{
				Utils45.LogStartBackgroundTask(this, "Reset scalingfactor Y axis and store configuration");
				Tester.SetLinearStageScalingFactorAxis(AxisY, NewAxisScalingFactorY);
				Tester.StoreConfiguration();
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Calculates the calibration factor (new scaling factor) for Y based on the known wafer pitch and number of steps on the test machine
		/// between the 2 reference points.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btn_CalcCalibrationFactorY_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// Same calculation as for X, using the Y indices, Y pitch and Y positions.
				int nRefPointSteps = IndexReferencePoint2.Y - IndexReferencePoint1.Y;
				double realRefPointLength = ReferencePoint2.Y - ReferencePoint1.Y;
				double expectedRefPointLength = waferMap.DiePitch.Y * nRefPointSteps;
				
				// we need the positive number, since the axis can't move in the negative direction
				CalculatedScalingFactorY = Math.Abs(expectedRefPointLength / realRefPointLength);
				NewAxisScalingFactorY = CalculatedScalingFactorY / AxisY.ScalingFactor;
			}
			catch (Exception exception) { Utils.HandleException(exception); }
		}

		/// <summary>
		/// Changes the scaling factor for Y axis to the calculated value and stores the XML configuration file
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void btn_SetCalibrationFactorY_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			await TaskServices.RunTask(Utils45.GetNameOfCallingFunction(), () =>
			{
				Utils45.LogStartBackgroundTask(this, "Set scalingfactor Y axis and store configuration");
				// Writes NewAxisScalingFactorY, the value shown in the second column, and persists
				// the configuration.
				Tester.SetLinearStageScalingFactorAxis(AxisY, NewAxisScalingFactorY);
				Tester.StoreConfiguration();
			}).ConfigureAwait(false);
		}
		
		/// <summary>
		/// Opens a new window/dialog with a control that lets the user choose the colors associated with the bin codes, if any.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnEditBincodeTable_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				var control = waferMap.GetUserControlBinCodeDisplay();
				var window = Utils.GetSimpleWindowClose("Bin code table", control, this);
				window.ShowDialog();

				// force the wafermap (or rather the binCodeDatabase object) to reload the codes and colors for any that are in the table but not refreshed in the array yet.
				waferMap.ReloadBinCodeProperties();
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}
		
		/// <summary>
		/// Exports (all of) the wafer map image to a bitmap file or a pdf, using the live wafermap shown in the window.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnExportWaferMapImage_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				var exportFileFilter = Utils.ImageFileFilterChooseSave + "|" + WELRORA.UtilsManaged.Utils.PdfFileFilter;
				string lastFileExt = ".png";
				// Falls back to ".png" when no export has been done before.
				if (!String.IsNullOrEmpty(Properties.Settings.Default.WaferMapExportScreendumpLastExtension))
				{
					lastFileExt = Properties.Settings.Default.WaferMapExportScreendumpLastExtension;
				}

				var saveFileDialog = new SaveFileDialog
				{
					Filter = exportFileFilter,
					FilterIndex = Utils.GetOneBasedIndexInDlgFilter(exportFileFilter, lastFileExt),
					DefaultExt = lastFileExt
				};
				var foundPath = !String.IsNullOrEmpty(this.WaferMapFile) && File.Exists(this.WaferMapFile);
				if (foundPath)
				{
					saveFileDialog.InitialDirectory = Path.GetDirectoryName(WaferMapFile);
					// Suggests the map's own folder and name with the image extension; "lot7.csv"
					// becomes "lot7.png".
					saveFileDialog.FileName = Path.ChangeExtension(WaferMapFile, lastFileExt);
				}

				if (saveFileDialog.ShowDialog() == true)
				{
					var filename = saveFileDialog.FileName;

					if (Path.GetExtension(filename).ToLower() == ".pdf")
					{
						// a pdf is made from a png image of the wafermap, which is exported to a temporary file first
						if (this.reportGenerator != null)
						{

							var tempPath = Utils.GetTempDirectory();

							// The temporary png takes the name chosen for the pdf; "report.pdf"
							// becomes "report.png" in the temp directory.
							var tempFileNameAsPng = Path.GetFileNameWithoutExtension(filename);
							tempFileNameAsPng = Path.ChangeExtension(tempFileNameAsPng, ".png");
							var fullTempFileNameAsPng = Path.Combine(tempPath, tempFileNameAsPng);

							Utils.ExportControl(this.placeHolderWaferMapDetails, fullTempFileNameAsPng);

							var title = Path.GetFileNameWithoutExtension(this.WaferMapFile);
							this.reportGenerator.ExportImageAsPdf(title, fullTempFileNameAsPng, filename);

							// remove the bitmap image which was used as a temp file
							File.Delete(fullTempFileNameAsPng);
						}
					}
					else
					{
						// save the wafer map export to file
						Utils.ExportControl(this.placeHolderWaferMapDetails, filename);
					}

					// remember extension, for the next time we do an export
					Properties.Settings.Default.WaferMapExportScreendumpLastExtension = Path.GetExtension(filename);
					Properties.Settings.Default.Save();
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		private void btnLoadReferencePoints_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
		}
		
		private async void btnDiePicture_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				if (selectedDie == null)
					throw new WindowWaferMapException("No die selected");

				List<Position> startMeasurementPositions = null;
				// Read through the dispatcher before the background task starts; the lambda below
				// captures this list.
				TaskServices.PerformInvokeDispatcherAction(() =>
				{
					startMeasurementPositions = this.measurementsCurrentSampleProvider.GetStartMeasurementPositionsCurrentSample();
				}, nameof(btnDiePicture_Click), true);

				// A null or empty list ends the click without any message.
				if (null == startMeasurementPositions || 0 == startMeasurementPositions.Count)
				{
					// Break the process, we can not take/save a picture without any position
					return;
				}

				await TaskServices.RunTaskAsync("WindowWaferMap.btnDiePicture_Click", async () =>
				{
					Utils45.LogStartBackgroundTask(this, "Take a picture of the selected die (by moving the camera to the midpoint of die)");

					await Tester.WrapAroundJoyStickAsync(
						async () =>
						{
							// Get the position of the middle of the die, but at an appropriate z-height, so that stuff in images taken from the die is focused. We use z-position from where we also measured.
							var position = GetMidpointSelectedDie();

							var diePitch = waferMap.DiePitch;
							// The larger pitch is used as the search radius. Example: a pitch of
							// 0.004 by 0.006 m gives a radius of 0.006 m, which reaches past the
							// die's edge along X.
							var radius = Math.Max(diePitch.X, diePitch.Y);

							// as positions we only care about XY position
							var z = GetAverageZPos(startMeasurementPositions, position, radius);
							// XY comes from the computed die point and Z from the measurements, so
							// the camera focuses at the measured height.
							var posWithFocusZPosition = new Position { x = position.X, y = position.Y, z = z };

							// directory to store images in
							var pictureDir = MachineParameters.PictureDir;
							// Does nothing when the directory already exists.
							Directory.CreateDirectory(pictureDir);
							
							var filenameWithoutExt = Path.GetFileNameWithoutExtension(WaferMapFile);
							// Indices use at least two digits. Index (3, 12) on map "lot7" gives
							// "lot7_die_03_12.png", and -1 gives "-01". A second picture of the
							// same die overwrites the first.
							var fullFilenameAsPng = Path.Combine(pictureDir, String.Format("{0}_die_{1:D2}_{2:D2}.png", filenameWithoutExt, selectedDie.Index.X, selectedDie.Index.Y));

							// variables for pixel pitch (in image)
							double pixelPitchX;
							double pixelPitchY;

							// get a picture at specified position
							Tester.CameraFromStagePosition(Tester.StagePositionForPicturesOfDie).GetCurrentPixelSizes(out pixelPitchX, out pixelPitchY);
							await Tester.TakePictureAtToolPositionAsync(Tester.StagePositionForPicturesOfDie, new List<PositionAndFilename> { new PositionAndFilename { Position = posWithFocusZPosition, Filename = fullFilenameAsPng } }, (FocusFindingModel) null).ConfigureAwait(false);

							// load the image
							using (var pngImage = System.Drawing.Image.FromFile(fullFilenameAsPng))
							{

							// mark the image with specific points
							var bitmapManipulation = new WaferMapBitmapManipulation(waferMap, rotationMatrix, IndexReferencePoint1, ReferencePoint1, ReverseX, ReverseY);
							var absolutePositionOfDie = GetAbsolutePositionOfDie(selectedDie.Index);
							// Receives both the point returned for the die and the half-pitch
							// point the picture was taken at, so corners can be placed relative to
							// the image centre.
							bitmapManipulation.MarkCornerPoints(pngImage, absolutePositionOfDie, position, pixelPitchX, pixelPitchY);

							// find defects in the die and mark them (as crosses, circles etc.), include the part number in the markings.
							bitmapManipulation.MarkDefectsOnBitmap(pngImage, selectedDie, pixelPitchX, pixelPitchY);

							// show measurement positions in the image
							var positions = startMeasurementPositions.Select(p => p.XYToWindowPoint());
							bitmapManipulation.MarkPositionsOnBitmap(pngImage, positions, position, pixelPitchX, pixelPitchY, System.Drawing.Brushes.Green, ImageUtils.Marker.Circle);

							// save the resulting image with another name
							var fullFilenameMarkedAsPng = Path.Combine(pictureDir, String.Format("{0}_die_{1:D2}_{2:D2}_marked.png", filenameWithoutExt, selectedDie.Index.X, selectedDie.Index.Y));
							// A separate "_marked" name is needed because Image.FromFile keeps the
							// source file open while the image exists, so it cannot be saved over.
							// This also keeps the unmarked picture.
							pngImage.Save(fullFilenameMarkedAsPng);
							}

						}, true, true, false).ConfigureAwait(false);
				}).ConfigureAwait(false);

			}
			catch (NoSampleSelectedException noSampleSelectedException)
			{
				// explain only if user goes to image part already
				Utils.ReportError(new WindowWaferMapException("For camera focus we need the know the wafer's height, which will determined after a sheartest with touchdown. To be able to lookup a test that corresponds to this wafer, we need a sample (with on or more tests)", noSampleSelectedException));
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		private bool PreserveReferencesBetweenWaferMaps(IWaferMapFormat oldWaferMap, IWaferMapFormat newWaferMap)
		{
			// Reference points are kept only when pitch, column count and row count all match, so
			// that the same die indices describe the same grid.
			if (oldWaferMap?.DiePitch == newWaferMap.DiePitch
				&& oldWaferMap?.NCols == newWaferMap.NCols
				&& oldWaferMap?.NRows == newWaferMap.NRows)
			{
				return true;
			}
			return false;
		}

		private void DataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			try
			{

				// Mirrors the grid selection step by step: added rows are appended and removed
				// rows are removed; items that are not BinCodeWithColor are ignored.
				if (e.AddedItems.Count > 0)
				{
					foreach (var obj in e.AddedItems)
					{
						var cell = obj as BinCodeWithColor;
						if (cell != null)
						{
							SelectedBinCodeWithColorsData.Add(cell);
						}
					}
				}

				if (e.RemovedItems.Count > 0)
				{
					foreach (var obj in e.RemovedItems)
					{
						var cell = obj as BinCodeWithColor;
						if (cell != null)
						{
							SelectedBinCodeWithColorsData.Remove(cell);
						}
					}
				}
			}
			catch (Exception exception) { Utils.HandleException(exception); }
		}
	}
}
