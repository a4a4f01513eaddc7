using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Xunit;

namespace WELRORA.CondorSigma.Tests
{
    /// <summary>
    /// The plug-in folders the build lays out (MefPlugins.targets): the catalog loads each plug-in from its own
    /// folder, so every assembly it references that the framework does not hold lies beside it or beside the program.
    /// </summary>
    public class MefPluginLayoutTests
    {
        [Fact]
        public void EachLaidOutPluginFindsTheAssembliesItReferencesBesideItOrBesideTheProgram()
        {
            string programFolder = AppDomain.CurrentDomain.BaseDirectory;
            string framework = typeof(MefPluginLayoutTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(a => a.Key == "FrameworkReferenceAssemblies").Value;

            var missing = new List<string>();
            foreach (string plugin in new[] { "mef_fixed", "mef_optional" }
                .SelectMany(kind => Directory.EnumerateFiles(Path.Combine(programFolder, kind), "WELRORA.*.dll", SearchOption.AllDirectories)))
                using (var module = ModuleDefinition.ReadModule(plugin))
                    missing.AddRange(module.AssemblyReferences
                        .Where(reference => !new[] { Path.GetDirectoryName(plugin), programFolder, framework, Path.Combine(framework, "Facades") }
                            .Any(folder => File.Exists(Path.Combine(folder, reference.Name + ".dll")) || File.Exists(Path.Combine(folder, reference.Name + ".exe"))))
                        .Select(reference => plugin.Substring(programFolder.Length) + " -> " + reference.Name));

            Assert.Empty(missing);
        }
    }
}
