using System;

namespace WELRORA.CoreCondorSigma
{
    public partial class Motherboard
    {
        /// <summary>
        /// Raised for every joystick button the board reports pressed (unless the buttons are
        /// ignored), e.g. for the method editor.
        /// </summary>
        public event EventHandler<WELRORA.CondorSigma.BtnPressedEventArgs> BtnPressed;

        /// <summary>
        /// Called after the board reported that a motion stopped because the force limit was
        /// exceeded (the aborted-motion event is already set). The board has nothing more to do;
        /// a tester that drives more hardware reacts here.
        /// </summary>
        protected virtual void HandleStatusAbortedBecauseOfForceLimitExceeded()
        {
        }

        /// <summary>
        /// Called after the board reported that a motion stopped on touchdown. The board has
        /// nothing more to do; a tester that drives more hardware reacts here.
        /// </summary>
        protected virtual void HandleStatusAbortedBecauseOfTouchdown()
        {
        }
    }
}
