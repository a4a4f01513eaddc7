using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using WELRORA.UtilsManaged;

namespace WELRORA.solbenix
{
    [Serializable]
    public class OpenCloseParameters
    {
        public string Name { get; set; }

        public OpenParameters OpenParameters { get; set; }

        public CloseParameters CloseParameters { get; set; }

        /// <summary>
        /// From 0 (no light) to 100% (max light)
        /// </summary>
        public double LightBrightness { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string PathName; // path name of this file; included here to make ChangeOpenClosePopUpView.DataContext work


        /// <summary>
        /// Two parameter sets count as equal when they were loaded from the same file path; any
        /// other object falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj.GetType() == typeof(OpenCloseParameters))
            {
                return this.PathName == ((OpenCloseParameters)obj).PathName;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Hashes the path name, so two instances that are equal by path hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return PathName == null ? 0 : PathName.GetHashCode();
        }

        public OpenCloseParameters()
        {
            OpenParameters = new OpenParameters();
            CloseParameters = new CloseParameters();
        }

        /// <summary>
        /// Returns null when the file does not exist, so callers must check the result before using
        /// it.
        /// </summary>
        public static OpenCloseParameters LoadFromFile(string file)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("OpenCloseParameters.LoadFromFile('{0}')", file));
            OpenCloseParameters parameters = null;
            if (File.Exists(file))
            {
                parameters = XmlUtils.XmlRead<OpenCloseParameters>(file);
                // Set after deserialising because the path is excluded from the XML and would
                // otherwise stay null.
                parameters.PathName = file;
            }
            return parameters;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(this.OpenParameters.ToString());
            sb.AppendLine(this.CloseParameters.ToString());
            sb.Append(string.Format("LampBrightness = {0:F1} [%]; ", this.LightBrightness));
            return sb.ToString();
        }

        /// <summary>
        /// IO failures are traced and then rethrown; any exception from the write reaches the
        /// caller.
        /// </summary>
        public void Save(string file)
        {
            try
            {
                Utils.XmlWrite(
                    file,
                    this,
                    null,
                    "OpenClose parameters for WELRORA tweezer");
            }
            catch (IOException e)
            {
                System.Diagnostics.Trace.WriteLine(Utils.DescribeException(e));
                throw;
            }
        }

        /// <summary>
        /// Clips the whole OpenClose sequence so that the forces are less than the MaxForce
        /// and the tip velocity and the tip movement is less than the acceptable values.
        /// In several steps.
        /// </summary>
        public void Clip(double MaxForce, double MaxTipDisplacement, double MaxTipSpeed)
        {
            OpenParameters.Clip(MaxTipDisplacement, MaxTipSpeed);
            CloseParameters.Clip(MaxForce, MaxTipDisplacement, MaxTipSpeed);
        }
    }
}
