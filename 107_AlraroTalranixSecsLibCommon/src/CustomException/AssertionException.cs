/*
 * Serializable exception deriving straight from Exception, so a catch of SecsLibException does not
 * receive it.
 */
using System;

namespace Alraro.Talranix.SecsLib.Common.CustomException
{
  [Serializable]
  public class AssertionException : Exception
  {
    public AssertionException() { }
    public AssertionException(string message) : base(message) { }
    public AssertionException(string message, Exception inner) : base(message, inner) { }
  }
}
