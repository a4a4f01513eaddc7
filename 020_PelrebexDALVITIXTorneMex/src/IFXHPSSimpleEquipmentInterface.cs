/*
 * Sends one synchronous request to a host chosen by the caller and maps the reply to an
 * IFXHPSResponse. Invoke wraps the IFXHPSRequest in a non-asynchronous XmlMessage, sends it
 * through a new IFXHPSAbstractClient and parses the reply. It then checks the root element of the
 * reply's Message text. An XmlExceptionMessage root gives State "ERROR" with that exception text;
 * any other root gives "OK" with the raw message.
 */
using System;
using System.Xml;
using Pelrebex.HPSEAFA.XMLAdapter;

namespace Pelrebex.DALVITIX.TorneMex
{
    public class IFXHPSSimpleEquipmentInterface
    {
        public IFXHPSResponse Invoke(string host, int port, string equipment, string operation, IFXHPSRequest request, int timeout)
        {
            var response = new IFXHPSResponse();
            IFXHPSAbstractClient client = new IFXHPSAbstractClient();

            try
            {

                var requestMessage = new XmlMessage();
                requestMessage.IsAsynchronous = false;
                requestMessage.RequestID = request.RequestID;
                requestMessage.Equipment = equipment;
                requestMessage.Operation = operation;
                requestMessage.Message = request.Message;

                var res = client.SendData(host, port, XmlMessage.SerializeToXml(requestMessage), timeout);
                if (String.IsNullOrEmpty(res))
                {
                    throw new Exception("No answer from host!");
                }

                requestMessage = XmlMessage.DeserializeFromXml(res);

                response.RequestID = requestMessage.RequestID;
                var doc = new XmlDocument();
                // External resources such as DTDs are not resolved while the reply body is parsed.
                doc.XmlResolver = null;
                // A Message that is not well-formed XML throws here, so that reply is reported as
                // ERROR.
                doc.LoadXml(requestMessage.Message);
                if (doc.DocumentElement != null && doc.DocumentElement.Name == "XmlExceptionMessage")
                {
                    var okMsg = XmlExceptionMessage.DeserializeFromXml(requestMessage.Message);
                    response.State = "ERROR";
                    response.ErrorMessage = okMsg.ExceptionMessage;
                }
                else
                {
                    response.State = "OK";
                    response.ErrorMessage = string.Empty;
                    response.Message = requestMessage.Message;
                }
            }
            catch (Exception ex)
            {
                response.State = "ERROR";
                response.ErrorMessage = ex.Message;
            }

            return response;
        }
    }
}
