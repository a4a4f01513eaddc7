using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using WELRORA.UtilsManaged;


[assembly: Guid("6d9d2121-5197-456f-aea5-18beda5d789c")]

[assembly: AssemblyProduct("LeadframeIndexer")]
[assembly: AssemblyCompany("WELRORA")]
[assembly: AssemblyCopyright("WELRORA")]

[assembly: AssemblyDescription("LeadframeIndexer")]

[assembly: AssemblyVersion("5.17.26194.1")]
[assembly: AssemblyInformationalVersion("5.17.26194.1")]
[assembly: AssemblyFileVersion("5.17.26194.1")]

[assembly: WELRORATargetFrameworkAttribute("v4.8")]
