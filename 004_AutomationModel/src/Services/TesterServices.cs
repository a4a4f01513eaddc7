/*
 * Static helpers that sit between automation runs and an ITester: they position the stage and
 * tool, select sensors, wait on joystick input, switch the measurement unit between spread and
 * unspread, and save placeholder measurements. The motion helpers convert between camera and tool
 * coordinates by adding or subtracting a tool-to-camera offset. They then climb to a safe Z
 * height, set the spread state and make the move. Tester errors go to HandleException and, where a
 * run is affected, are rethrown as RunAutomationException or ResolvableRunAutomationException with
 * an AutomationApplicationErrors code. Table-map and concentricity settings are kept in static
 * fields, so each remember or disable call must later be matched by the restore call.
 */
using FormatterForceToUserPreference = WELRORA.UtilsManaged.FormatterForceToUserPreference;
using SPCWarnings = WELRORA.CondorSigma.SPCWarnings;
using TaskServices = WELRORA.Wpf.MVVM.TaskServices;
using TestResultDefinition = WELRORA.CondorSigma.TestResultDefinition;
using TestResultSingleDouble = WELRORA.CondorSigma.TestResultSingleDouble;
using UnitForcePreset = WELRORA.UtilsManaged.UnitForcePreset;
using ViewModelSensorSerialNrSelection = AutomationModel.ViewModels.ViewModelSensorSerialNrSelection;
using ViewWindowSensorSerialNrSelection = AutomationModel.Views.ViewWindowSensorSerialNrSelection;
using WELRORA.SigmaInterfaces;
using System;
using System.Collections.Generic;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using System.Diagnostics;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;
using System.Windows.Media;
using AutomationModel.Entries;
using System.Linq;
using AutomationModel.Helpers;
using System.Threading.Tasks;
using WELRORA.TesterInterface;

namespace AutomationModel.Services
{
  /// <summary>
  /// Holds no instance state; the only shared state is the pair of static fields in the TableMap
  /// region, which is one set for the whole process and not one per tester.
  /// </summary>
  public static class TesterServices
  {
    #region Stage Position

    /// <summary>
    /// Move to stage position with fly height from control
    /// </summary>
    /// <param name="tester"></param>
    /// <param name="runsettings"></param>
    /// <param name="stagepos"></param>
    internal static void SetStagePosition(ITester tester, RunSettings runsettings, StagePosition stagepos)
    {
      if (tester == null)
        return;

      // PtaMu is set directly on the tester; every other stage position is reached from the
      // current position through ToStagePosition with a fly height.
      if (stagepos == StagePosition.PtaMu)
        tester.SetStagePosition(stagepos);
      else
      {
        // A null runsettings gives a fly height of 0 instead of the configured safe Z height.
        var flyh = runsettings == null ? 0 : runsettings.SafeZHeight;
        var pos = tester.GetPosition();
        tester.ToStagePosition(pos, stagepos, flyh, new BasePELVILIAVector(), false);
      }
    }

    #endregion

    #region Sensor

    /// <summary>
    /// Returns the index of a sensor position suited to the method, or null when the method,
    /// measurement unit or its sensor list is missing; throws when no valid sensor can be chosen.
    /// methodSetting must implement IMethodRequiringBondTester, or the cast below throws.
    /// </summary>
    internal static int? GetSensorPosition(ITester tester, IMethod methodSetting, RunSettings runSettings, double? forceRange, bool showselection = true)
    {
      var mu = tester.MeasurementUnit;
      if (methodSetting == null || mu == null || mu.SensorAssemblies == null)
        return null;

      //try to use the active sensortype
      var sas = tester.CurrentlyActiveSensorAssembly;
      // Fast path with no dialog and no thread switch: the active assembly is kept if the method
      // accepts it and either no force range was asked for or its range matches exactly.
      if (sas != null && ((IMethodRequiringBondTester)methodSetting).IsSensorAssemblySuitable(sas) && (!forceRange.HasValue || forceRange == sas.GetForceRange()))
        return mu.PositionIndexActiveSensor;

      int pos = mu.PositionIndexActiveSensor;
      // The selection may show a dialog, so it runs on the base control's thread; an exception
      // there sets pos to -1.
      runSettings.BaseControl.GetBaseControl().Invoke(() =>
      {
        try
        {
          // Null is passed as the first argument; showselection decides whether the tester may ask
          // the operator to choose.
          pos = tester.GetSensorPositionFromMethod(null, methodSetting, forceRange, false, showselection);
        }
        catch (Exception ex)
        {
          ex.HandleException(false);
          // -1 marks failure here, so a selection error is turned into the exception below instead
          // of escaping from the invoked delegate.
          pos = -1;
        }
      });
      if (pos != -1)
        return pos;

      // The culture argument formats the force range; a null forceRange is formatted as empty
      // text.
      throw new ResolvableRunAutomationException(string.Format(System.Globalization.CultureInfo.InstalledUICulture, "No valid sensor for method {0} and force range {1:F2} [N] selected", methodSetting.Name, forceRange), AutomationApplicationErrors.NoValidSensorForThisMethod);
    }

    /// <summary>
    /// posNr is the zero-based position; the log message shows it as posNr + 1. Any failure,
    /// including the NoSensorAtThisPosition exception from the inner catch, is caught by the outer
    /// catch and rethrown with ErrorWhileSelectingSensor, with the earlier exception as its inner
    /// exception.
    /// </summary>
    internal static void PerformSensorSelection(ITester tester, RunSettings runSettings, int posNr)
    {
      try
      {
        try
        {
          // The true flag and SafeZHeight are passed so the tester can move clear at the safe
          // height during the change.
          tester.SelectSensorByPosition(posNr, true, runSettings.SafeZHeight);
        }
        catch (IndexOutOfRangeException ir)
        {
          ir.HandleException(false);
          throw new RunAutomationException(string.Format("No sensor found on position {0}", posNr), AutomationApplicationErrors.NoSensorAtThisPosition, ir);
        }

        // The log message is set only when an active assembly with a sensor exists after the
        // switch; otherwise the selection still counts as done.
        var sas = tester.CurrentlyActiveSensorAssembly;
        if (sas != null)
        {
          var sensor = sas.Sensor;
          if (sensor != null)
            runSettings.LogAutomationMessage = string.Format("Sensor changed to position {0}. Sensor {1} with serial number {2} is selected.", posNr + 1, sas.Name, sensor.SerialNumber);
        }
      }
      catch (Exception ex)
      {
        ex.HandleException(false);
        throw new RunAutomationException("Error while selecting sensor", AutomationApplicationErrors.ErrorWhileSelectingSensor, ex);
      }
    }

    /// <summary>
    /// Searches in three stages and returns the first hit. First, the active sensor when it matches
    /// serial number, type and force range together. Second, any valid assembly with that serial
    /// number, whatever its type or range. Third, a single valid assembly with the same type and
    /// exactly the same force range. Returns null when the measurement unit or its list is missing,
    /// or when stage three finds no candidate or more than one.
    /// </summary>
    private static string GetSensorSerialNumber(ITester tester, string sensorSerialNumber, Type sensorType, double forceRange)
    {
      //check if the sensor with serial number is active, then use this sensor
      var sensorassembly = tester.CurrentlyActiveSensorAssembly;
      if (sensorassembly != null && sensorassembly.IsValid())
      {
        var sensor = sensorassembly.Sensor;
        if (sensor != null && !string.IsNullOrEmpty(sensorSerialNumber) && sensorType != null && sensor.SerialNumber == sensorSerialNumber && sensorassembly.GetSensorType() == sensorType && forceRange == sensorassembly.GetForceRange())
        {
          //this sensor is given serial number
          return sensorSerialNumber;
        }
      }

      //no active sensor given serial number, check if serial number is available inside the measurement unit and jump to the right position
      var mu = tester.MeasurementUnit;
      if (mu == null)
        return null;

      var sas = mu.SensorAssemblies;
      if (sas == null)
        return null;

      foreach (var sas1 in sas)
      {
        // This stage compares the serial number only; type and force range are not checked.
        if (sas1 != null && sas1.IsValid() && sas1.Sensor.SerialNumber == sensorSerialNumber)
          return sensorSerialNumber;
      }

      //no sensor found with sensornumber, find it based on type and force
      var ffsensors = new List<string>();
      foreach (var sas1 in sas)
      {
        if (sas1 != null && sas1.IsValid() && sas1.GetSensorType() == sensorType)
        {
          var sensor = sas1.Sensor;
          if (forceRange == sas1.GetForceRange())
            ffsensors.Add(sensor.SerialNumber);
        }
      }
      if (ffsensors.Count == 0)
        return null;

      // Two candidates with the same type and range are treated like none, so the caller asks the
      // operator to choose instead of taking one at random.
      if (ffsensors.Count > 1)
        return null;

      return ffsensors[0];
    }

    /// <summary>
    /// Get new tool position based on difference from sensor/fiducial spec position
    /// </summary>
    /// <param name="sensorSerialNumber"></param>
    /// <param name="sensorType"></param>
    /// <param name="forceRange"></param>
    /// <param name="fiducialCameraPosition"></param>
    /// <param name="positionOfFiducialInCamera"></param>
    /// <param name="positionIsAtToolPosition"></param>
    /// <param name="foundsensorSerialNumber">serial number that was found after running this method</param>
    /// <returns></returns>
    internal static BaseXYZPVector GetToolToCameraOffset(ITester tester, string sensorSerialNumber, Type sensorType, double forceRange, StagePosition fiducialCameraPosition, Position positionOfFiducialInCamera, bool positionIsAtToolPosition, out string foundsensorSerialNumber)
    {
      // The out value is cleared first so that it is defined on the early return.
      foundsensorSerialNumber = null;
      // Without a tester or measurement unit the result is a default-constructed vector and the
      // found serial number stays null.
      if (tester == null || tester.MeasurementUnit == null)
        return new BaseXYZPVector();

      foundsensorSerialNumber = GetSensorSerialNumber(tester, sensorSerialNumber, sensorType, forceRange);
      if (string.IsNullOrEmpty(foundsensorSerialNumber))
      {
        string selectedserialnr = null;
        // The selection window is modal and is created inside Invoke; a cancelled dialog leaves
        // selectedserialnr null, which leads to the exception below.
        WpfControlExtensions.Invoke(() =>
        {
          var vm = new ViewModelSensorSerialNrSelection(tester);
          var view = new ViewWindowSensorSerialNrSelection
          {
            DataContext = vm
          };
          if (view.ShowDialog() == true)//modal dialog for now
            selectedserialnr = vm.SelectedSensorSerialNr;
        });

        foundsensorSerialNumber = selectedserialnr;

        if (string.IsNullOrEmpty(foundsensorSerialNumber))
        {
          var forceFormatter = new FormatterForceToUserPreference();
          // sensorType is dereferenced here, so a null type at this point throws before the
          // RunAutomationException is built.
          throw new RunAutomationException(string.Format("No sensor found on current tester with serial nr '{0}', type '{1}' and force range {2} {3}", sensorSerialNumber, sensorType.Name, forceFormatter.Convert(forceRange, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture), UnitForcePreset.Unit), AutomationApplicationErrors.NoValidSensor);
        }
      }

      // The offset is looked up for the serial number actually found or chosen, which may differ
      // from the one requested.
      var posofmu_tool = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(foundsensorSerialNumber, fiducialCameraPosition, positionOfFiducialInCamera, positionIsAtToolPosition);
      return new BaseXYZPVector(posofmu_tool);
    }

    #endregion

    #region Joysticks

    /// <summary>
    /// Shows an operator message, applies font settings, then blocks until the joystick Test button
    /// is pressed, the timeout expires or cancellation is requested. Every failure, including
    /// cancellation, is rethrown as ResolvableRunAutomationException. The finally block always
    /// clears the message.
    /// </summary>
    internal static void WaitOnJoystickTestButton(ITester tester, RunSettings runsettings, string addInfo, bool joyMode, System.Threading.CancellationToken cancellationToken, SerializableFontSettings fontSettings = null)
    {
      try
      {
        if (joyMode)
        {
          // joyMode only changes the wording: joysticks may be used to change the position before
          // Test is pressed.
          runsettings.UserActionRequiredMessage = addInfo + " \n" + Resources.Use_joysticks_to_change_the_current_position_Press_Test_etc;
        }
        else
        {
          runsettings.UserActionRequiredMessage = addInfo + " \n" + Resources.Press_Test_button_on_joysticks_to_to_continue;
        }
        Utils.OperatorLogReceive(runsettings.UserActionRequiredMessage);

        //needs to be run on UI thread, since it updates dependency properties, example in test sequencer app
        TaskServices.PerformInvokeDispatcherAction(() =>
        {
          //priority, even if fontsettings are not given, use the default value of fontsettings to make it possible to later restore it
          if (fontSettings != null)
          {
            // Given settings are copied field by field through their hex and name forms into the
            // existing font settings object, which stays the same instance.
            runsettings.UserActionRequiredFontSettings.BackgroundColorHex = fontSettings.BackgroundColorHex;
            runsettings.UserActionRequiredFontSettings.TextColorHex = fontSettings.TextColorHex;
            runsettings.UserActionRequiredFontSettings.FontFamilyName = fontSettings.FontFamilyName;
            runsettings.UserActionRequiredFontSettings.FontSize = fontSettings.FontSize;
            runsettings.UserActionRequiredFontSettings.Italic = fontSettings.Italic;
            runsettings.UserActionRequiredFontSettings.Bold = fontSettings.Bold;
          }
          else
          {
            // With no settings given, the defaults of a new SerializableFontSettings are applied
            // through the typed properties, then UpdateSerializedValues is called on the target
            // after those properties are set.
            var fs = new SerializableFontSettings();
            runsettings.UserActionRequiredFontSettings.BackgroundColor = fs.BackgroundColor;
            runsettings.UserActionRequiredFontSettings.TextColor = fs.TextColor;
            runsettings.UserActionRequiredFontSettings.FontFamily = fs.FontFamily;
            runsettings.UserActionRequiredFontSettings.FontSize = fs.FontSize;
            runsettings.UserActionRequiredFontSettings.FontStyle = fs.FontStyle;
            runsettings.UserActionRequiredFontSettings.FontWeight = fs.FontWeight;
            runsettings.UserActionRequiredFontSettings.UpdateSerializedValues();
          }
        }, nameof(WaitOnJoystickTestButton), true);
        // Blocks the calling thread, so this must not run on the UI thread that the dispatcher
        // action above needs.
        tester.WaitJoystickButtonPressed(JoystickButtons.DoTest, 2000000, cancellationToken);
      }
      catch (Exception ex)
      {
        throw new ResolvableRunAutomationException("Error while waiting on joystick button", AutomationApplicationErrors.ErrorWhileWaitingForJoystickButton, ex);
      }
      finally
      {
        runsettings.UserActionRequiredMessage = "";
      }
    }

    #endregion

    #region Spread
    /// <summary>
    /// Does nothing when tester, runsettings or the measurement unit is missing, or when the unit
    /// is already unspread.
    /// </summary>
    internal static void UnSpread(ITester tester, RunSettings runsettings)
    {
      var mu = tester?.MeasurementUnit;
      if (tester == null || runsettings == null || mu == null)
        return;

      if (mu.InBetween2Sensors)
      {
        // Climbs to safe Z before the unit changes shape. The camera optimisation is turned off
        // before the tool protection limits return to the sensor values, which is the reverse of
        // the order in Spread.
        GotoSafeZHeight(tester, runsettings);
        mu.OptimizeForCameraPosition(false);
        tester.SetToolProtectionLimits(false, true, "set tool protection back to sensors tool protection");
      }
    }

    /// <summary>
    /// Mirror of UnSpread: does nothing if the unit is already between two sensors, and otherwise
    /// goes to safe Z first.
    /// </summary>
    internal static void Spread(ITester tester, RunSettings runsettings)
    {
      var mu = tester?.MeasurementUnit;
      if (tester == null || runsettings == null || mu == null)
        return;

      if (!mu.InBetween2Sensors)
      {
        GotoSafeZHeight(tester, runsettings);
        // The tool protection limits for the in-between position are set before the unit moves
        // into it.
        tester.SetToolProtectionLimits(true, true, "set tool protection to move to position between two sensors");
        mu.OptimizeForCameraPosition(true);
      }
    }
    #endregion

    #region Table map

    #region TesterSpecific Settings
    /// <summary>
    /// Sets the tester specific default settings in automation at the moment of this call
    /// Only call this method on the correct thread
    /// </summary>
    /// <param name="tester"></param>
    /// <param name="automation"></param>
    internal static void SetDefaultTesterSpecificAutomationSettings(ITester tester, AutomationModel.Entries.Automation automation)
    {
      // Called on the thread that owns the automation. Table mapping is copied from the tester.
      // Concentricity correction is switched on when at least one valid sensor with a P axis has a
      // correction vector whose x and y are both non-zero.
      if (tester == null || automation == null)
        return;

      var trace = "TesterServices.SetDefaultTesterSpecificAutomationSettings";
      Trace.WriteLine(trace + ", Set default automation settings for " + automation.AutomationName);
      automation.UseTableMapping = tester.XYTableMapEnabled;
      Trace.WriteLine(string.Format("{0}, use table mapping: {1}", trace, automation.UseTableMapping));

      // Reset to false first, so the loop only has to find the first sensor that needs it.
      automation.UseConcentricityCorrection = false;
      var mu = tester.MeasurementUnit;
      // When the tester has no measurement unit the method returns here, and
      // TesterSpecificDefaultsSet stays unset.
      if (mu == null)
        return;

      foreach (var ca in mu.SensorAssemblies)
      {
        if (ca == null || !ca.IsValid())
          continue;

        if (ca.Sensor is IHasPAxis pa && pa.Axis != null)
        {
          var conv = pa.Axis.ConcentricityCorrectionVector;
          // Both components must be non-zero; a vector such as (0.02, 0) does not count.
          if (conv.x != 0 && conv.y != 0)
          {
            automation.UseConcentricityCorrection = true;
            break;
          }
        }
      }
      automation.TesterSpecificDefaultsSet = true;
      Trace.WriteLine(string.Format("{0}, use concentricity correction: '{1}'", trace, automation.UseConcentricityCorrection));
    }

    /// <summary>
    /// Create an empty measurement, needed for e.g. UMAP, BPC and CRT
    /// </summary>
    /// <param name="automationEntry"></param>
    /// <param name="sampleDefinition"></param>
    /// <param name="tester"></param>
    /// <param name="runSettings"></param>
    /// <param name="runStorage"></param>
    /// <param name="correlationFactor"></param>
    /// <param name="export"></param>
    internal static void SaveEmptyMeasurementPlaceHolder(AutomationEntry automationEntry, SampleDefinition sampleDefinition, ITester tester, RunSettings runSettings, RunStorage runStorage, string designation, double correlationFactor, bool export)
    {
      var method = sampleDefinition?.Method;
      if (method == null)
        return;

      var automation = automationEntry.GetAutomation();
      if (automation == null)
        return;

      var em = (method as IMethodRequiringBondTester)?.GetEmptyMethodMeasurement(tester, method, null, DateTimeOffset.Now);
      if (em == null)
        return;

      // One zero-valued result is added for each result definition of the method, so the SPC check
      // and save see the full set of result types.
      foreach (var tr in method.TestResultDefinitions)
        em.TestResults.Add(new TestResultSingleDouble() { TestResultType = tr.TestResultType, Value = 0 });

      em.StartPosition = tester.GetPosition(false);
      em.User = runSettings.CurrentUser;
      // When the sample definition has no sample numbers yet, a new sample is created first,
      // wrapped so the automation waits on operator confirmation while it is created.
      if (sampleDefinition.CountSampleNumbers() == 0)
      {
        automation.WrapAroundWaitingOnOperatorConfirmation(() =>
        {
          var loc = sampleDefinition.GetLocation();
          AutomationServices.NewSample(sampleDefinition, runSettings, loc?.Item1, loc?.Item2);
        });
      }

      em.SampleNr = sampleDefinition.GetCurrentSampleNr();
      // The sequence number is incremented before it is read. A save that ends as Skipped undoes
      // this further down so the next measurement reuses the number.
      sampleDefinition.IncrementLastSequenceNumberForSampleNr(em.SampleNr);
      em.SequenceNr = sampleDefinition.CurrentSequenceNrForSampleNr(em.SampleNr);
      em.SensorAssembly = tester.CurrentlyActiveSensorAssembly;
      em.Remark = runSettings.Remark;
      em.AutomationDesignation = designation;
      var warnings = method.SPCWarnings;
      if (warnings != null)
      {
        // A placeholder whose zero values fail the SPC limits, after the correlation factor is
        // applied, still adds to the failed count of the run.
        if (warnings.CheckIfValuesAreFail(em.TestResults, correlationFactor))
          runStorage.TotalNrFailedMeasLastRun++;
      }

      if (sampleDefinition.DefaultResultCodeNr != null)
        em.ResultcodeIndex = sampleDefinition.DefaultResultCodeNr.Value;

      int formNr = 0;
      if (sampleDefinition.FormNr != null)
        formNr = sampleDefinition.FormNr.Value;

      // Only the integer from the automation data is used; it is passed to the save call below.
      automationEntry.GetAutomationData(out int ar, out string _);

      var parent = automationEntry.GetParent();
      // The filter postfix comes from the parent's current cell and matrix postfix; with no
      // parent, null is passed to CreateFilterPostFix.
      var tuple = runSettings.BaseControl.AutomationMeasurementSave(em, correlationFactor, ar, formNr, export, MatrixEntry.CreateFilterPostFix(parent?.GetCurrentCellAndMatrixPostfix()));
      // The returned measurement is disabled whatever the save state is.
      runSettings.BaseControl.DisableMeasurement(tuple);

      // Only Saved adds to the measurement total. Skipped rolls back the increment made above, for
      // example from sequence 5 back to 4. Any other state leaves both totals unchanged.
      if (tuple.Item2 == ENMeasurementSavedStates.Saved)
        runStorage.TotalNrMeasurements++;
      else if (tuple.Item2 == ENMeasurementSavedStates.Skipped) //seqnr must be correct and hence decrement
        sampleDefinition.DecrementLastSequenceNumberForSampleNr(sampleDefinition.GetCurrentSampleNr());
    }
    #endregion

    #region TableMap

    /// <summary>
    /// Table-map state captured by RemememberUseTableMapping and put back by
    /// ResetTesterSpcificAutomationSettings.
    /// </summary>
    private static bool _rememberedusetablemapping = false;
    /// <summary>
    /// Correction vectors keyed by sensor serial number, filled when concentricity correction is
    /// disabled and emptied when it is restored; the key does not include the tester.
    /// </summary>
    private static readonly Dictionary<string, BaseXYVector> _rememberedconcentricitycorrections = new Dictionary<string, BaseXYVector>();

    /// <summary>
    /// Must run before SetTesterSpecificAutomationSettings changes the table map, or the reset puts
    /// back the changed value.
    /// </summary>
    internal static void RemememberUseTableMapping(ITester tester)
    {
      _rememberedusetablemapping = tester.XYTableMapEnabled;
      Trace.WriteLine(string.Format("{0}.{1}, tester: '{2}', remembered enable table map: '{3}'", nameof(TesterServices), nameof(RemememberUseTableMapping), tester.SerialNumber, _rememberedusetablemapping));
    }

    /// <summary>
    /// Applies the table-map flag and the concentricity state separately; a failure in one step is
    /// handled and does not stop the other.
    /// </summary>
    internal static void SetTesterSpecificAutomationSettings(ITester tester, bool usetablemap, bool useconcentricitycorrection)
    {
      if (tester == null)
        return;

      var trace = "TesterServices.SetTesterSpecificAutomationSettings, tester: '" + tester.SerialNumber + "'";
      try
      {
        tester.UseTableMap(usetablemap);
        Trace.WriteLine(string.Format("{0}, enable table map: '{1}'", trace, usetablemap));
      }
      catch (Exception ex)
      {
        ex.HandleException(false);
      }

      var mu = tester.MeasurementUnit;
      if (mu == null)
        return;

      try
      {
        // Enabling works only when something is remembered, and disabling only when nothing is
        // remembered yet. A second disable in a row therefore leaves the stored vectors alone;
        // without this guard the Add below would throw on a duplicate serial number.
        var restore = useconcentricitycorrection ? _rememberedconcentricitycorrections.Count > 0 : _rememberedconcentricitycorrections.Count == 0;
        var cas = mu.SensorAssemblies;
        if (cas != null)
        {
          Trace.WriteLine(string.Format("{0}, enable concentricity correction: '{1}'", trace, useconcentricitycorrection));
          int count = 0;

          // Example: sensor A has correction (0.01, 0.02) and sensor B has (0, 0.03). Disabling
          // stores and zeroes A only, with count 1. A later enable writes A's vector back, with
          // count 1, and clears the dictionary.
          if (restore)
          {
            foreach (var ca in cas)
            {
              if (ca == null || !ca.IsValid())
                continue;

              if (ca.Sensor is IHasPAxis pa && pa.Axis != null)
              {
                if (useconcentricitycorrection)
                {
                  //restore from the dictionary
                  if (_rememberedconcentricitycorrections.TryGetValue(ca.Sensor.SerialNumber, out BaseXYVector conv))
                  {
                    var trace2 = trace + ", sensor: '" + ca.Sensor.SerialNumber + "'";
                    pa.Axis.ConcentricityCorrectionVector = conv;
                    count++;
                  }
                }
                else
                {
                  //clear if needed, remember prev value
                  var conv = pa.Axis.ConcentricityCorrectionVector;
                  var trace2 = trace + ", sensor: '" + ca.Sensor.SerialNumber + "'";
                  // Only vectors with both components non-zero are stored and zeroed, the same
                  // test that SetDefaultTesterSpecificAutomationSettings uses.
                  if (conv.x != 0 && conv.y != 0)
                  {
                    _rememberedconcentricitycorrections.Add(ca.Sensor.SerialNumber, pa.Axis.ConcentricityCorrectionVector);
                    pa.Axis.ConcentricityCorrectionVector = new BaseXYVector();
                    count++;
                  }
                }
              }
            }
            if (useconcentricitycorrection)
            {
              // Cleared only after the whole loop, so sensors missing from the list now keep their
              // entries until this point.
              _rememberedconcentricitycorrections.Clear();
            }
          }
          if (count > 0)
          {
            Trace.WriteLine(string.Format("  {0}, enable: '{1}', performed for {2} sensors", trace, useconcentricitycorrection, count));
          }
          else
          {
            Trace.WriteLine(string.Format("  {0}, enable: '{1}', already enabled", trace, useconcentricitycorrection));
          }
        }
      }
      catch (Exception ex) //ignore exception, could be because the sensor is not turned on or the sensor does not have an axis
      {
        ex.HandleException(false);
      }
    }

    /// <summary>
    /// Restores the remembered table-map flag and always re-enables concentricity correction from
    /// the stored vectors.
    /// </summary>
    internal static void ResetTesterSpcificAutomationSettings(ITester tester)
    {
      SetTesterSpecificAutomationSettings(tester, _rememberedusetablemapping, true);
    }

    #endregion

    #endregion

    #region General functions to make it possible to test
    internal static void GotoAbsPosition(ITester tester, Position position, Velocity velocity)
    {
      // Thin wrappers so that the tester calls can be replaced in tests.
      tester.GotoPosition(new PositionWithEnabledAxes(position), velocity);
    }

    internal static void WrapAroundMachineBusy(ITester tester, Action action)
    {
      tester.WrapAroundMachineBusy(action);
    }

    internal static void WrapAroundMachineNotBusy(ITester tester, Action action)
    {
      tester.WrapAroundMachineNotBusy(action);
    }

    internal static Task WrapAroundMachineBusyAsync(ITester tester, Func<Task> action)
    {
      return tester.WrapAroundMachineBusyAsync(action);
    }

    /// <summary>
    /// Runs asyncAction and afterwards puts the spread state back if it changed. Nothing is
    /// restored when the measurement unit was missing at the start, or when the tester ends at
    /// PtaMu.
    /// </summary>
    internal static async Task WrapAroundSpreadAsync(ITester tester, RunSettings runSettings, Func<Task> asyncAction)
    {
      var mu = tester?.MeasurementUnit;
      bool? oldSpread = mu?.InBetween2Sensors;
      Trace.WriteLine(string.Format("WrapAroundSpread, Spread: {0} ", oldSpread));

      try
      {
        Trace.WriteLine(string.Format("cancellation : {0}", runSettings.CancellationToken.IsCancellationRequested));
        // ConfigureAwait(false) means the finally block may run on a thread-pool thread.
        await asyncAction().ConfigureAwait(false);
      }
      finally
      {
        if (tester.CurrentStagePosition != StagePosition.PtaMu && oldSpread != null && oldSpread != mu.InBetween2Sensors)
        {
          // A unit that was spread is spread again. A unit that was unspread is unspread only if
          // the tester does not optimise the unit itself on moves to the camera position.
          if (oldSpread == true)
            Spread(tester, runSettings);
          else if (!tester.OptimizeMuWhenMovingToCameraPosition)
            UnSpread(tester, runSettings);

          Trace.WriteLine(string.Format("WrapAroundSpread, Spread: {0} ", mu.InBetween2Sensors));
        }
      }
    }
    #endregion

    /// <summary>
    /// Returns the offset only when the tester is at a camera position rather than the tool
    /// position; at the tool position it returns null and may unspread instead.
    /// </summary>
    internal static BasePELVILIAVector GetToolToCameraOffsetAndUnspreadIfNeeded(ITester tester, RunSettings runsettings, IToolToCameraProvider tooltocameraprovider, Position position, bool spread)
    {
      BasePELVILIAVector toolToCameraOffset = null;

      if (!tester.IsAtToolPosition)
      {
        if (tooltocameraprovider == null)
        {
          // Without a provider the tester computes the offset for its current stage position and
          // the target position.
          toolToCameraOffset = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, position, true);
        }
        else
        {
          toolToCameraOffset = tooltocameraprovider.GetToolToCameraOffset(position);
        }
      }
      else
      {
        if (!spread && tester.IsAtToolPosition)//do not unspread for the camera position, otherwise we get a lot of unneeded movements, example going to location between the sensors
          UnSpread(tester, runsettings);
      }

      return toolToCameraOffset;
    }

    /// <summary>
    /// The message is logged and Home(true) is called only when a measurement unit exists;
    /// otherwise nothing happens.
    /// </summary>
    internal static void HomePAxis(ITester tester, RunSettings runsettings)
    {
      var mu = tester.MeasurementUnit;
      if (mu != null)
      {
        runsettings.LogAutomationMessage = "Home p-axis before moving to set position";
        mu.Home(true);
      }
    }

    /// <summary>
    /// Forwards to GotoPosition with spread and home passed as false and moveP false, so the P axis
    /// keeps its place.
    /// </summary>
    internal static void GotoPositionWithoutPAxisMovement(ITester tester, RunSettings runsettings, EasyAutomation easyAutomation, IToolToCameraProvider tooltocameraprovider, Position position, Velocity velocity, bool useSafeHeight, bool spread = false, bool home = false)
    {
      GotoPosition(tester, runsettings, easyAutomation, tooltocameraprovider, position, velocity, useSafeHeight, 
        spread: false, 
        home: false, 
        moveP: false);
    }

    /// <summary>
    /// Moves with the run's safe Z height as fly height. Errors are always handled, but they are
    /// rethrown only while an automation is running; otherwise the call returns as if the move had
    /// ended.
    /// </summary>
    internal static void SafeGotoPosition(ITester tester, RunSettings runSettings, Position position, Velocity movespeed)
    {
      try
      {
        tester.GotoPositionWithFlyHeight(position, runSettings.SafeZHeight, true);
      }
      catch (Exception ex)
      {
        ex.HandleException(false);
        if(tester.RunningAutomation)
          throw new ResolvableRunAutomationException("Error while moving", AutomationApplicationErrors.ErrorWhileMoving, ex);
      }
    }

    /// <summary>
    /// Order of steps: compute the target, climb to the right safe height, set the spread state at
    /// the tool position, optionally home P, then move. A null position returns at once. Errors are
    /// rethrown only while an automation is running.
    /// </summary>
    internal static void GotoPosition(ITester tester, RunSettings runsettings, EasyAutomation easyAutomation, IToolToCameraProvider tooltocameraprovider, Position position, Velocity velocity, bool useSafeHeight, bool spread = false, bool home = false, bool moveP = true)
    {
      try
      {
        if (position == null)
          return;

        // With no offset, a copy of the requested position is the target, so the caller's Position
        // object is never changed.
        var posTool = new Position(position);

        var offsetVector = GetToolToCameraOffsetAndUnspreadIfNeeded(tester, runsettings, tooltocameraprovider, position, spread);
        // At a camera position the offset is added to x, y and z while p is kept. Example: (10,
        // 20, 5) with offset (1, 2, 0.5) becomes (11, 21, 5.5).
        if (offsetVector != null)
        {
          //move to camera position
          posTool = new Position()
          {
            x = position.x + offsetVector.x,
            y = position.y + offsetVector.y,
            z = position.z + offsetVector.z,
            p = position.p
          };
        }

        //move to safe position before moving in x/y/p
        if ((useSafeHeight && easyAutomation?.IsEnabled != true) || home)//Provide option to use original safe z movement OR safe z as part of easy automation settings
          GotoSafeZHeight(tester, runsettings);


        // With easy automation enabled, its own safe height is used; the run's safe Z is then used
        // only when home is set.
        if (easyAutomation?.IsEnabled == true)//Only use easy automation safe height when easy automation is set - Should not enable safe z movements as of now
          GotoEasyAutomationSafeHeight(tester, runsettings, easyAutomation);


        // Done after the climb, since Spread and UnSpread also go to safe Z and reshape the unit.
        if (tester.IsAtToolPosition)
        {
          // if we want to be at a specific position in automation,the place spread false
          if (spread)
            Spread(tester, runsettings);
          else
            UnSpread(tester, runsettings);
        }
        if (home)
          HomePAxis(tester, runsettings);



        //move to actual position
        tester.GotoPosition(new PositionWithEnabledAxes(posTool) { MoveP = moveP}, velocity, true);
      }
      catch (Exception ex)
      {
        ex.HandleException(false);
        if (tester.RunningAutomation)
          throw new ResolvableRunAutomationException("Error while moving", AutomationApplicationErrors.ErrorWhileMoving, ex);
      }
    }

    /// <summary>
    /// easyAutomation must not be null here, because IsEnabled is read without a check.
    /// </summary>
    internal static void GotoSafeZHeight(ITester tester, RunSettings runSettings, EasyAutomation easyAutomation)
    {
      if (easyAutomation.IsEnabled)
      {
        GotoEasyAutomationSafeHeight(tester, runSettings, easyAutomation);
      }
      else
      {
        GotoSafeZHeight(tester, runSettings);
      }
    }

    /// <summary>
    /// Moves only Z, at the run's maximum Z speed, and only when the safe height is below the
    /// current z value. Example: safe 10 and current 25 gives a move to 10; safe 10 and current 5
    /// gives no move.
    /// </summary>
    internal static void GotoSafeZHeight(ITester tester, RunSettings runSettings)
    {
      var currpos = tester.GetPosition(false);
      var safeheight = runSettings.SafeZHeight;
      if (safeheight < currpos.z)
        tester.LinearAxisMoveAbsolute(LinearAxis.Z, safeheight, runSettings.MaxSpeed.z);
    }

    /// <summary>
    /// Same rule as GotoSafeZHeight, but with the easy automation height as the limit.
    /// </summary>
    internal static void GotoEasyAutomationSafeHeight(ITester tester, RunSettings runSettings, EasyAutomation easyAutomation)
    {
      var currpos = tester.GetPosition(false);
      var safeHeight = easyAutomation.SafeHeight;
      if (safeHeight < currpos.z)
        tester.LinearAxisMoveAbsolute(LinearAxis.Z, safeHeight, runSettings.MaxSpeed.z);
    }

    /// <summary>
    /// Works out the tool position that matches the current camera position, or returns null on
    /// missing data or an error. It prefers offsets stored for the sensors of the indexed
    /// automation.
    /// </summary>
    internal static Position GetToolPosition(ITester tester, StagePosition stageposition, IndexedAutomation indexedautomation)
    {
      if (tester == null)
        return null;

      // Reads the position without the update-and-wait option.
      var pos = tester.GetPosition(false);
      if (pos != null)
      {
        if (tester.IsAtToolPosition)//already at tool position
          return pos;

        try
        {
          //first try to recalculate from the offset of the sensors in the automation
          if (indexedautomation != null)
          {
            // Collects the offsets of the automation for this stage position and removes
            // duplicates.
            var offs = FindFiducialHelpers.GetToolToCameraOffsetForAutomation(indexedautomation, stageposition,
              new List<BasePELVILIAVector>()).Distinct().ToList();
            // A single distinct offset is used directly. None, or several different ones, fall
            // through to the tester calculation because the correct one cannot be chosen. Example:
            // camera (10, 20, 5) with offset (1, 2, 0.5) gives tool (9, 18, 4.5) with p kept.
            if(offs != null && offs.Count == 1)
            {
              var first = offs.FirstOrDefault();
              return new Position()
              {
                x = pos.x - first.x,
                y = pos.y - first.y,
                z = pos.z - first.z,
                p = pos.p
              };
            }
          }

          // Falls back to the provider-free overload without update-and-wait, matching the read
          // made above.
          return GetToolPosition(tester, stageposition, tooltocameraprovider: null, updateAndWait: false);
        }
        catch (Exception ex)
        {
          ex.HandleException(false);
        }
      }
      return null;
    }

    /// <summary>
    /// Inverse of the offset step in GotoPosition: the offset is subtracted from the current
    /// position. It returns the position unchanged at the tool position and null when no offset can
    /// be found or an error occurs.
    /// </summary>
    internal static Position GetToolPosition(ITester tester, StagePosition stageposition, IToolToCameraProvider tooltocameraprovider, bool updateAndWait = true)
    {
      if (tester == null)
        return null;

      var pos = tester.GetPosition(updateAndWait);
      if (pos != null)
      {
        if (tester.IsAtToolPosition)//already at tool position
          return pos;

        try
        {
          BasePELVILIAVector offset = null;
          if (tooltocameraprovider != null)
            offset = tooltocameraprovider.GetToolToCameraOffset(pos);
          else
            offset = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(stageposition, pos, false);
          if (offset != null)
            return new Position()
            {
              x = pos.x - offset.x,
              y = pos.y - offset.y,
              z = pos.z - offset.z,
              p = pos.p
            };
        }
        catch (Exception ex)
        {
          ex.HandleException(false);
        }
      }
      return null;
    }

    internal static double GetColumnSignFromTester(ITester tester)
    {
      // Column sign used by callers: 1 when the head moves with the X axis, otherwise -1.
      return tester.HeadMovesWithXAxis ? 1 : -1;
    }

  }
}
