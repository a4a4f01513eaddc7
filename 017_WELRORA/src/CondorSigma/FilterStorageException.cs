/*
 * Defines a serializable exception deriving from WELRORAApplicationException that adds no state of
 * its own; every constructor passes its arguments unchanged to the matching base constructor,
 * including the protected deserialization constructor.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
	/// <remarks>
	/// FilterStorageException
	/// </remarks>
  [Serializable]
	public class FilterStorageException : WELRORAApplicationException
  {
    public FilterStorageException()
      : base()
    {
    }
    public FilterStorageException(string message)
      : base(message)
    {
    }
    public FilterStorageException(string message, Exception inner)
      : base(message,inner)
    {
    }
    protected FilterStorageException(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
    }
  }
}
