/*
 * Estimates how far a rotation axis sits from the image centre, using points imaged at known
 * P-axis angles, and exposes the result as change-notifying properties for binding. A caller fills
 * XPos, YPos and Input in matching order and then runs Calculate. Calculate finds the centroid of
 * the points, their mean radius, their unwrapped polar angles and the rotation direction. It
 * averages the phase offset between measured and commanded angles into PhiZero and turns the
 * radius and PhiZero into pixel offsets. OffsetAngle and the offset distances are computed on
 * read, so each setter also raises change notice for the value that depends on it.
 */
using WELRORA.UtilsManaged;
using static WELRORA.UtilsManaged.Utils;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using System.Windows.Documents;
using System.Diagnostics;


namespace WELRORA.ConcentricityCorrectionWizard.ViewModels
{
    public class ConcentricityData : SimpleINotifyPropertyChangedImplementation, IConcentricityData
    {
        private bool _calculated;
        private bool _tryRunPerformed;
        private double _pixelSizeX;
        private double _pixelSizeY;
        private Nullable<double> _xoffsetinpixels;
        private Nullable<double> _yoffsetinpixels;
        private Nullable<double> _phizero;

        // X-position of image center points where images have been taken, one per test location
        public double[] XPos { get; set; }
        // Y-position of image center points where images have been taken, one per test location
        public double[] YPos { get; set; }

        /// <summary>
        /// Exposes Input through the interface type as a new List built from Input on every read.
        /// Adding to or removing from the returned list leaves Input unchanged, but the position
        /// objects themselves are shared.
        /// </summary>
        public System.Collections.Generic.IList<WELRORA.SigmaInterfaces.IConcentricityInputData> InputData
        {
            get
            {
                return new System.Collections.Generic.List<WELRORA.SigmaInterfaces.IConcentricityInputData>(this.Input);
            }
        }

        /// <summary>
        /// Calculate pairs Input[i].Angle with XPos[i] and YPos[i] by index. Entries must therefore
        /// follow the image order, and there must be at least as many entries as XPos has.
        /// </summary>
        public List<ConcentricityPosition> Input { get; } = new List<ConcentricityPosition>();


        public string Version { get; set; }
        /// <summary>
        /// Calculate sets this to false at its start and to true only after every result is
        /// written, so a binding can tell a finished run from one that was skipped.
        /// </summary>
        public bool Calculated { 
            get { return _calculated;}
            set 
            {
                if (_calculated != value)
                {
                    _calculated=value;
                    OnPropertyChanged("Calculated");
                }  
            }
        }
        public bool TryRunPerformed
        {
            get { return _tryRunPerformed; }
            set
            {
                if (_tryRunPerformed != value)
                {
                    _tryRunPerformed = value;
                    OnPropertyChanged("TryRunPerformed");
                }
            }
        }
        /// <summary>
        /// Also raises XOffsetDistance, because that value is derived from this one on every read.
        /// PixelSizeY, the pixel offsets and PhiZero follow the same pattern for their dependents.
        /// </summary>
        public double PixelSizeX { 
            get 
            {
                return _pixelSizeX;
            }
            set
            {
                if (_pixelSizeX != value)
                {
                    _pixelSizeX = value;
                    OnPropertyChanged("PixelSizeX");
                    OnPropertyChanged("XOffsetDistance");
                }
            }
        }
        public double PixelSizeY
        {
            get
            {
                return _pixelSizeY;
            }
            set
            {
                if (_pixelSizeY != value)
                {
                    _pixelSizeY = value;
                    OnPropertyChanged("PixelSizeY");
                    OnPropertyChanged("YOffsetDistance");
                }
            }
        }
        public Nullable<double> XOffsetInPixels
        { 
            get 
            { 
                return _xoffsetinpixels; 
            }
            set 
            {
                if (_xoffsetinpixels != value)
                {
                    _xoffsetinpixels = value;
                    OnPropertyChanged("XOffsetInPixels");
                    OnPropertyChanged("XOffsetDistance");
                }
            }
        }
        public Nullable<double> YOffsetInPixels
        {
            get
            {
                return _yoffsetinpixels;
            }
            set
            {
                if (_yoffsetinpixels != value)
                {
                    _yoffsetinpixels = value;
                    OnPropertyChanged("YOffsetInPixels");
                    OnPropertyChanged("YOffsetDistance");
                }
            }
        }
        /// <summary>
        /// The averaged phase offset in radians, written by Calculate. It stays null until a run
        /// with positions has completed.
        /// </summary>
        public Nullable<double> PhiZero
        { 
            get 
            {
                return _phizero;
            }
            set
            {
                if (_phizero != value)
                {
                    _phizero = value;
                    OnPropertyChanged("PhiZero");
                    OnPropertyChanged("OffsetAngle");
                }
            }
        }


        /// <summary>
        /// Null while PhiZero is null; otherwise PhiZero is passed through
        /// SiUnitsBase.DegreesFromRadians.
        /// </summary>
        public Nullable<double> OffsetAngle
        {
            get
            {
                if (PhiZero == null)
                {
                    return null;
                }
                else
                {
                    return SiUnitsBase.DegreesFromRadians((double)this.PhiZero);
                }
            }
        }


        /// <summary>
        /// Pixel offset scaled by pixel size: -10 px with PixelSizeX 2e-6 gives -2e-5. A pixel size
        /// left at 0 yields 0 rather than null.
        /// </summary>
        public Nullable<double> XOffsetDistance
        {
            get
            {
                if (this.XOffsetInPixels != null)
                {
                    return this.XOffsetInPixels * this.PixelSizeX;
                }
                else
                {
                    return null;
                }
            }
        }

        public Nullable<double> YOffsetDistance
        {
            get
            {
                if (this.YOffsetInPixels != null)
                {
                    return this.YOffsetInPixels * this.PixelSizeY;
                }
                else
                {
                    return null;
                }
            }
        }

        public int Width { get; set; }
        public int Height { get; set; }

        public ICommand AnalyzeCommand { get; set; }

        /// <summary>
        /// Removes whole periods while keeping the sign of value. For 7 with period 2π: |7| &gt;
        /// 6.283, dummy becomes (7/7)*trunc(1.11) = 1, and the result is 7 - 6.283 = 0.717. For -7
        /// the factor is -1 and the result is -0.717. A value of 0 or any magnitude up to period
        /// returns unchanged, so there is no division by zero.
        /// </summary>
        private double Modulus(double value, double period)
        {
            double dummy = Math.Abs(value);
            if (dummy > period)
            {
                dummy = (dummy / value) * Math.Truncate(dummy / period);
                return (value - dummy * period);
            }
            else
            {
                return value; 
            }
        }


        /// <summary>
        /// Population variance computed in one pass. Both null and empty input throw
        /// ArgumentNullException.
        /// </summary>
        private double Variance(double[] values)
        {
            if (values == null)
            {
                throw new System.ArgumentNullException("values", "Variance cannot be calculated when the values are null.");
            }
            if (values.Length<1)
            {
                throw new System.ArgumentNullException("values", "Variance cannot be calculated when the length of the array is zero.");
            }

            int numelements = values.Length;
            double aux1 = 0.0;
            double aux2 = 0.0;
            for (int i = 0; i < numelements; i++)
            {
                aux1 += values[i];
                aux2 += values[i] * values[i];
            }
            // (n·Σx² − (Σx)²) / n². For {1, 3}: n=2, Σx=4, Σx²=10, so (20 − 16) / 4 = 1.
            return (numelements * aux2 - aux1 * aux1) / numelements / numelements;
        }

        
        // Calculate concentricity
        public void Calculate()
        {
            // Cleared first so that bindings see the previous results as not current while this
            // run works.
            this.Calculated = false;

            // Without positions nothing is computed, and PhiZero and the pixel offsets keep their
            // earlier values.
            if ((this.XPos != null) && (this.XPos.Length > 0) && (this.YPos != null) && (this.YPos.Length > 0))
            {
                // The sample count comes from XPos alone; YPos and Input are indexed with the same
                // count.
                int numberofsamples = this.XPos.Length;
                double averagex = this.XPos.Average();
                double averagey = this.YPos.Average();
                Trace.WriteLine(string.Format("Concentricity correction Calculate, step 1, xpos average {0} [pixels], ypos average {1} [pixels]",averagex, averagey));

                double[] distancefromcentre = new double[numberofsamples];
                double[] deltax = new double[numberofsamples];
                double[] deltay = new double[numberofsamples];
                double averagedistancecentre;
                double dummy;
                for (int i = 0; i < numberofsamples; i++)
                {
                    deltax[i] = XPos[i] - averagex;
                    deltay[i] = YPos[i] - averagey;
                    // Distance of each point from the centroid, which serves as the estimate of
                    // the rotation centre.
                    distancefromcentre[i] = Math.Sqrt(Math.Pow(deltax[i], 2) + Math.Pow(deltay[i], 2));
                }
                averagedistancecentre = distancefromcentre.Average();
                // The standard deviation of the radii is only traced, not stored.
                dummy = Math.Sqrt(Variance(distancefromcentre));
                Trace.WriteLine(string.Format("Concentricity correction Calculate, step 2, radius average {0} [pixels], radius variance deviation is {1} [pixels]", averagedistancecentre, dummy));


                // Find polar angle of all points
                double[] angles = new double[numberofsamples];
                Trace.WriteLine("Concentricity correction Calculate, step 3, determine angles");
                for (int i = 0; i < numberofsamples; i++)
                {
                    double baux = Math.Atan2(deltay[i], deltax[i]);
                    // Locate angle so that it's always between +- 180 degrees of the previous one
                    if (i == 0)
                    {
                        angles[i] = baux;
                        Trace.WriteLine(string.Format("angle {0} = {1} [rad]", i, angles[i]));
                    }
                    else
                    {
                        // Unwraps atan2's (−π, π] range so that consecutive angles differ by at
                        // most π. Example: previous 3.0 and new −3.0; −3.0 < 3.0 − π, so it
                        // becomes 3.283.
                        if (baux < angles[i - 1] - Math.PI) { baux = baux + 2.0 * Math.PI; }
                        if (baux > angles[i - 1] + Math.PI) { baux = baux - 2.0 * Math.PI; }
                        angles[i] = baux;
                        Trace.WriteLine(string.Format("angle {0} = {1} [rad]", i, angles[i]));
                    }
                }

                // Determine average rotation sign or direction
                double[] deltaangles = new double[numberofsamples - 1];
                // With a single sample this array is empty and its Average() throws
                // InvalidOperationException, so at least two positions are needed. The sign that
                // follows is −1 when the mean step is negative; a mean step of zero counts as +1.
                for (int i = 0; i < numberofsamples - 1; i++)
                {
                    deltaangles[i] = angles[i + 1] - angles[i];
                }

                // Get sign (1 or -1 depending on rotation direction)
                int sign = (deltaangles.Average() < 0.0) ? -1 : +1;
                Trace.WriteLine(string.Format("Concentricity correction Calculate, step 4, determine rotation direction {0}", sign));

                // Get angle offsets
                double[] angleoffsets = new double[numberofsamples];
                for (int i = 0; i < numberofsamples; i++)
                {
                    // Measured polar angle minus the commanded P angle (in the measured
                    // direction), reduced by Modulus. Example: measured 1.2 rad, commanded 45°
                    // (0.785 rad), sign +1 gives 0.415.
                    angleoffsets[i] = Modulus(angles[i] - sign * SiUnitsBase.RadiansFromDegrees(this.InputData[i].Angle), 2.0 * Math.PI);
                }
                dummy = angleoffsets.Average();
                Trace.WriteLine(string.Format("Concentricity correction Calculate, step 5, Determine average offset {0} [rad]",dummy));

                //Map P rotation to concentricity angle (concentricity angles)
                double[] concentricityangles = new double[numberofsamples];
                Trace.WriteLine("Concentricity correction Calculate, step 6, The P axis rotation can now be mapped to the concentricity angle by");
                for (int i = 0; i < numberofsamples; i++)
                {
                    // These mapped angles are only traced; nothing stores them.
                    concentricityangles[i] = (sign * SiUnitsBase.RadiansFromDegrees(this.InputData[i].Angle) + dummy);
                    Trace.WriteLine(string.Format("concentricity angle {0} = {1} [rad]",i,concentricityangles[i]));
                }

                this.PhiZero = dummy;
                // Offsets point from the axis back toward the centre at phase PhiZero. With radius
                // 10 and PhiZero π/2, X ≈ 0 and Y = −10.
                this.XOffsetInPixels = -1.0 * averagedistancecentre * Math.Cos((double)this.PhiZero);
                this.YOffsetInPixels = -1.0 * averagedistancecentre * Math.Sin((double)this.PhiZero);
                Trace.WriteLine("Concentricity correction Calculate, step 7, Determine correction offset at Paxis at 0 degree");
                Trace.WriteLine(string.Format("Angle offset = {0} [rad]", this.PhiZero));
                Trace.WriteLine(string.Format("X offset = {0} [pixels]", this.XOffsetInPixels));
                Trace.WriteLine(string.Format("Y offset = {0} [pixels]", this.YOffsetInPixels));

                this.Calculated = true;
            }
        }

    }

    /// <summary>
    /// Of this type's members, Calculate reads only Angle, and it reads it through InputData.
    /// </summary>
    public class ConcentricityPosition : WELRORA.SigmaInterfaces.IConcentricityInputData
    {
        // From interface
        public int X { get; set; }
        public int Y { get; set; }
        public double XOffset { get; set; }
        public double YOffset { get; set; }

        // New added
        public Position CameraPositon { get; set; }
        /// <summary>
        /// Calculate passes this through SiUnitsBase.RadiansFromDegrees before comparing it with
        /// the measured angles.
        /// </summary>
        public double Angle { get; set; }
        public Position ToolPosition { get; set; }
        public string StartImageName { get; set; }
        public string EndImageName { get; set; }
    }

}
