/*
 * Holds a distance and a speed, derives a time from them, and notifies bound listeners when any of
 * the three changes. Only Distance and Speed are stored and serialized; Time is recomputed on each
 * read. Clip bounds both values, and ToString scales them by 1e6 for its µm labels.
 */
using System;
using System.Text;

using System.ComponentModel;
using System.Xml.Serialization;

using WELRORA.CommunicationsManaged;
using System.Windows.Threading;

namespace WELRORA.solbenix
{
    #region [OpenParameters]
    [Serializable()]
    public class OpenParameters : INotifyPropertyChanged
    {
        double _distance;
        double _speed;

        public double Distance
        {
            get { return _distance; }
            set
            {
                if (_distance != value)
                {
                    _distance = value;
                    // Time depends on this field, so its change is raised too; assigning an equal
                    // value raises nothing.
                    OnPropertyChanged("Distance");
                    OnPropertyChanged("Time");
                }
            }
        }

        public double Speed {
            get { return _speed; }
            set
            {
                if (_speed != value)
                {
                    _speed = value;
                    OnPropertyChanged("Speed");
                    OnPropertyChanged("Time");
                }
            }
        }        

        [XmlIgnore]
        public double Time
        {
            get {

                // A zero speed yields double.MaxValue instead of dividing by zero; after
                // construction both fields are double.MaxValue, so Time reads 1.
                return (_speed != 0) ?  _distance / _speed : double.MaxValue;

            }
        }

        #region [Constructors]

        public OpenParameters()
        {
            Distance = double.MaxValue;
            Speed = double.MaxValue;
        }
        #endregion

        #region [Methods]

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(string.Format("NewPosition = {0:F0} [µm]", Distance * 1e6));
            builder.AppendLine(string.Format("Speed = {0:F1} [µm/s]", Speed * 1e6));
            return builder.ToString();
        }

        /// <summary>
        /// Clamps each value into 0..max on its own, e.g. Distance 5e-3 with maxTipDisplacement
        /// 2e-3 becomes 2e-3; NaN fails both tests and stays.
        /// </summary>
        public void Clip(double maxTipDisplacement, double maxTipSpeed)
        {
            if (Distance > maxTipDisplacement)
            {
                Distance = maxTipDisplacement;
            }
            else if (Distance < 0)
            {
                Distance = 0;
            }

            if (Speed > maxTipSpeed)
            {
                Speed = maxTipSpeed;
            }
            else if (Speed < 0)
            {
                Speed = 0;
            }
        }

        #endregion

        #region [INotifyPropertyChanged]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            // The local copy keeps an unsubscribe between the null check and the call from
            // invoking null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
    #endregion
}
