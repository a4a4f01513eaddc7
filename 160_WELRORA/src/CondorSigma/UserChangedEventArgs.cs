/*
 * Event data carrying one user, fixed at construction through a readonly field.
 */
using System;

namespace WELRORA.CondorSigma {
    public class UserChangedEventArgs : EventArgs {

        public readonly User User;

        public UserChangedEventArgs(User user) {
            this.User = user;
        }
    }
}
