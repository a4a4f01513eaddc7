/*
 * Translates between the single-byte codes carried in messages and the enumerations for process
 * jobs, control jobs, job orders, recipe methods and performance tracking, plus helpers for
 * booleans and optional bytes. Each enumeration that is read from a message has a pair of methods:
 * a byte-to-enum switch and an enum-to-byte switch that mirror each other, so a value survives a
 * round trip unless noted below. TaskType and BlockedReason are only written, never read back
 * here. Any code or member without a case throws ArgumentException rather than guessing a value.
 */
using PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking;
using PRIDALIN.FabLink.API.GEM300.JobManagement;

namespace PRIDALIN.FabLink.API.Internal.Messages {
    internal static class ByteExtensions {
        #region Boolean and nullable values

        /// <summary>
        /// Any nonzero byte counts as true, so 2 reads as true, and ToByte(bool) writes it back as
        /// 1; a round trip normalizes the value to 0 or 1.
        /// </summary>
        public static bool ToBool(this byte value) {
            return value != 0;
        }

        public static byte ToByte(this bool value) {
            return value ? (byte)1 : (byte)0;
        }

        /// <summary>
        /// Blank, whitespace-only or unparsable text yields null instead of throwing, so callers
        /// can treat an absent or bad field as not set. Examples are "abc", or "300", which exceeds
        /// a byte.
        /// </summary>
        public static byte? ToByte(this string value) {
            if (string.IsNullOrWhiteSpace(value)) {
                return null;
            }

            if (byte.TryParse(value, out var result)) {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Inverse of ToByte(string): 7 becomes "7", and null becomes an empty string, which
        /// ToByte(string) reads back as null.
        /// </summary>
        public static string ToXml(this byte? value) {
            return value.HasValue ? value.ToString() : string.Empty;
        }

        #endregion
        #region Process job state

        /// <summary>
        /// Codes run from 0 to 11 with no case for 5, so 5 and anything above 11 fall to the
        /// default and throw. ToByte(ProcessJobState) below must keep the same number for each
        /// state.
        /// </summary>
        public static ProcessJobState ToJobState(this byte value) {
            switch (value) {
            case 0:
                return ProcessJobState.Queued;

            case 1:
                return ProcessJobState.SettingUp;

            case 2:
                return ProcessJobState.WaitingForStart;

            case 3:
                return ProcessJobState.Processing;

            case 4:
                return ProcessJobState.ProcessComplete;

            case 6:
                return ProcessJobState.Pausing;

            case 7:
                return ProcessJobState.Paused;

            case 8:
                return ProcessJobState.Stopping;

            case 9:
                return ProcessJobState.Stopped;

            case 10:
                return ProcessJobState.Aborting;

            case 11:
                return ProcessJobState.Aborted;

            default:
                throw new System.ArgumentException($"The job state value {value} is not supported.");
            }
        }

        /// <summary>
        /// Mirror of ToJobState: Pausing writes 6, and ToJobState(6) gives Pausing back. A state
        /// added to the enumeration needs a case in both methods, or it throws here.
        /// </summary>
        public static byte ToByte(this ProcessJobState state) {
            switch (state) {
            case ProcessJobState.Queued:
                return 0;

            case ProcessJobState.SettingUp:
                return 1;

            case ProcessJobState.WaitingForStart:
                return 2;

            case ProcessJobState.Processing:
                return 3;

            case ProcessJobState.ProcessComplete:
                return 4;

            case ProcessJobState.Pausing:
                return 6;

            case ProcessJobState.Paused:
                return 7;

            case ProcessJobState.Stopping:
                return 8;

            case ProcessJobState.Stopped:
                return 9;

            case ProcessJobState.Aborting:
                return 10;

            case ProcessJobState.Aborted:
                return 11;

            default:
                throw new System.ArgumentException($"The job state {state} is not supported.");
            }
        }

        #endregion
        #region Control job state

        /// <summary>
        /// Control job codes run without gaps from 0 (Queued) to 5 (Completed); 6 and above throw.
        /// </summary>
        public static ControlJobState ToControlJobState(this byte value) {
            switch (value) {
            case 0:
                return ControlJobState.Queued;

            case 1:
                return ControlJobState.Selected;

            case 2:
                return ControlJobState.WaitingForStart;

            case 3:
                return ControlJobState.Executing;

            case 4:
                return ControlJobState.Paused;

            case 5:
                return ControlJobState.Completed;

            default:
                throw new System.ArgumentException($"The job state value {value} is not supported.");
            }
        }

        /// <summary>
        /// Must stay the exact inverse of ToControlJobState; for example, Executing writes 3, and 3
        /// reads as Executing.
        /// </summary>
        public static byte ToByte(this ControlJobState state) {
            switch (state) {
            case ControlJobState.Queued:
                return 0;

            case ControlJobState.Selected:
                return 1;

            case ControlJobState.WaitingForStart:
                return 2;

            case ControlJobState.Executing:
                return 3;

            case ControlJobState.Paused:
                return 4;

            case ControlJobState.Completed:
                return 5;

            default:
                throw new System.ArgumentException($"The job state {state} is not supported.");
            }
        }

        #endregion
        #region Control job command

        /// <summary>
        /// Command codes start at 1, so 0 throws just like anything above 8 (HeadOfQueue).
        /// </summary>
        public static ControlJobCommand ToControlJobCommand(this byte value) {
            switch (value) {
            case 1:
                return ControlJobCommand.Start;

            case 2:
                return ControlJobCommand.Pause;

            case 3:
                return ControlJobCommand.Resume;

            case 4:
                return ControlJobCommand.Cancel;

            case 5:
                return ControlJobCommand.Deselect;

            case 6:
                return ControlJobCommand.Stop;

            case 7:
                return ControlJobCommand.Abort;

            case 8:
                return ControlJobCommand.HeadOfQueue;

            default:
                throw new System.ArgumentException($"The job command value {value} is not supported.");
            }
        }

        public static byte ToByte(this ControlJobCommand command) {
            switch (command) {
            case ControlJobCommand.Start:
                return 1;

            case ControlJobCommand.Pause:
                return 2;

            case ControlJobCommand.Resume:
                return 3;

            case ControlJobCommand.Cancel:
                return 4;

            case ControlJobCommand.Deselect:
                return 5;

            case ControlJobCommand.Stop:
                return 6;

            case ControlJobCommand.Abort:
                return 7;

            case ControlJobCommand.HeadOfQueue:
                return 8;

            default:
                throw new System.ArgumentException($"The job command {command} is not supported.");
            }
        }

        #endregion
        #region Process job order

        /// <summary>
        /// Order codes are 1 to 3; 0 is not accepted on read, even though ToByte writes an unset
        /// order as 1.
        /// </summary>
        public static ProcessJobOrder ToProcessJobOrder(this byte value) {
            switch (value) {
            case 1:
                return ProcessJobOrder.Arrival;

            case 2:
                return ProcessJobOrder.Optimize;

            case 3:
                return ProcessJobOrder.List;

            default:
                throw new System.ArgumentException($"The job order value {value} is not supported.");
            }
        }

        public static byte ToByte(this ProcessJobOrder order) {
            switch (order) {
            case ProcessJobOrder.Arrival:
                return 1;

            case ProcessJobOrder.Optimize:
                return 2;

            case ProcessJobOrder.List:
                return 3;

            // Matches the enumeration's zero value. The compiler rejects duplicate case labels, so
            // that value is distinct from the three named orders. An unset order is therefore sent
            // as 1, the same code as Arrival, and reads back as Arrival.
            case default(ProcessJobOrder):
                return 1;

            default:
                throw new System.ArgumentException($"The job order {order} is not supported.");
            }
        }

        #endregion
        #region Recipe method

        /// <summary>
        /// Both 0 and 1 read as RecipeOnly, while ToByte writes RecipeOnly as 1, so an incoming 0
        /// comes back out as 1 after a round trip.
        /// </summary>
        public static JobRecipeMethod ToRecipeMethod(this byte value) {
            switch (value) {
            case 0:
                return JobRecipeMethod.RecipeOnly;

            case 1:
                return JobRecipeMethod.RecipeOnly;

            case 2:
                return JobRecipeMethod.WithTuning;

            default:
                throw new System.ArgumentException($"The recipe method value {value} is not supported.");
            }
        }

        public static byte ToByte(this JobRecipeMethod method) {
            switch (method) {
            case JobRecipeMethod.RecipeOnly:
                return 1;

            case JobRecipeMethod.WithTuning:
                return 2;

            default:
                throw new System.ArgumentException($"The recipe method {method} is not supported.");
            }
        }

        #endregion
        #region Equipment performance tracking

        /// <summary>
        /// TaskType codes start at 1 with Unspecified; this class has no reverse conversion for
        /// them.
        /// </summary>
        public static byte ToByte(this TaskType taskType) {
            switch (taskType) {
            case TaskType.Unspecified:
                return 1;

            case TaskType.Process:
                return 2;

            case TaskType.Support:
                return 3;

            case TaskType.Maintenance:
                return 4;

            case TaskType.Equipment:
                return 5;

            case TaskType.Waiting:
                return 6;

            default:
                throw new System.ArgumentException($"The task type {taskType} is not supported.");
            }
        }

        /// <summary>
        /// BlockedReason codes start at 1 with Unknown, and like TaskType codes they are only
        /// written.
        /// </summary>
        public static byte ToByte(this BlockedReason blockedReason) {
            switch (blockedReason) {
            case BlockedReason.Unknown:
                return 1;

            case BlockedReason.SafetyThreshold:
                return 2;

            case BlockedReason.ErrorCondition:
                return 3;

            case BlockedReason.ParametricException:
                return 4;

            case BlockedReason.Aborted:
                return 5;

            case BlockedReason.Paused:
                return 6;

            default:
                throw new System.ArgumentException($"The blocked reason {blockedReason} is not supported.");
            }
        }

        #endregion
    }
}
