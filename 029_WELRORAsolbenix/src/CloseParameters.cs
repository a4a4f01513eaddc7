/*
 * Holds the target of a close move (distance, speed and force) and raises change notifications so
 * a bound view can refresh, including the derived Time whenever Distance or Speed changes. Clip
 * must run before Time means anything: it stores the maximum tip displacement that Time measures
 * from, then limits each value to the range from zero to its given maximum. ToString scales
 * distance and speed by 1E6 to show micrometres.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;

namespace WELRORA.solbenix
{
    [Serializable]
    public class CloseParameters : INotifyPropertyChanged
    {
        #region Properties

        private double _distance;
        public double Distance
        {
            get { return this._distance; }
            set
            {
                // The equality check suppresses notifications when nothing changes; Time is raised
                // as well because it is computed from Distance.
                if(this._distance != value)
                {
                    this._distance = value;
                    this.OnPropertyChanged("Distance");
                    this.OnPropertyChanged("Time");
                }
            }
        }

        private double _speed;
        public double Speed
        {
            get { return this._speed; }
            set
            {
                if(this._speed != value)
                {
                    this._speed = value;
                    this.OnPropertyChanged("Speed");
                    this.OnPropertyChanged("Time");
                }
            }
        }

        private double _force;
        public double Force
        {
            get { return this._force; }
            set
            {
                if(this._force != value)
                {
                    this._force = value;
                    this.OnPropertyChanged("Force");
                }
            }
        }

        /// <summary>
        /// Excluded from XML serialization because it is computed and has no setter.
        /// </summary>
        [XmlIgnore]
        public double Time
        {
            get
            {
                // Remaining travel divided by speed: after Clip with maxTipDisplacement 1e-3,
                // Distance 4e-4 and Speed 2e-4 give (1e-3 - 4e-4) / 2e-4 = 3. Zero speed returns
                // double.MaxValue instead of dividing. Before Clip runs, maxTipDisplacement is 0,
                // so the result is -Distance / Speed.
                if (this._speed != 0)
                {
                    return (this.maxTipDisplacement - this._distance) / this._speed;
                }
                else
                {
                    return double.MaxValue;
                }
            }   
        }

        public bool MaintainForce { get; set; }

        #endregion Properties
        #region Constructors
        /// <summary>
        /// Speed and Force start at double.MaxValue, so they are unlimited until Clip brings them
        /// down to the supplied maxima.
        /// </summary>
        public CloseParameters()
        {
            this.Speed = double.MaxValue;
            this.Force = double.MaxValue;
        }
        #endregion Constructors
        #region Other Methods
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("NewPosition = {0:F0} [µm]; ", 1E6 * this.Distance));
            sb.Append(string.Format("Speed = {0:F1} [µm/s]; ", 1E6 * this.Speed));
            sb.Append(string.Format("Force = {0:F1} [N]; ", this.Force));
            sb.Append(string.Format("MaintainForce = {0}; ", this.MaintainForce));
            return sb.ToString(); ;
        }

        private double maxTipDisplacement;

        /// <summary>
        /// Each value is clamped through its property setter, so a clamped value raises
        /// PropertyChanged (and Time for Distance or Speed); a value already within bounds,
        /// including one equal to a bound, is left untouched.
        /// </summary>
        public void Clip(double maxForce, double maxTipDisplacement, double maxTipSpeed)
        {
            this.maxTipDisplacement = maxTipDisplacement;  // used to calculate Time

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

            if (Force > maxForce)
            {
                Force = maxForce;
            }
            else if (Force < 0)
            {
                Force = 0;
            }
        }

        #endregion Other Methods
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
