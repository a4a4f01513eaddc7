[assembly: System.Reflection.AssemblyVersion("5.17.26194.1")]
