/*
 * Adds a command string to IFXHPSMessage's MessageID and AckNeeded; the constructor and finalizer
 * do nothing beyond the base.
 */
using System;
namespace Pelrebex.DALVITIX.TorneMex
{
#pragma warning disable CA1062 // Validate arguments of public methods

    public class IFXHPSCommand : IFXHPSMessage
    {
        private String _command;

        public IFXHPSCommand() :
            base()
        {
        }

        ~IFXHPSCommand()
        {
        }

        public String Command
        {
            get { return _command; }
            set { _command = value; }
        }
    }
#pragma warning restore CA1062 // Validate arguments of public methods

}
