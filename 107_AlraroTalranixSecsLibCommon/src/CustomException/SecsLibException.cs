/*
 * Serializable common base of ParsingException and SecsLibCommException; its constructors only
 * forward message and inner exception.
 */
using System;

namespace Alraro.Talranix.SecsLib.Common.CustomException
{
  [Serializable]
  public class SecsLibException : Exception
  {
    public SecsLibException() { }
    public SecsLibException(string message) : base(message) { }
    public SecsLibException(string message, Exception inner) : base(message, inner) { }
  }
}
