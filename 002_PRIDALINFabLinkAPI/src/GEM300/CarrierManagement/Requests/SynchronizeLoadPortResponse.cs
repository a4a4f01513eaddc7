/*
 * Answer to a load port synchronization request, carrying the boolean acknowledge and the four
 * load port states. FromRequest builds an acknowledged copy of a request's states, which the
 * caller may then change through the setters before returning it.
 */
namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    using System;
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Synchronize Load Port response.
    /// </summary>
    public class SynchronizeLoadPortResponse : ResponseBase<bool>
    {
        public SynchronizeLoadPortResponse(bool acknowledge)
            : base(acknowledge)
        {
        }

        /// <summary>
        /// Throws ArgumentNullException on a null request; the load port identifier is not copied,
        /// so the response holds no port number of its own.
        /// </summary>
        public static SynchronizeLoadPortResponse FromRequest(SynchronizeLoadPortRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            return new SynchronizeLoadPortResponse(true)
                   {
                       TransferState     = request.TransferState,
                       AccessMode        = request.AccessMode,
                       AssociationState  = request.AssociationState,
                       ReservationState  = request.ReservationState
                   };
        }

        public LoadPortTransferState TransferState { get; set; }

        public LoadPortAccessMode AccessMode { get; set; }

        public LoadPortAssociationState AssociationState { get; set; }

        public LoadPortReservationState ReservationState { get; set; }
    }
}
