 /*
  * The carrier actions have no explicit values, so each takes its position in declaration order,
  * counting from 0.
  */
 namespace Alraro.Talranix.SecsLib.Data.Messages
{
    public enum CarrierAction
    {
        Bind,
        CancelAllCarrierOut,
        CancelBind,
        CancelCarrier,
        CancelCarrierAtPort,
        CancelCarrierNotification,
        CancelCarrierOut,
        CancelReservationAtPort,
        CarrierIn,
        CarrierNotification,
        CarrierOut,
        CarrierReCreate,
        CarrierRelease,
        CarrierTagReadData,
        CarrierTagWriteData,
        ChangeAccess,
        ChangeServiceStation,
        ProceedWithCarrier,
        ReserveAtPort,
        /// <summary>
        /// Unknown is last, at 19, so inserting or reordering members shifts every later value.
        /// </summary>
        Unknown
    }
}
