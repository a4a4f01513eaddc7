/*
 * Adds an event string to IFXHPSMessage; the constructor and finalizer add no behaviour.
 */
using System;

namespace Pelrebex.DALVITIX.TorneMex
{
    public class IFXHPSEquipmentEvent : IFXHPSMessage
    {
        private String _event;

        public IFXHPSEquipmentEvent() : base()
        {
        }

        ~IFXHPSEquipmentEvent()
        {
        }

        public String Event
        {
            get { return _event; }
            set { _event = value; }
        }
    }
}
