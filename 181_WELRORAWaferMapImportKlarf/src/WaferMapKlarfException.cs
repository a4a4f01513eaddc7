/*
 * Defines the exception type for Klarf wafer map errors, tagged with the Other and FileRelated
 * error categories. A subtype covers errors tied to using the sample center location.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;
namespace WELRORA.WaferMapImportKlarf
  {
  [Serializable]
  public class WaferMapKlarfException : WELRORAApplicationException
    {
    const ErrorCategory  errorCategory = ErrorCategory.Other | ErrorCategory.FileRelated;
    
    /// <summary>
    /// The base type's constructors are internal, so only this assembly can create it directly. The
    /// protected serialization constructor lets the type be deserialized.
    /// </summary>
    internal WaferMapKlarfException(string message)
      : base(message, errorCategory,1) { }

    internal WaferMapKlarfException(string message, Exception inner)
      : base(message, errorCategory, 1, inner) { }

    protected WaferMapKlarfException(SerializationInfo info, StreamingContext context)
      : base(info, context) { }
    }

  [Serializable]
  public class WaferMapKlarfErrorCausedByUsingSampleCenterLocationException : WaferMapKlarfException

    {
    public WaferMapKlarfErrorCausedByUsingSampleCenterLocationException(string message) : base(message)
      {

      }

    public WaferMapKlarfErrorCausedByUsingSampleCenterLocationException(string message, Exception inner)
      : base(message, inner)
      {

      }

    }
  }
