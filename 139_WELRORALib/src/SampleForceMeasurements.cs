/*
 * Collects the force measurements of one sample and keeps statistics over the values flagged for
 * use. Adding a measurement updates the statistics incrementally, while removing or reloading
 * rebuilds them from the list. The list is not stored in the sample XML, so sXmlRead loads the
 * sample file and then reads each measurement from its own file beside it, adding each through
 * Add.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
     [Serializable]
     public class SampleForceMeasurements : BaseSample
     {
          // Properties
          public WELRORA.Statistics.GeneralStatistics StatsForce { get; set; }
          /// <summary>
          /// Excluded from the sample XML and filled from the individual measurement files on load.
          /// </summary>
          [XmlIgnore]
          public ObservableCollection<MeasurementForce> Measurements { get; set; }

          // Methods
          public SampleForceMeasurements():this(null) {}

          public SampleForceMeasurements(BaseMethod method) : base(method)
          {
               StatsForce = new WELRORA.Statistics.GeneralStatistics();
               Measurements = new ObservableCollection<MeasurementForce>();
          }

          /// <summary>
          /// Resets the statistics, then re-adds every measurement still flagged; this is how a
          /// value gets dropped.
          /// </summary>
          public override void RebuildStatistics()
          {
               StatsForce.Initialize();
               foreach (var m in Measurements) if (m.UseInStatistics) StatsForce.AddAndRecalculate(m.Value);
          }

          /// <summary>
          /// The base class is updated first. The statistics then take the value only if it is
          /// flagged for use, and after that the item goes into the list.
          /// </summary>
          public override void Add(BaseMeasurement m)
          {
               base.Add(m);

               var n = m as MeasurementForce;
               AddToStatistics(n);
               Measurements.Add(n);
          }

          public override void AddToStatistics(BaseMeasurement m)
          {
               AddToStatistics(m as MeasurementForce);
          }

          /// <summary>
          /// Rebuilds only when the removed measurement counted toward the statistics, because an
          /// unflagged one never contributed a value.
          /// </summary>
          public override void Remove(BaseMeasurement m)
          {
               var b = m as MeasurementForce;
               Measurements.Remove(b);
               if (m.UseInStatistics) RebuildStatistics();
          }

          private void AddToStatistics(MeasurementForce m)
          {
               if (m != null && m.UseInStatistics)
               {
                    if (StatsForce == null)  StatsForce  = new WELRORA.Statistics.GeneralStatistics();
                    StatsForce.AddAndRecalculate(m.Value);
               }
          }

          public override UserControl GetUserControlSample(Window parent, MachineParameters machineParameters)
          {
               return new UserControlSampleForce(parent, this, machineParameters);
          }

          /// <summary>
          /// The overrides tell XmlSerializer which method types the BaseSample.Method member may
          /// hold, built from all types the factories return. A null result is treated as a sample
          /// of another kind and throws WrongFormatException.
          /// </summary>
          public static SampleForceMeasurements sXmlRead(string file)
          {
               var xao = new XmlAttributeOverrides();                  
               xao.Add(typeof(BaseSample), "Method", Utils.GetXmlAttributes(Factories.GetAllMethodTypes()));
               var sample = XmlUtils.XmlRead<SampleForceMeasurements>(file, xao);

               if (sample != null) 
               {
                    // PathName must be set first, because the measurement files are looked up in
                    // its folder.
                    sample.PathName = file;
                    sample.ReadIndividualMeasurementFiles();

                    return sample;
               }
               throw new WrongFormatException(string.Format("This sample file ('{0}') represents a different kind of measurement", file));
          }

          /// <summary>
          /// Does nothing without a path or folder. When files are found, the statistics and the
          /// list are reset so that repeated reads don't duplicate entries. A file that fails to
          /// load is reported and skipped, so the remaining files still load.
          /// </summary>
          private void ReadIndividualMeasurementFiles()
          {
               if (PathName == null) return;

               var pathFolder = Path.GetDirectoryName(PathName);  if (pathFolder == null) return;
               var filenames = BaseMeasurement.GetFilenames(pathFolder, "Force", SampleNr);
               if (filenames != null)
               {
                    if (StatsForce == null)  StatsForce = new WELRORA.Statistics.GeneralStatistics();  else StatsForce.Initialize();   
                    if (Measurements == null) Measurements  = new ObservableCollection<MeasurementForce>(); else Measurements.Clear();

                    foreach (var filename in filenames) 
                    {
                         try
                         {
                              var m = MeasurementForce.sXmlRead(filename);
                              if (m != null) Add(m);
                         }
                         catch(Exception ex)
                         {
                              Utils.HandleException(ex);
                         }
                    }
               }
          }

          public override object XmlRead(string file)
          {
               return sXmlRead(file);
          }

          public override string ToString()
          {
               var sb = new StringBuilder();
               sb.Append(base.ToString());
               sb.AppendLine("StatsForce = " + StatsForce);

               return sb.ToString();
          }
     }
}
