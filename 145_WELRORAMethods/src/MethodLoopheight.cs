/*
 * Defines the loop height test method, which measures how high a wire loop stands by touching down
 * on it and then touching up along Z, with optional auto-hook positioning before and after.
 * ExecAsync does the work synchronously on the tester and returns completed tasks. It prepares the
 * stages and sensor, then asks the Loopheight parameter object for the touchdown and touch-up
 * heights. It stores their difference, converted by that object, as a LoopHeight test result. A
 * finally block always returns to the start position or runs the auto-hook post-measurement, then
 * finishes the measurement. The class also provides XML round-tripping, equality, text output,
 * sample methods and the editor control, and LocalXmlUtils rebuilds an object from a type name
 * stored in XML.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.Measurements;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using UtilityLengthPresets = WELRORA.UtilsManaged.UnitLengthPreset;
using UtilityTimePresets = WELRORA.UtilsManaged.UnitTimePreset;
using static WELRORA.UtilsManaged.Utils;



namespace WELRORA.Methods
{
	/// <summary>
	/// Only TestResultType.LoopHeight is allowed, and both the constructor and ReadXml verify
	/// against that list.
	/// </summary>
	public sealed class MethodLoopheight : BaseMethod, IMethodLoopheight, IEquatable<MethodLoopheight>
	{
		/// <summary>
		/// In this list of TestResultType all test results are listed the we want to use for a Loopheight method.
		/// There is no testresult specified for force. We use 
		/// <see cref="WELRORA.CondorSigma.BaseMethod.ForceGraph"/> instead.
		/// </summary>
 		private static readonly TestResultType[] allowedresulttypes = { TestResultType.LoopHeight };

		/// <summary>
		/// Prefix for every progress and trace message; the trailing space separates it from the
		/// "step n" text.
		/// </summary>
		private const string MeasurementName = "Loopheight measurement ";

		/// <summary>
		/// Cached result of the resourceDir getter, computed on first access.
		/// </summary>
		private string _resourceDir;
		/// <summary>
		/// Running step counter for progress messages, reset to zero at the start of each
		/// ExecAsync.
		/// </summary>
		private int _stepIndex;

		/// <summary>
		///     automatically initialize <see cref="WELRORA.CondorSigma.BaseMethod._parameters" /> to default values
		/// </summary>
		public MethodLoopheight()
		{
			// No force graph or peak measurement is recorded; the only result is the computed loop
			// height.
			CreateForceGraph = false;
			EnablePeakMeasurement = false;
			ReturnToStartPositionParameters = new ReturnToStartPositionParameters();
			AutoHookParameters = new AutoHookParameters();
			LoopheightParameters = new Loopheight();
			// Runs after the parameter objects are set, so verification sees a fully initialised
			// method.
			VerifyTestResultDefinitions();
		}

		public AutoHookParameters AutoHookParameters { get; set; }

        public Loopheight LoopheightParameters { get; set; }

        public double MovementSpeed { get; set; }
		public double LoopHeight { get; set; }

		/// <summary>
		/// Both the whole-object error and the MovementSpeed error come from the same speed check
		/// with argument 1000.
		/// </summary>
		public override string Error => validateTestSpeed(1000);

		public override string this[string propertyName]
		{
			get
			{
				// MovementSpeed is the only property given a per-property error; every other name
				// returns null.
				if (propertyName == nameof(MovementSpeed))
				{
					return validateTestSpeed(1000);
				}

				return null;
			}
		}

        public override void VerifyTestResultDefinitions()
        {
            // Registers LoopHeight as a required result type before checking against the allowed
            // list.
            CheckTestResultType(true, TestResultType.LoopHeight);
            Verify(allowedresulttypes);
        }

        public override string HelpText => Properties.Resources.Helptext_method;

        public override string resourceDir
		{
			get
			{
				// Computed lazily from the runtime type and reused on every later call.
				if (_resourceDir == null) { _resourceDir = this.GetType().TypeToResourceDirectoryInPackNotation(); }
				return _resourceDir;
			}
		}

		public override string pictogramLocation => "resources/loopheight.png";

		public override string pictogramForLightBackgroundLocation => "resources/loopheightcombo.png";

		public override Type MethodType => typeof(IMethodLoopheight);

		/// <summary>
		///     There is a problem in this method. The response to the event
		///     IMoveApiCYD3200.BeckhoffevAxisTouchObject is not within the limits of a soft realtime task.
		///     It is too late to send back anything to the Beckhoff controller.
		///     This is why we cannot use the Navigate routine to touchdown, and have to instead create a special
		///     method in C++ to this immediate stopping.
		/// </summary>
		public override Task<Tuple<bool, IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit, bool recordFullGraph = false)
        {
			// Runs entirely on the calling thread; each result is wrapped with Task.FromResult.
			ClearTestMessage();
            UtilsManaged45.Utils45.LogFunctionCall(this, "ExecAsync");
			// An abort already in progress stops the run before any position is read or any stage
			// is touched.
			if (tester.AbortInProgress) { throw new AbortedException($"Aborted while performing {nameof(Loopheight)} measurement ", SharedClassesApplicationErrors.Aborted); }

			_stepIndex = 0;
			tester.ReportProgressMethod(MeasurementName + string.Format("step {0}, retrieve current position", ++_stepIndex));

			var startPos = tester.GetPosition(false, true);

			Trace.WriteLine($"startPos = {startPos}");

			// X, Y and P are marked not to move, so every return to this position only moves the
			// axes left enabled.
			var startPosWithEnabledAxes = new PositionWithEnabledAxes(startPos) { MoveX = false, MoveY = false, MoveP = false };

			MeasurementForce measurement = null;
			// Checks the wire-detect force setting before any motion, the same check the editor
			// control makes when it opens.
			LoopheightParameters?.VerifyAndSetWireDetectForce();

            try
            {
                Trace.WriteLine(MeasurementName + string.Format("step {0}, increase the tool protection limits appropriately", ++_stepIndex));
                tester.SetToolProtectionLimits(true, true, "actual test starts");

				Trace.WriteLine(MeasurementName + string.Format("step {0}, increasing power to the stages", ++_stepIndex));

				// Defaults to 100 gram-force, replaced by the active sensor assembly's maximum
				// when one is present.
				var forceRange = SiUnitsBase.FromGramForce(100);

				var sensorAssembly = measurementUnit.ActiveSensorAssembly;
				if (sensorAssembly != null)
				{
					forceRange = sensorAssembly.MaxValue;
					SetMeasurementSamplingRate(tester, sensorAssembly);
				}

				// Powers only the Z stage for the chosen force range.
				tester.PrepareStages(forceRange, new List<LinearAxis> { LinearAxis.Z }, false);

				if (PerformNullingBeforeTest)
				{
					tester.ReportProgressMethod(MeasurementName + string.Format("step {0}, null force sensor", ++_stepIndex));
					tester.NullSensor();
				}
				else
				{
					tester.ReportProgressMethod(MeasurementName + string.Format("step {0}, null force sensor skipped", ++_stepIndex));
				}

				if (tester.AbortInProgress)
				{
					throw new AbortedException($"Aborted while {nameof(Loopheight)} measurement ", SharedClassesApplicationErrors.AbortedWhilePrepare);
				}

                // Created before the touch moves so the catch and finally blocks have a
                // measurement to attach errors to and to finish.
                measurement = new MeasurementForce(tester, this, new List<LinearAxis> {LinearAxis.Z}, DateTimeOffset.Now)
                {
                    StartPosition = startPos
                };

                double zHeightTouchDown = 0;
				double zHeightTouchUp = 0;
                var isWireDetectStartPositionInsideWire = false;
				// Without auto-hook, SkipMeasurement decides whether the start position is inside
				// the wire; if so, touchdown still runs with that flag set, touch-up is skipped,
				// and the method moves back and ends with (true, null).
				if (AutoHookParameters?.EnableAutoHook != true)
				{
					if (LoopheightParameters != null)
					{
						isWireDetectStartPositionInsideWire = LoopheightParameters.SkipMeasurement();
						zHeightTouchDown = LoopheightParameters.PerformTouchdown(tester, AutoHookParameters, MovementSpeed, MeasurementName, startPosWithEnabledAxes, isWireDetectStartPositionInsideWire);
					}

					if (!isWireDetectStartPositionInsideWire && LoopheightParameters != null)
					{
						zHeightTouchUp = LoopheightParameters.PerformTouchUp(tester, MeasurementName);
						LoopheightParameters.ReturnToStartPositionAfterTouchup(tester, AutoHookParameters, MovementSpeed, MeasurementName, startPosWithEnabledAxes);
					}

					if (isWireDetectStartPositionInsideWire)
					{
						// This move runs only on the inside-wire path; the finally block may then
						// move to the start position again when return is enabled.
						if (ReturnToStartPositionParameters != null) tester.GotoPosition(startPosWithEnabledAxes, new Velocity { x = ReturnToStartPositionParameters.MovementSpeed, y = ReturnToStartPositionParameters.MovementSpeed, z = ReturnToStartPositionParameters.MovementSpeed });

						FinishMeasurement(measurement, tester);
						return Task.FromResult(new Tuple<bool, IMeasurement>(true, null));
					}
				}
				else
				{
					Trace.WriteLine(MeasurementName + string.Format("step {0}, {1} ", ++_stepIndex, AutoHookParameters));

					// Rotation argument for the auto-hook pre-measurement: +90 for clockwise, −90
					// otherwise.
					var tmp = AutoHookParameters.EnableRotateClockwise ? 90.0 : -90.0;

					var autoHookStep = 0;
					// Along-wire positioning sets the auto-hook Z height right after the
					// inside-wire check, and only when loop height parameters exist.
					if (AutoHookParameters.EnablePositionAlongWire)
					{
						if (LoopheightParameters != null)
						{
							isWireDetectStartPositionInsideWire = LoopheightParameters.SkipMeasurement();
							AutoHookParameters.AutoHookZHeight(tester, LinearAxis.Z);
						}

						// The auto-hook positioning move is skipped when the start is already
						// inside the wire.
						if (!isWireDetectStartPositionInsideWire)
						{
							AutoHookParameters.AutoHookAlongWirePreMeasurement(tester, LinearAxis.Z, tmp);
							tester.ReportProgressMethod(string.Format("  autohook step {0}: start {1}", ++autoHookStep, MeasurementName));
						}

						if (LoopheightParameters != null)
						{
							zHeightTouchDown = LoopheightParameters.PerformTouchdown(tester, AutoHookParameters, MovementSpeed, MeasurementName, startPosWithEnabledAxes, isWireDetectStartPositionInsideWire);
						}

						if (isWireDetectStartPositionInsideWire)
						{
							FinishMeasurement(measurement, tester);
							// no exception but no valid test as well.
							return Task.FromResult(new Tuple<bool, IMeasurement>(true, null));
						}

						if (LoopheightParameters != null)
						{
							zHeightTouchUp = LoopheightParameters.PerformTouchUp(tester, MeasurementName);
							LoopheightParameters.ReturnToStartPositionAfterTouchup(tester, AutoHookParameters, MovementSpeed, MeasurementName, startPosWithEnabledAxes);
						}
					}
					else // we want to position across the wire
					{
						if (LoopheightParameters != null)
						{
							isWireDetectStartPositionInsideWire = LoopheightParameters.SkipMeasurement();
						}

						// Across-wire positioning follows the same order as along-wire, without
						// the Z height step.
						if (!isWireDetectStartPositionInsideWire)
						{
							AutoHookParameters.AutoHookAcrossWirePreMeasurement(tester, LinearAxis.Z, tmp);
							tester.ReportProgressMethod(string.Format("  autohook step {0}: start {1}", ++autoHookStep, MeasurementName));
						}
						if (LoopheightParameters != null)
						{
							zHeightTouchDown = LoopheightParameters.PerformTouchdown(tester, AutoHookParameters, MovementSpeed, MeasurementName, startPosWithEnabledAxes, isWireDetectStartPositionInsideWire);
						}

						if (isWireDetectStartPositionInsideWire)
						{
							FinishMeasurement(measurement, tester);
							// no exception but no valid test as well.
							return Task.FromResult(new Tuple<bool, IMeasurement>(true, null));
						}

						if (LoopheightParameters != null)
						{
							zHeightTouchUp = LoopheightParameters.PerformTouchUp(tester, MeasurementName);
							LoopheightParameters.ReturnToStartPositionAfterTouchup(tester, AutoHookParameters, MovementSpeed, MeasurementName, startPosWithEnabledAxes);
						}
					}
					// An abort during the auto-hook sequence ends with (false, null) and records
					// no loop height result.
					if (tester.AbortInProgress)
					{
						return Task.FromResult(new Tuple<bool, IMeasurement>(false, null));
					}
				}

				Utils.ReportProgress(MeasurementName + string.Format("step {0}, {1} test finished", ++_stepIndex, MeasurementName));

				// Touchdown minus touch-up height, e.g. 0.0012 − 0.0009 = 0.0003, which
				// CalculateLoopheight then turns into the reported value.
				var loopheightSample = zHeightTouchDown - zHeightTouchUp;
				LoopHeight = LoopheightParameters.CalculateLoopheight(loopheightSample);
				// LoopHeight is logged in micrometres, so it is held in metres.
				Trace.WriteLine($"Loopheight: {LoopHeight * 1e6} [µm]");

				// TestResults may start out null, so it is created before the single LoopHeight
				// result is added.
				if (measurement.TestResults == null)
				{
					measurement.TestResults = new List<ITestResult>();
				}

				measurement.TestResults.Add(new TestResultSingleDouble() { TestResultType = TestResultType.LoopHeight, Value = LoopHeight });

				// A completed measurement returns false with the measurement; the inside-wire
				// paths return true with null.
				return Task.FromResult(new Tuple<bool, IMeasurement>(false, measurement));
			}
			catch (ToolProtectionLimitExceededException e)
            {
                // The exception is stored on the partial measurement, which travels inside the
                // wrapper so the caller can keep it. Other exception types pass through unchanged
                // after the finally block.
                if (measurement != null)
                {
                    measurement.Ex = e;
                }

                throw new PreservableAbortedMeasurementException("Error while executing '" + Name + "'", e, measurement);
            }
            finally
            {
                // Cleanup runs on every exit, including the early returns and exceptions above.
                try
                {
					if (AutoHookParameters?.EnableAutoHook != true)
					{
						// The abort flag is cleared before the return moves in both branches.
						tester.AbortInProgress = false;
                        if (EnableReturnToStartPosition && ReturnToStartPositionParameters != null)
						{
							tester.ReportProgressMethod(MeasurementName + string.Format("step {0}, stepping back to start position", ++_stepIndex));

							tester.GotoPosition(startPosWithEnabledAxes, new Velocity { x = ReturnToStartPositionParameters.MovementSpeed, y = ReturnToStartPositionParameters.MovementSpeed, z = ReturnToStartPositionParameters.MovementSpeed });
						}
					}
					else if (!(LoopheightParameters != null && LoopheightParameters.SkipMeasurement()))
					{
						tester.AbortInProgress = false;
						// Uses the same clockwise/anticlockwise choice as the pre-measurement
						// rotation, as an int.
						var rotationPitch = AutoHookParameters.EnableRotateClockwise ? 90 : -90;
						if (AutoHookParameters.EnablePositionAlongWire)
						{
							LogTiming("Auto Hook along wire postmeasurement", () => AutoHookParameters.AutoHookAlongWirePostMeasurement(tester, rotationPitch, LinearAxis.Z, startPosWithEnabledAxes.z));
						}
						else
						{
							LogTiming("Auto Hook accross wire postmeasurement", () => AutoHookParameters.AutoHookAcrossWirePostMeasurement(tester, rotationPitch, LinearAxis.Z, startPosWithEnabledAxes.z));
						}
					}
					if (measurement != null)
					{
						FinishMeasurement(measurement, tester);
					}
				}
				catch (Exception e)
				{
					// Any cleanup failure goes to HandleException instead of escaping the finally
					// block, where it would replace the method's result or original exception.
					e.HandleException();
				}
			}
		}

		private void FinishMeasurement(MeasurementForce measurement, ITester tester)
		{
			measurement.FinishMeasurement(tester);
		}

		public override UIElement GetUserControlMethod(IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods)
		{
			return new UserControlLoopheightMethod(this, userRightsEvaluator, testerSupportForEditingMethods);
		}

		public override UIElement GetUserControlAutograding(ISPCResultcodeGroup resultcodeGroup, ISPCDataProviderInterface dataProviderInterface)
		{
			return null;
		}

		/// <summary>
		/// Loop height has no force-range dependent settings to reset.
		/// </summary>
		public override void InitializeForceRangeDependenciesToDefault(double forceRange)
		{
		}

		public override void ResetParameters()
		{
			base.ResetParameters();

			// Base reset does not cover the loop height parameter object, so it is reset here when
			// present.
			LoopheightParameters?.Reset();
		}

		public override bool HasPositiveTestDirection()
		{
			return true;
		}

		public override IMethod GetSampleMethod()
		{
			return GetSampleMethod("sample loopheight measurement 25 µm gold wire");
		}

		public override List<IMethod> GetSampleMethods()
		{
			var list = new List<IMethod>();

			var sampleMethod = GetSampleMethod("loopheight 25 µm gold wire");
			list.Add(sampleMethod);

			return list;
		}

		public override bool IsSensorSuitable(ISensor sensor)
		{
			// Only pull sensors are accepted for this method.
			if (sensor is IPullSensor)
			{
				return true;
			}
			return false;
		}

		public override void ReadXml(XmlReader reader)
        {
			// Fresh parameter objects are created first, so any element missing from the XML
			// leaves its default, not a value from before.
			LoopheightParameters = new Loopheight();
			AutoHookParameters = new AutoHookParameters();
			ReturnToStartPositionParameters = new ReturnToStartPositionParameters();

			// Reads elements until the closing Method element; known elements are handled here and
			// the rest go to ReadXMLElement.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						var nodeName = reader.Name;
						switch (nodeName)
						{
							case nameof(LoopheightParameters):
								var loopheightParameters = new Loopheight();
								loopheightParameters.ReadXml(reader);
								LoopheightParameters = loopheightParameters;
                                break;
							case nameof(AutoHookParameters):
								// Written by WriteXml with type info, so the concrete type is
								// rebuilt from the stored type name.
								AutoHookParameters = SharedClasses.LocalXmlUtils.Read<AutoHookParameters>(reader);
								break;
							case nameof(MovementSpeed):
								// Parsed with the invariant culture to match the "R" round-trip
								// format written by WriteXml.
								MovementSpeed = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
								break;

							default:
								ReadXMLElement(reader.Name, reader);
								break;
						}
						break;
					case XmlNodeType.EndElement:
						if (reader.Name == "Method")
						{
							// Result definitions are re-verified only when the closing Method
							// element is reached.
							VerifyTestResultDefinitions();
							return;
						}
						break;
				}
			}
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			// "R" with the invariant culture writes a string that parses back to the same double.
			writer.WriteElementString(nameof(MovementSpeed), MovementSpeed.ToString("R", CultureInfo.InvariantCulture));
			if (LoopheightParameters != null)
			{
				writer.WriteStartElement(nameof(LoopheightParameters));
				LoopheightParameters.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (AutoHookParameters != null)
			{
				XmlUtils.XmlWriteWithTypeInfo(writer, nameof (AutoHookParameters), AutoHookParameters);
			}
		}

		public bool Equals(MethodLoopheight other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			// ReSharper disable once PossibleNullReferenceException
			return base.Equals(other)
				&& MovementSpeed.Equals(other.MovementSpeed)
				&& object.Equals(LoopheightParameters, other.LoopheightParameters)
				&& object.Equals(AutoHookParameters, other.AutoHookParameters);
		}

		public override bool Equals(object other)
		{
			if (!(other is MethodLoopheight))
			{
				return false;
			}
			return Equals((MethodLoopheight)other);
		}

		public override int GetHashCode()
		{
			// Combines the same members that Equals compares, so equal methods produce the same
			// hash.
			var hashCode = base.GetHashCode();
			hashCode ^= MovementSpeed.GetHashCode();
            hashCode ^= LoopheightParameters.GetHashCode();
            hashCode ^= AutoHookParameters.GetHashCode();

			return hashCode;
		}

		public override string ToString()
		{
			var converter = new FormatterLengthToUserPreference();
			var stringBuilder = new StringBuilder();
			// The non-breaking space keeps the speed value on the same line as its label; units
			// follow the user's length and time presets.
			stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "Movement speed :\u00A0{0} [{1}/{2}]", converter.Convert(MovementSpeed, typeof(string), null, UtilityLengthPresets.Culture), UtilityLengthPresets.Unit, UtilityTimePresets.Unit));

			if (LoopheightParameters != null)
			{
                stringBuilder.AppendLine(LoopheightParameters.ToString());
			}

			if (AutoHookParameters != null)
			{
				stringBuilder.AppendLine(AutoHookParameters.ToString());
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// The sample uses 1 mm/s for both the test movement and the return to the start position,
		/// and leaves the return out of the graph.
		/// </summary>
		public static MethodLoopheight GetSampleMethod(string name)
		{
			return new MethodLoopheight
			{
				Name = name,
				ReturnToStartPositionParameters = new ReturnToStartPositionParameters { IncludeInGraph = false, MovementSpeed = 1.0 * MilliMeterPerSecond },
				MovementSpeed = 1.0 * MilliMeterPerSecond
			};
		}

		public override IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset startdatetime)
		{
			// Measurements of this method are force measurements, whatever axes are passed in.
			return new MeasurementForce(tester, method, axes, startdatetime);
		}
	}

	/// <summary>
	/// Rebuilds an XML-serialised object whose concrete type name is stored in the XML.
	/// </summary>
	public static class LocalXmlUtils
	{
		public static T Read<T>(XmlReader reader) where T: class
		{
			// Throws GetTypeException when the type name cannot be resolved from the calling
			// context.
			var typeString = XmlUtils.ReadTypeName(reader);
			var type = Type.GetType(typeString);
			if (type == null)
			{
				throw new GetTypeException($"Cannot create '{typeString}' from '{Assembly.GetAssembly(typeof(LocalXmlUtils)).FullName}'");
			}

			// The constructed object must implement IXmlSerializable, or the cast throws
			// InvalidCastException. A wrong type for T gives null, not an exception.
			var obj = Utils.ConstructObject(type);
			((IXmlSerializable)obj).ReadXml(reader);

			return obj as T;
		}
	}
}
