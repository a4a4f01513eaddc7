/*
 * Serializable SecsLibException subtype with the three standard constructors, so a catch of
 * SecsLibException also receives it.
 */
using System;

namespace Alraro.Talranix.SecsLib.Common.CustomException
{
  [Serializable]
  public class ParsingException : SecsLibException
  {
    public ParsingException() { }
    public ParsingException(string message) : base(message) { }
    public ParsingException(string message, Exception inner) : base(message, inner) { }
  }
}
