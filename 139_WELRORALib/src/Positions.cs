/*
 * Two observable value holders: PidParameters keeps three gains and Positions keeps five axis
 * values, each raising PropertyChanged only when a value changes. Positions can be added and
 * subtracted axis by axis, which produces a new object and leaves the operands untouched. ToString
 * scales X, Y and Z by 1e6 and converts P and T from radians to degrees.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Globalization;
namespace WELRORA.Lib
{
    [Serializable]
    public class PidParameters : INotifyPropertyChanged
    {
        private double _pGain;
        private double _iGain;
        private double _dGain;
        public double pGain
        {
            get { return _pGain; } 
            set
            {
                // The comparison is exact; because NaN never equals itself, assigning NaN over NaN
                // raises the event again.
                if (_pGain != value)
                {
                    _pGain = value;
                    OnPropertyChanged("pGain");
                }
            }
        }
        public double iGain
        {
            get { return _iGain; }
            set
            {
                if (_iGain != value)
                {
                    _iGain = value;
                    OnPropertyChanged("iGain");
                }
            }
        }
        public double dGain
        {
            get { return _dGain; }
            set
            {
                if (_dGain != value)
                {
                    _dGain = value;
                    OnPropertyChanged("dGain");
                }
            }
        }
        /// <summary>
        /// The handler is copied to a local variable so an unsubscribe between the check and the
        /// call cannot leave it null.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            // Uses the current culture: gains 1.5, 0.02 and 0 give {1.500, 0.020, 0.000} where the
            // decimal separator is a point.
            sb.AppendFormat("{0:F3}, {1:F3}, {2:F3}", pGain, iGain, dGain);
            sb.Append("}");
            return sb.ToString();
        }

    }

    // Some automatic unit conversion:
    // -------------------------------
    // positions are stored in [meters] for linear and [rad] for angular displacements

    public class Positions : INotifyPropertyChanged
    {
        private double _xPos;
        private double _yPos;
        private double _zPos;
        private double _pPos;
        private double _tPos;

        public double XPos
        {
            get { return _xPos; }
            set
            {
                if (_xPos != value)
                {
                    _xPos = value;
                    OnPropertyChanged("XPos");
                }
            }
        }
        public double YPos
        {
            get { return _yPos; }
            set
            {
                if (_yPos != value)
                {
                    _yPos = value;
                    OnPropertyChanged("YPos");
                }
            }
        }
        public double ZPos
        {
            get { return _zPos; }
            set
            {
                if (_zPos != value)
                {
                    _zPos = value;
                    OnPropertyChanged("ZPos");
                }
            }
        }
        public double PPos
        {
            get { return _pPos; }
            set
            {
                if (_pPos != value)
                {
                    _pPos = value;
                    OnPropertyChanged("PPos");
                }
            }
        }
        public double TPos
        {
            get { return _tPos; }
            set
            {
                if (_tPos != value)
                {
                    _tPos = value;
                    OnPropertyChanged("TPos");
                }
            }
        }
        /// <summary>
        /// Both operands must be non-null. For example, X values 0.001 and 0.0005 sum to 0.0015,
        /// and the result is a new object with no subscribers.
        /// </summary>
        public static Positions operator +(Positions Pos1, Positions Pos2)
        {
            Positions positions = new Positions();
            positions.XPos = Pos1.XPos + Pos2.XPos;
            positions.YPos = Pos1.YPos + Pos2.YPos;
            positions.ZPos = Pos1.ZPos + Pos2.ZPos;
            positions.PPos = Pos1.PPos + Pos2.PPos;
            positions.TPos = Pos1.TPos + Pos2.TPos;
            return positions;
        }
        /// <summary>
        /// Subtracts axis by axis into a new object, so a - b gives the offset from b to a.
        /// </summary>
        public static Positions operator -(Positions Pos1, Positions Pos2)
        {
            Positions positions = new Positions();
            positions.XPos = Pos1.XPos - Pos2.XPos;
            positions.YPos = Pos1.YPos - Pos2.YPos;
            positions.ZPos = Pos1.ZPos - Pos2.ZPos;
            positions.PPos = Pos1.PPos - Pos2.PPos;
            positions.TPos = Pos1.TPos - Pos2.TPos;
            return positions;
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            // An XPos of 0.0025 metres prints as 2500.0 [µm], right-aligned in 8 characters.
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0,8:F1} [µm], ", 1e6 * XPos);
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0,8:F1} [µm], ", 1e6 * YPos);
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0,8:F1} [µm], ", 1e6 * ZPos);
            // A PPos of π/2 radians prints as 90.00 [º].
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0,6:F2} [º], ", 180 / Math.PI * PPos);
            // The doubled brace is escaped and prints as a single closing brace.
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0,6:F2} [º]}}", 180 / Math.PI * TPos);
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
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
