/*
 * Event arguments carrying the changed User, fixed at construction.
 */
using System;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses
{
    public class UserChangedEventArgs : EventArgs
    {
        public readonly User User;

        public UserChangedEventArgs(User user)
        {
            User = user;
        }
    }
}
