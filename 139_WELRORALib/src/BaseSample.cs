/*
 * Abstract base for a sample that groups measurements under a method, leaving statistics, the
 * measurement view and XML reading to derived classes. The constructor seeds one user table entry
 * per name the method supplies, and Add keeps NextMeasurementNr one above the highest measurement
 * number seen. XmlWrite serializes the sample to a file named from SampleNr, with overrides so the
 * Method property can hold derived method types, and GetFilenames finds files by the same name
 * pattern. GetWindowSample wraps the derived control in a window, and
 * DeleteMeasurementsSelectedInListView deletes measurement files and removes those measurements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WELRORA.UtilsManaged;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    /// <summary>
    /// Declaring SampleForceMeasurements here lets the serializer accept it wherever a BaseSample
    /// is expected.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    [XmlInclude(typeof(SampleForceMeasurements))]
    public abstract class BaseSample : IXmlSerialize, INotifyPropertyChanged
    {
        public BaseMethod Method { get; set; }

        public List<UserTableEntry> UserTables { get; set; }
        public int SampleNr { get; set; }

        private int _nextMeasurementNr;
        /// <summary>
        /// PropertyChanged is raised only when the number actually changes.
        /// </summary>
        public int NextMeasurementNr
        {
            get { return _nextMeasurementNr; }
            set
            {
                if (_nextMeasurementNr != value)
                {
                    _nextMeasurementNr = value;
                    OnPropertyChanged("NextMeasurementNr");
                }
            }
        }
        /// <summary>
        /// Not serialized; XmlWrite sets it to the path it writes to.
        /// </summary>
        [XmlIgnore]
        public string PathName { get; set; }

        public abstract void AddToStatistics(BaseMeasurement m);
        public abstract void Remove(BaseMeasurement m);
        public abstract void RebuildStatistics();

        public BaseSample() : this(null) { }
        /// <summary>
        /// UserTables stays null when method is null or has no name list; the names A and B give
        /// two entries labelled A and B, each with a null Value.
        /// </summary>
        public BaseSample(BaseMethod method)
        {
            Method = method;

            if (method != null)
            {
                List<string> userTableNames = method.NamesUserTables;
                if (userTableNames != null)
                {
                    UserTables = new List<UserTableEntry>();
                    foreach (string name in userTableNames)
                    {
                        UserTables.Add(new UserTableEntry() { Label = name });
                    }
                }
            }
        }
        /// <summary>
        /// The counter only ever rises: with NextMeasurementNr at 3, adding measurement 7 sets it
        /// to 8, and adding measurement 2 afterwards leaves it at 8.
        /// </summary>
        public virtual void Add(BaseMeasurement m)
        {
            if (NextMeasurementNr < m.MeasurementNr + 1)
            {
                NextMeasurementNr = m.MeasurementNr + 1;
            }
        }

        public abstract UserControl GetUserControlSample(Window ownerWindow, MachineParameters machineParameters);
        public abstract object XmlRead(string file);

        /// <summary>
        /// The window is created before the control so the derived control receives it as its
        /// owner. Both heights are capped by the primary screen, the control's 50 units lower than
        /// the window's, and the window is returned without being shown.
        /// </summary>
        public Window GetWindowSample(Window ownerWindow, MachineParameters machineParameters)
        {
            Window wd = new Window();  
            Utils.CopyWindowStyle(wd, ownerWindow);
            wd.Title = string.Format("SampleNr = {0}", SampleNr);
            if (Method != null)
            {
                wd.Title += string.Format("; method '{0}'", Method.Name);
            }
            wd.MaxHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            UserControl uc = GetUserControlSample(wd, machineParameters);
            uc.MaxHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - 50;

            wd.Content = uc;
            wd.ShowInTaskbar = false;
            wd.SizeToContent = SizeToContent.WidthAndHeight;
            return wd;
        }


        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(this.GetType().Name);
            if (Method != null)
            {
                sb.Append(Method.ToString());
            }
            return sb.ToString();
        }
        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// The overrides replace the attributes of Method with ones built from aDerivedTypesMethod,
        /// so that array must list every method type that may appear in Method.
        /// </summary>
        public void XmlWrite(string directory, Type[] aDerivedTypesMethod)
        {
            XmlAttributeOverrides attrOverrides = new XmlAttributeOverrides();  
            attrOverrides.Add(typeof(BaseSample), "Method", Utils.GetXmlAttributes(aDerivedTypesMethod));

            XmlWrite(directory, attrOverrides);
        }
        private void XmlWrite(string directory, XmlAttributeOverrides attrOverrides)
        {
            // SampleNr 42 gives Sample_00000000000042.xml, and the invariant culture keeps the
            // digits independent of the locale.
            PathName = Path.Combine(directory, "Sample" + string.Format(CultureInfo.InvariantCulture, "_{0:D14}.xml", SampleNr));
            Utils.XmlWrite(PathName, this, attrOverrides, null);
        }
        public static string[] GetFilenames(string directory, int sampleNr)
        {
            return Directory.GetFiles(directory, string.Format("Sample_{0:D14}*.xml", sampleNr));
        }


        /// <summary>
        /// The loop ends only when Remove causes the first item to leave selectedItems. The first
        /// failure, including an item that is not a BaseMeasurement, is handled and stops the loop,
        /// so the remaining items stay selected.
        /// </summary>
        public void DeleteMeasurementsSelectedInListView(IList selectedItems)
        {
            while (selectedItems.Count > 0)
            {
                BaseMeasurement measurement = selectedItems[0] as BaseMeasurement;
                try
                {
                    Trace.WriteLine(string.Format("Delete{0}", measurement.PathName));
                    // The file is deleted before Remove, so a failed delete leaves the measurement
                    // in the sample.
                    File.Delete(measurement.PathName);
                    Remove(measurement);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                    break;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
    /// <summary>
    /// A label and value pair; BaseSample creates one for each user table name of its method.
    /// </summary>
    [ComVisible(false)]
    public class UserTableEntry
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
