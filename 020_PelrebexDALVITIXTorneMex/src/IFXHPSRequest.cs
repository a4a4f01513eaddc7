/*
 * Holds a request's ID and XML text, which IFXHPSSimpleEquipmentInterface.Invoke copies into the
 * outgoing message; the finalizer and Dispose do nothing.
 */
namespace Pelrebex.DALVITIX.TorneMex
{
    public class IFXHPSRequest
    {
        public IFXHPSRequest()
        {
            
        }

        ~IFXHPSRequest()
        {
            
        }

        public virtual void Dispose()
        {
        }

        private string _requestID;
        public string RequestID
        {
            get { return _requestID; }
            set { _requestID = value; }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
