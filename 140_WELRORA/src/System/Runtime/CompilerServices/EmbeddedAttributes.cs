/*
 * Declares two internal attribute classes: one that may be applied once per module and takes an
 * integer in its constructor, and one empty marker attribute.
 */
using System;

#pragma warning disable 1591

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        public RefSafetyRulesAttribute(int e) { this.Version = e; }
    }
}

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
