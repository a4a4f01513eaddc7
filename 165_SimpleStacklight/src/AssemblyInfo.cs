using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime;

[assembly: AssemblyTitle("WELRORA.SimpleStacklight")]
[assembly: AssemblyDescription("Handles the stacklight.")] 

[assembly: ComVisibleAttribute(false)]
[assembly: CLSCompliant(false)]

//Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//

[assembly: AssemblyVersion("5.17.*")]
