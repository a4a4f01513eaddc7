/*
 * Carries a request's result: RequestID, State ("OK" or "ERROR" as the interface sets it),
 * ErrorMessage and the XML payload in Message. No property validates its value.
 */
using System;
using System.Xml;

namespace Pelrebex.DALVITIX.TorneMex
{
#pragma warning disable CA1062 // Validate arguments of public methods

    public class IFXHPSResponse
    {
        private String _requestID;
        private String _state;
        private String _errorMessage;

        private String _message;

        public IFXHPSResponse()
        {
        }

        ~IFXHPSResponse()
        {
        }

        /// <summary>
        /// Does nothing here; IFXHPSDiagnosisResponse overrides it only to call back into this one.
        /// </summary>
        public virtual void Dispose()
        {
        }

        public String RequestID
        {
            get { return _requestID; }
            set { _requestID = value; }
        }

        public String State
        {
            get { return _state; }
            set { _state = value; }
        }

        public String ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        /// <summary>
        /// Parses Message on each read and returns the root element name, for example
        /// "StatusRequest" for &lt;StatusRequest/&gt;. A null or empty Message gives an empty
        /// string, and malformed XML throws from LoadXml.
        /// </summary>
        public String MessageName
        {
            get
            {
                if (String.IsNullOrEmpty(Message))
                {
                    return String.Empty;
                }

                XmlDocument doc = new XmlDocument();
                // External references in the payload are not resolved during parsing.
                doc.XmlResolver = null;
                doc.LoadXml(_message);

                XmlElement root = doc.DocumentElement;
                if (root != null)
                {
                    return root.Name;
                }
                else
                {
                    throw new XmlException("Unable to determine the has no document root!");
                }
            }
        }

        public String Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }

#pragma warning restore CA1062 // Validate arguments of public methods

}
