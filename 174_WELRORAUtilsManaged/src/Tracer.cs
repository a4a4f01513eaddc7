namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The program's trace output, imported as "Trace" in place of System.Diagnostics.Trace
    /// (WELRORA.BaseClasses). No caller uses a member of it yet.
    /// </summary>
    public static class Tracer
    {
    }
}
