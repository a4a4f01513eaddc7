/*
 * Declares an access level enum whose last two members alias the first two, and a property-only
 * attribute pairing an ID string with an access level.
 */
using System;

namespace Alraro.Talranix.SecsLib.Common.CustomAttributes
{
  public enum Access
  {
    ReadOnly,
    ReadWrite,
    Read = ReadOnly,
    RW = ReadWrite
  }

  [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
  public class AttributeDefinitionAttribute : Attribute
  {
    public string AttributeID { get; set; }
    public Access Access { get; set; }
  }
}
