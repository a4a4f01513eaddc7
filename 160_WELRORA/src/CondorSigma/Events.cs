/*
 * Event argument classes carrying a joystick button, a byte buffer, an error record, or an
 * IMuCommandParser with an attached flag. Each stores its payload in readonly fields that are set
 * once by the constructor.
 */
using System;
using WELRORA.BaseClasses;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;

namespace WELRORA.CondorSigma;

public class BtnPressedEventArgs : EventArgs {
    public readonly JoystickButtons Btn;

    public BtnPressedEventArgs(JoystickButtons btn) {
        Btn = btn;
    }
}

public class DataWrittenOrReceivedEventArgs : EventArgs {
    public readonly byte[] data;

    public DataWrittenOrReceivedEventArgs(byte[] data) {
        // The array reference is stored, not copied, so later changes to the caller's buffer show
        // through.
        this.data = data;
    }
}

public class ErrorEventArgs : EventArgs {
    public readonly BaseError Error;

    public ErrorEventArgs(BaseError error) {
        Error = error;
    }

    public ErrorEventArgs(string msg) {
        Error = new BaseError() {
            TimeStamp = DateTimeOffset.Now,
            ErrorString = msg
        };
    }

    /// <summary>
    /// Only the message is kept, not the exception object, its type or its inner exceptions; the
    /// time stamp is the moment of construction.
    /// </summary>
    public ErrorEventArgs(ApplicationException ex) {
        Error = new BaseError() {
            TimeStamp = DateTimeOffset.Now,
            ErrorString = ex.Message
        };
    }

}

public class MuChangedEventArgs : EventArgs {
    public readonly IMuCommandParser measurementUnitOrBootLoader;
    public readonly bool attached;

    public MuChangedEventArgs(IMuCommandParser measurementUnitOrBootLoader, bool attached) {
        this.measurementUnitOrBootLoader = measurementUnitOrBootLoader;
        this.attached = attached;
    }
}
