using System;

namespace Alraro.Talranix.SecsLib.Communication.Hsms
{
    /// <summary>
    /// One-shot timers T5 to T8 measured against Environment.TickCount; each Exceeded property is
    /// false until its Set method is called.
    /// </summary>
    class Timers
    {
        // T5 timer is started when link activity loss is detected and a communication attempt is being made.
        // T6 timer is started when a message has been transmitted for control purposes.
        // T7 timer applies while waiting for a TCP/IP-CONNECT operation to complete.
        // T8 timer applies to intercharacter delays within a Data or Control Message while it is being received.

        public uint SeperationsTimeout { get; set; }          // Seperation timeout value in msec (T5 timer)
        public uint NotSelectedTimeout { get; set; }          // Not selected timeout value in msec (T7 timer)
        public uint ControlTimeout     { get; set; }          // Control transaction timeout value msec (T6 timer)
        public uint InterCharacterTimeout { get; set; }       // Intercharacter timeout value msec (T8 timer)

        /* Current Tick CPU Clock value*/
        private uint seperationTo       = (uint)System.Environment.TickCount;
        private uint controlTo          = (uint)System.Environment.TickCount;
        private uint notSelectedTo      = (uint)System.Environment.TickCount;
        private uint interChrTo         = (uint)System.Environment.TickCount;

        #region SeperationTimer
        private bool seperationToSet                = false;
        public void SetSeperationTimer()
        {
            seperationToSet = true;
            seperationTo = (uint)System.Environment.TickCount;
        }
        public void CancelSeperationTimer()
        {
            seperationToSet = false;
        }
        public bool SeperationTimereExceeded
        {
            get
            {
                // Seperation time exceeded
                if (seperationToSet)
                {
                    // Unsigned subtraction keeps the elapsed time correct across a TickCount
                    // rollover.
                    if (unchecked((uint)System.Environment.TickCount - seperationTo) > SeperationsTimeout)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsSeperationTimerSet { get { return seperationToSet; } }
        #endregion SeperationTimer

        #region ControlTransactionTimer
        private bool contolToSet = false;
        /// <summary>
        /// Restarting resets the start tick, so calling it again extends the deadline.
        /// </summary>
        public void SetControlTransactionTimer()
        {
            contolToSet = true;
            controlTo = (uint)System.Environment.TickCount;
        }
        public void CancelControlTransactionTimer()
        {
            contolToSet = false;
        }
        public bool ControlTransactionTimereExceeded
        {
            get
            {
                // Control transaction time exceeded
                if (contolToSet)
                {
                    if (unchecked((uint)System.Environment.TickCount - controlTo) > ControlTimeout)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion ControlTransactionTimer

        #region NotSelectedTimer
        private bool notSelectedToSet = false;
        public void SetNotSelectedTimer()
        {
            notSelectedToSet = true;
            notSelectedTo = (uint)System.Environment.TickCount;
        }
        public void CancelNotSelectedTimer()
        {
            notSelectedToSet = false;
        }
        public bool NotSelectedTimereExceeded
        {
            get
            {
                // Not selected time exceeded
                if (notSelectedToSet)
                {
                    if (unchecked((uint)System.Environment.TickCount - notSelectedTo) > NotSelectedTimeout)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion NotSelectedTimer

        #region NetworkIntercharacterDelayTimer
        private bool interChrToSet              = false;
        public void SetNetworkIntercharacterTimer()
        {
            interChrToSet = true;
            interChrTo = (uint)System.Environment.TickCount;
        }
        public void CancelNetworkIntercharacterTimer()
        {
            interChrToSet = false;
        }
        public bool NetworkIntercharacterTimereExceeded
        {
            get
            {
                // Intercharacter time exceeded
                if (interChrToSet)
                {
                    if (unchecked((uint)System.Environment.TickCount - interChrTo) > InterCharacterTimeout)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion NetworkIntercharacterDelayTimer
    }
}
