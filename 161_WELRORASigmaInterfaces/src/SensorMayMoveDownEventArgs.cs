/*
 * Carries, for the named monitoree, whether a sensor may move down, as readonly fields set once.
 */
using System;

namespace WELRORA.SigmaInterfaces {

    public class SensorMayMoveDownEventArgs : EventArgs {

        public readonly string Monitoree;

        public readonly bool MayMoveDown;

        public SensorMayMoveDownEventArgs(string monitoree, bool mayMoveDown) {
            Monitoree = monitoree;
            MayMoveDown = mayMoveDown;
        }
    }
}
