/*
 * Base for digital pins that holds the IDigitalIO provider and the pin Index, and caches the last
 * known pin state in Value.
 */
namespace WELRORA.SigmaInterfaces
{
    public class DigitalInputOrOutput : IOPort
    {
        protected IDigitalIO digitalIOProvider;

        private bool _value;
        public bool Value
        {
            get { return _value; }
            set
            {
                // PropertyChanged is raised only when the state flips, so assigning the same value
                // again stays silent.
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        protected DigitalInputOrOutput(IDigitalIO digitalIOProvider, int index)
        {
            this.digitalIOProvider = digitalIOProvider;
            Index = index;
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}: {2}", base.ToString(), "Value", Value);
        }

    }
}
