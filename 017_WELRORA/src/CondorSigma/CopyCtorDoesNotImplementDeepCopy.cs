/*
 * Declares a serializable exception type derived from WELRORAApplicationException; its four
 * constructors only forward to the base, the protected one rebuilding an instance from serialized
 * data.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
  [Serializable]
  public class CopyCtorDoesNotImplementDeepCopy : WELRORAApplicationException
  {
    public CopyCtorDoesNotImplementDeepCopy()
      : base()
    {
    }
    public CopyCtorDoesNotImplementDeepCopy(string message)
      : base(message)
    {
    }
    public CopyCtorDoesNotImplementDeepCopy(string message, Exception inner)
      : base(message,inner)
    {
    }
    protected CopyCtorDoesNotImplementDeepCopy(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
    }
  }
}
