/*
 * Models one numbered input of an IDigitalIO provider, kept current by the provider's shared
 * change event. Events that carry this input's Index update the cached Value and then raise
 * DigitalInputChanged, while Read asks the provider directly and leaves Value untouched.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    public class DigitalInput : DigitalInputOrOutput, IDigitalInput, IOPin
    {
        public DigitalInput(IDigitalIO digitalIOProvider, int index)
            : base(digitalIOProvider, index)
        {
            // Each instance subscribes to the provider-wide event, so it sees every input's
            // changes and has to filter by index.
            digitalIOProvider.AnyDigitalInputChanged += DigitalIOProvider_AnyDigitalInputChanged;
        }

        private void DigitalIOProvider_AnyDigitalInputChanged(object sender, DigitalInputChangedEventArgs e)
        {
            if (Index == e.Index)
            {
                // The input's Value property is updated, then subscribers of
                // DigitalInputChanged hear the new state.
                Value = e.Value;
                // This fires even when the state is unchanged, unlike PropertyChanged from Value's
                // setter.
                onDigitalInputChanged(e.Value);
            }
        }

        public event EventHandler<DigitalInputChangedEventArgs1> DigitalInputChanged;

        public bool Read()
        {
            return digitalIOProvider.ReadDigitalInput(Index);
        }

        private void onDigitalInputChanged(bool value)
        {
            try
            {
                if (DigitalInputChanged != null)
                    DigitalInputChanged(this, new DigitalInputChangedEventArgs1(value));
            }
            catch (Exception e)
            {
                // An exception thrown by a subscriber goes to Utils.HandleException and does not
                // propagate back into the provider's event.
                Utils.HandleException(e);
            }
        }
    }
}
