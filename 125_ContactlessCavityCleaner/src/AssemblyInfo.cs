using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.

// Review the values of the assembly attributes
[assembly: AssemblyTitle("WELRORA.ContactlessCavityCleaner")]
[assembly: AssemblyVersion("5.17.26194.1")]
[assembly: AssemblyFileVersion("5.17.26194.1")]
[assembly: AssemblyProduct("WELRORA.ContactlessCavityCleaner")] 
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]
