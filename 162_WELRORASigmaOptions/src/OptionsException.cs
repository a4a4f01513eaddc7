using System;
using System.Runtime.Serialization;

using WELRORA.UtilsManaged;


namespace WELRORA.SigmaOptions
{
  /// <summary>
  /// My own exception handling class, declared as [Serializable] to support multidomain exception throwing.
  /// </summary>
  [Serializable]
  public class OptionsException : WELRORAApplicationException
  {
    // Standard implementation according to http://www.c-sharpcorner.com/UploadFile/f0b2ed/methods-for-creating-user-defined-exceptions/

    public OptionsException()
    {
    }

    public OptionsException(string message) : base(message)
    {
    }

    public OptionsException(string message, Exception inner) : base(message, inner)
    {
    }

    // A constructor is needed for serialization when an exception propagates from a remoting server to the client.
    protected OptionsException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
