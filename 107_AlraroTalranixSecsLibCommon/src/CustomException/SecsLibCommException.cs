/*
 * Serializable SecsLibException subtype that only forwards message and inner exception, so a catch
 * of SecsLibException also receives it.
 */
using System;

namespace Alraro.Talranix.SecsLib.Common.CustomException
{
  [Serializable]
  public class SecsLibCommException : SecsLibException
  {
    public SecsLibCommException() { }
    public SecsLibCommException(string message) : base(message) { }
    public SecsLibCommException(string message, Exception inner) : base(message, inner) { }
  }
}
