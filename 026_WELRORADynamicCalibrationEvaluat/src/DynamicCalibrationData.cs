/*
 * Turns a force measurement into a list of per-sample records, derives displacement, speed,
 * acceleration and corrected force from them, and writes them out as CSV. Samples come in through
 * FromMeasurement or ReadFromCSV, which fill only Time, Force and TestDistance; one of the
 * calculation methods must then run over the whole list before the derived properties hold
 * anything but zero. Every calculation treats the list as evenly sampled, takes its time step from
 * the first two entries, and writes results into the same sample objects in place. The class is
 * also a launchable assembly that supplies a name and a manual-control view.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.Interfaces;
using WELRORA.Measurements;

namespace WELRORA.DynamicCalibrationEvaluator
{
  /// <summary>
  /// One record per measurement sample; its properties can only be set inside this class, by
  /// FromMeasurement and the calculation methods.
  /// </summary>
  public class DynamicCalibrationData : WELRORA.SigmaInterfaces.ILaunchableAssembly
  {
    /// <summary>
    /// Time, Force and TestDistance are copied from the measurement; all other values are derived
    /// by the calculation methods and stay 0 on samples a method does not reach.
    /// </summary>
    public double Time { get; private set; }
    public double Displacement { get; private set; }
    public double Force { get; private set; }
    public double Speed { get; private set; }
    public double Acceleration { get; private set; }
    public double VelocityForce { get; private set; }
    public double AccelerationForce { get; private set; }
    /// <summary>
    /// TestDistance comes from the sample's zPos; TestSpeed and TestAcceleration are its
    /// derivatives and TestAccelerationForce is mass times TestAcceleration.
    /// </summary>
    public double TestDistance { get; private set; }
    public double TestSpeed { get; private set; }
    public double TestAcceleration { get; private set; }
    public double TestAccelerationForce { get; private set; }
    /// <summary>
    /// TrueForce = Force + VelocityForce + AccelerationForce; the IncludingTestDistance variant
    /// adds signTestDirection times TestAccelerationForce to it.
    /// </summary>
    public double TrueForce { get; private set; }
    public double TrueForceIncludingTestDistance { get; private set; }
    /// <summary>
    /// Error is (TrueForce - Force) / TrueForce and keeps its earlier value when that denominator
    /// is zero.
    /// </summary>
    public double Error { get; private set; }
    public double ErrorIncludingTestDistance { get; private set; }


    public System.Windows.UIElement UserControl
    {
      // Each read builds a new control, so two reads give two distinct instances.
      get { return new UserControlManualControl(); }
    }

    public string Name { get { return "Dynamic calibration evaluator"; } }

    public static List<DynamicCalibrationData> ReadFromCSV(string path)
    {
      // The result is null under the same conditions as in FromMeasurement; otherwise only Time,
      // Force and TestDistance are filled.
      return DynamicCalibrationData.FromMeasurement(
        Measurements.MeasurementForce.ReadFromCSVAsUsedForCreepCorrectionAnalysis(path));
    }

    public static void SaveAsCSV(IList<DynamicCalibrationData> samples, string path)
    {
      // StreamWriter(path) creates or overwrites the file, and the using block closes it even if
      // writing a sample throws.
      using (System.IO.StreamWriter sw = new System.IO.StreamWriter(path))
      {
        // The nine header columns must stay in the same order as the values the instance SaveAsCSV
        // writes; TestDistance, the test derivatives and ErrorIncludingTestDistance are not
        // exported.
        sw.WriteLine("Time, Force, Displacement, Speed, Acceleration, VelForce, AccelForce, True Force, Error");
        foreach (DynamicCalibrationData data in samples)
          data.SaveAsCSV(sw);
      }
    }

    /// <summary>
    /// Writes one comma-separated line for this sample. Numbers are formatted with the invariant
    /// culture, so the decimal separator is always a point.
    /// </summary>
    public void SaveAsCSV(System.IO.TextWriter textWriter)
    {
      // The field order here has to match the header written by the static SaveAsCSV.
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      sb.Append(this.Time.ToString(System.Globalization.CultureInfo.InvariantCulture));
      sb.Append(',');
      sb.Append(this.Force.ToString(System.Globalization.CultureInfo.InvariantCulture));
      sb.Append(',');
      sb.Append(this.Displacement.ToString(System.Globalization.CultureInfo.InvariantCulture));
      sb.Append(',');
      sb.Append(this.Speed.ToString(System.Globalization.CultureInfo.InvariantCulture));
      sb.Append(',');
      sb.Append(this.Acceleration.ToString(System.Globalization.CultureInfo.InvariantCulture));
      sb.Append(',');
      sb.Append(this.VelocityForce.ToString(System.Globalization.CultureInfo.InvariantCulture));
      sb.Append(',');
      sb.Append(this.AccelerationForce.ToString(System.Globalization.CultureInfo.InvariantCulture));
      sb.Append(',');
      sb.Append(this.TrueForce.ToString(System.Globalization.CultureInfo.InvariantCulture));
      sb.Append(',');
      sb.Append(this.Error.ToString(System.Globalization.CultureInfo.InvariantCulture));
      textWriter.WriteLine(sb.ToString());
    }


    public static List<DynamicCalibrationData> FromMeasurement(IMeasurement measurement)
    {
      // The as cast turns any measurement that is not a MeasurementForce into null, which the
      // private overload answers with null.
      return FromMeasurement(measurement as Measurements.MeasurementForce);
    }

    private static List<DynamicCalibrationData> FromMeasurement(Measurements.MeasurementForce mf)
    {
      // Null rather than an empty list is returned for a missing measurement, a missing sample
      // list or zero samples, so callers must check for null.
      if (mf == null)
        return null;
      List<ForceGraphData> msList = mf.MeasurementSamples;
      if (msList == null)
        return null;
      if (msList.Count < 1)
        return null;

      List<DynamicCalibrationData> list = new List<DynamicCalibrationData>();
      foreach (ForceGraphData gd in msList)
      {
        // zPos becomes TestDistance; every derived property is still 0 here.
        list.Add(new DynamicCalibrationData()
                    {
                      Time = gd.Time,
                      Force = gd.Force,
                      TestDistance = gd.zPos
                    });
      }
      return list;
    }

    /// <summary>
    /// isn't used yet, but has been taken from Spreadsheet, so I leave it here
    /// </summary>
    private const bool displayAccordingTo20170906_Spreadsheet = false;

    /// <summary>
    /// With -1 the test acceleration force is subtracted: TrueForce 10 and TestAccelerationForce
    /// 0.5 give TrueForceIncludingTestDistance 9.5.
    /// </summary>
    private const int signTestDirection = -1;

    public static void ApplyCalculations(IList<DynamicCalibrationData> samples, double springRate, double mass, double dampingConstant,
      bool applyFilter, bool includeTestDistance)
    {
      // Delegates to ApplyCalculationsWithSimpleFiltering, which writes the derived values into
      // the given samples in place.
      ApplyCalculationsWithSimpleFiltering(samples, springRate, mass, dampingConstant, includeTestDistance);
    }

      private static IDigitalFilter0 GetOldButterworth(double sampleFrequency)
      {
        // A second-order low-pass with a fixed cutoff of 8, wrapped in a FilterAdapter that also
        // carries the sample frequency, so callers can pass whole arrays to Apply.
        IDigitalFilter lowPassFilter = new WELRORA.Dsp.LowPassButterworthDirectForm2FiltFilt()
        {
          CutoffFrequency = 8,
          order = 2
        };
        var filter = new FilterAdapter();
        filter.Filter = lowPassFilter;
        filter.SampleFrequency = sampleFrequency;
        return filter;
    }

    private static void ApplyCalculationsWithSimpleFiltering(IList<DynamicCalibrationData> samples, double springRate, 
      double mass, double dampingConstant, bool includeTestDistance)
    {
      // Central differences over a sliding window of three sample references, with no digital
      // filter; lists that are null or hold fewer than two samples are left unchanged.
      WELRORA.UtilsManaged45.Utils45.LogFunctionCallSmart("ApplyCalculationsWithSimpleFiltering");
      if (samples == null)
        return;
      if (samples.Count < 2)
        return;
      // At the top of iteration i, actual is sample i-1, previous is sample i-2 and previous2 is
      // sample i-3, once those exist.
      DynamicCalibrationData actual = null, previous = null, previous2 = null;
      // The step is taken once from the first two samples and used for the whole list, which
      // therefore must be evenly spaced.
      double deltaTime = samples[1].Time - samples[0].Time;
      for (int i = 0; i < samples.Count; i++)
      {
        DynamicCalibrationData sample = samples[i];
        // no previous sample necessary for calculation of displacement
        sample.Displacement = sample.Force / springRate;
        //speed 
        
        // no previous data necessary for calculation of speed 
        if(i> 0)
        {
          // but more than one previous needed
          // for speed, we have only one interval to reference, no odd interval
          // therefore we must choose between floor and ceil numbers
          // we go with ceil
          // only the second sample has a speed error - I do'nt understand that - I have packed it to avoid NullReferenceException; I don't change the algorithm by that;
          if(i > 1)
          {
            // Speed of sample i-1 is (D[i] - D[i-2]) / (2 dt): displacements 0.01 and 0.05 around
            // it with dt 0.01 give 0.5 * 0.04 / 0.01 = 2, and damping 0.7 then gives VelocityForce
            // 1.4.
            actual.Speed = 0.5 * (sample.Displacement - previous.Displacement) / deltaTime;
            actual.TestSpeed = 0.5 * (sample.TestDistance - previous.TestDistance) / deltaTime;
            actual.VelocityForce = dampingConstant * actual.Speed;

            // Acceleration of sample i-2 needs the speeds of samples i-1 and i-3, so it starts at
            // i = 3; for sample 1 previous2 is sample 0, whose Speed this loop never sets and
            // reads 0.
            if (i > 2)
            {
              //with the previous sample, we have also a previous speed (is now named ':Speed') 
              previous.Acceleration = 0.5 * (actual.Speed - previous2.Speed) / deltaTime;
              previous.AccelerationForce = mass * previous.Acceleration;
              previous.TestAcceleration = 0.5 * (actual.TestSpeed - previous2.TestSpeed) / deltaTime;
              previous.TestAccelerationForce = mass * previous.TestAcceleration;
              // With Force 10, VelocityForce 1.4 and AccelerationForce 0.5, TrueForce is 11.9 and
              // Error is 1.9 / 11.9, about 0.16. The first sample and the last two never get these
              // values.
              previous.TrueForce = previous.Force + previous.VelocityForce + previous.AccelerationForce;
              previous.TrueForceIncludingTestDistance = previous.TrueForce + (double)DynamicCalibrationData.signTestDirection * previous.TestAccelerationForce;
              // The zero checks keep the relative errors from dividing by zero; Error then keeps
              // its previous value.
              if (previous.TrueForce != 0.0)
                previous.Error = ((previous.TrueForce - previous.Force) / previous.TrueForce);
              if (previous.TrueForceIncludingTestDistance != 0.0)
                previous.ErrorIncludingTestDistance = ((previous.TrueForceIncludingTestDistance - previous.Force) / previous.TrueForceIncludingTestDistance);
            }
            // Shifting the references in this order keeps the window consistent for the next
            // iteration.
            previous2 = previous;
          }
          previous = actual;
        }
        actual = sample;
      }
    }

    /// <summary>
    /// Backward differences, each step fed by optionally filtered data; samples[1] is read without
    /// a guard, so at least two samples are required.
    /// </summary>
    private static void ApplyCalculationsWithFilter(IList<DynamicCalibrationData> samples, double springRate, double mass, double dampingConstant, 
      bool includeTestDistance, IDigitalFilter0 filter)
    {
      bool isFilterSpeed = true; // was hardcoded the same as the following in the old version;
      bool isFilterAcceleration = true;
      bool isFilterTestSpeed = true;
      bool isFilterTestAcceleration = true;
      double deltaTime = samples[1].Time - samples[0].Time;
      // Displacement is Force / springRate, for example 1471.9 / 1471.9 = 1.
      double[] denormalSpeed = new double[samples.Count];      // hold displacement at first, not speed
      for (int i = 0; i < samples.Count; i++)
      {
        // no filter to denormalSpeed
        denormalSpeed[i] = samples[i].Force / springRate; // hold displacement at first, not speed
      }
      double[] displacement = denormalSpeed;
      // Without a filter the raw array is differentiated directly.
      if (filter != null && isFilterSpeed)
        displacement = filter.Apply(denormalSpeed);
      double[] speed = new double[samples.Count];
      // speed[i] = (x[i] - x[i-1]) / dt with no halving, so displacements 0.01 and 0.04 with dt
      // 0.01 give 3; speed[0] stays 0.
      for (int i = 1; i < samples.Count; i++)
      {
        speed[i] = (displacement[i] - displacement[i-1]) / deltaTime;
      }
      double[] filteredSpeed = speed;
      if (filter != null && isFilterAcceleration)
        filteredSpeed = filter.Apply(speed);
      double[] acceleration = new double[samples.Count];
      // Acceleration starts at index 2, so the first two entries stay 0.
      for (int i = 2; i < samples.Count; i++)
      {
        acceleration[i] = (filteredSpeed[i] - filteredSpeed[i-1]) / deltaTime;
      }
      double[] raws = new double[samples.Count];      // testdistance slightly modified in the old version
      for (int i = 0; i < samples.Count; i++)
      {
        raws[i] = samples[i].TestDistance;
      }
      double[] filteredDistance = raws;
      if (filter != null && isFilterTestSpeed)
        filteredDistance = filter.Apply(raws);
      double[] testSpeed = new double[samples.Count];
      for (int i = 1; i < samples.Count; i++)
      {
        testSpeed[i] = (filteredDistance[i] - filteredDistance[i-1]) / deltaTime;
      }
      // The first test speed copies the second, since no backward difference exists for index 0.
      testSpeed[0] = testSpeed[1];

      double[] filteredTestSpeed = testSpeed;
      if (filter != null && isFilterTestAcceleration)
        filteredTestSpeed = filter.Apply(testSpeed);
      double[] testAcceleration = new double[samples.Count];
      // testAcceleration[0] stays 0.
      for (int i = 1; i < samples.Count; i++)
      {
        testAcceleration[i] = (filteredTestSpeed[i] - filteredTestSpeed[i-1]) / deltaTime;
      }

      // Displacement is stored unfiltered and Speed comes from the filtered displacement, while
      // TestSpeed is the filtered test speed; unlike the simple method, every sample gets
      // TrueForce and Error.
      for (int i = 0; i < samples.Count; i++)
      {
        samples[i].Displacement = denormalSpeed[i];               // no filter to displacement
        samples[i].Speed = speed[i];                              // no filter to speed
        samples[i].Acceleration = acceleration[i];                // no filter to acceleration
        samples[i].TestSpeed = filteredTestSpeed[i];
        samples[i].TestAcceleration = testAcceleration[i];
        samples[i].VelocityForce = dampingConstant * samples[i].Speed;
        samples[i].AccelerationForce = mass * samples[i].Acceleration;
        samples[i].TestAccelerationForce = mass * samples[i].TestAcceleration;
        samples[i].TrueForce = samples[i].Force + samples[i].VelocityForce + samples[i].AccelerationForce;
        samples[i].TrueForceIncludingTestDistance = samples[i].TrueForce + (double)DynamicCalibrationData.signTestDirection * samples[i].TestAccelerationForce;
        if (samples[i].TrueForce != 0.0)
          samples[i].Error = ((samples[i].TrueForce - samples[i].Force) / samples[i].TrueForce);
        if (samples[i].TrueForceIncludingTestDistance != 0.0)
          samples[i].ErrorIncludingTestDistance = ((samples[i].TrueForceIncludingTestDistance - samples[i].Force) / 
                                                   samples[i].TrueForceIncludingTestDistance);
      }
    }

    /// <summary>
    /// Filters and differentiates the raw force, not the displacement, and divides by springRate
    /// only when storing Displacement, Speed and Acceleration; lists that are null or hold fewer
    /// than two samples are left unchanged.
    /// </summary>
    private static void ApplyCalculationsWithFilterDelayApplicationOfParameters(IList<DynamicCalibrationData> samples, double springRate,
      double mass, double dampingConstant, bool includeTestDistance, IDigitalFilter0 filter)
    {
      if (samples == null)
          return;
      if (samples.Count < 2)
          return;
      bool isFilterSpeed = true; // was hardcoded the same as the following in the old version;
      bool isFilterAcceleration = true;
      bool isFilterTestSpeed = true;
      bool isFilterTestAcceleration = true;
      double deltaTime = samples[1].Time - samples[0].Time;
      double[] denormalSpeed = new double[samples.Count];      // hold force at first, not speed
      for (int i = 0; i < samples.Count; i++)
      {
        // no filter to denormalSpeed
        denormalSpeed[i] = samples[i].Force;
      }
      // The array holds Force here, so the speed and acceleration below are in force units per
      // second until the division at the end.
      double[] filteredDisplacement = denormalSpeed;
      if (filter != null && isFilterSpeed)
        filteredDisplacement = filter.Apply(denormalSpeed);
      double[] speed = new double[samples.Count];
      for (int i = 1; i < samples.Count; i++)
      {
        speed[i] = (filteredDisplacement[i] - filteredDisplacement[i-1]) / deltaTime;
      }
      double[] filteredSpeed = speed;
      if (filter != null && isFilterAcceleration)
        filteredSpeed = filter.Apply(speed);
      double[] filteredAcceleration = new double[samples.Count];
      for (int i = 2; i < samples.Count; i++)
      {
        filteredAcceleration[i] = (filteredSpeed[i] - filteredSpeed[i-1]) / deltaTime;
      }
      double[] filteredTestDistance = new double[samples.Count];      // testdistance slightly modified in the old version
      for (int i = 0; i < samples.Count; i++)
      {
        filteredTestDistance[i] = samples[i].TestDistance;
      }
      // The filtered result replaces the copied test distances before they are differentiated.
      if (filter != null && isFilterTestSpeed)
        filteredTestDistance = filter.Apply(filteredTestDistance);
      double[] testSpeed = new double[samples.Count];
      for (int i = 1; i < samples.Count; i++)
      {
        testSpeed[i] = (filteredTestDistance[i] - filteredTestDistance[i-1]) / deltaTime;
      }
      testSpeed[0] = testSpeed[1];

      double[] filteredTestSpeed = testSpeed;
      if (filter != null && isFilterTestAcceleration)
        filteredTestSpeed = filter.Apply(testSpeed);
      double[] testAcceleration = new double[samples.Count];
      for (int i = 1; i < samples.Count; i++)
      {
        testAcceleration[i] = (filteredTestSpeed[i] - filteredTestSpeed[i-1]) / deltaTime;
      }

      for (int i = 0; i < samples.Count; i++)
      {
        // there is the unit conversion that is factor springRate here
        samples[i].Displacement = denormalSpeed[i] / springRate;     // no filter to displacement
        // Dividing the force derivatives by springRate gives displacement derivatives: a force
        // slope of 147.19 per second with springRate 1471.9 becomes a speed of 0.1.
        samples[i].Speed = speed[i]/ springRate;
        samples[i].Acceleration = filteredAcceleration[i] / springRate;
        
        samples[i].TestSpeed = filteredTestSpeed[i];
        samples[i].TestAcceleration = testAcceleration[i];
        samples[i].VelocityForce = dampingConstant * samples[i].Speed;
        samples[i].AccelerationForce = mass * samples[i].Acceleration;
        samples[i].TestAccelerationForce = mass * samples[i].TestAcceleration;
        samples[i].TrueForce = samples[i].Force + samples[i].VelocityForce + samples[i].AccelerationForce;
        samples[i].TrueForceIncludingTestDistance = samples[i].TrueForce + (double)DynamicCalibrationData.signTestDirection * samples[i].TestAccelerationForce;
        if (samples[i].TrueForce != 0.0)
          samples[i].Error = ((samples[i].TrueForce - samples[i].Force) / samples[i].TrueForce);
        if (samples[i].TrueForceIncludingTestDistance != 0.0)
          samples[i].ErrorIncludingTestDistance = ((samples[i].TrueForceIncludingTestDistance - samples[i].Force) / 
                                                   samples[i].TrueForceIncludingTestDistance);
      }
    }
    #region ILaunchableAssembly Members

    /// <summary>
    /// The body is empty, so no setup runs and the token is not observed.
    /// </summary>
    public void Initialize(System.Threading.CancellationToken ctoken)
    {
      
    }

    #endregion
  }


}
