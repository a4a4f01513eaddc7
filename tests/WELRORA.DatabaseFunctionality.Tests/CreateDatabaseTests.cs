using System.Data.SqlClient;
using System.IO;
using System.Threading;
using WELRORA.CondorSigma;
using WELRORA.Tests;
using WELRORA.UtilsManaged;
using Xunit;

namespace WELRORA.DatabaseFunctionality.Tests
{
    public class CreateDatabaseTests
    {
        /// <summary>The directories as the main program's MachineParameters gives them.</summary>
        private sealed class ProgramDirectories : IDatabaseFunctionalityParameters
        {
            public User CurrentUser => null;
            public bool FilterOnUserGroup => false;
            public bool FormSelectsMethod => false;
            public bool CompressMeasurementFiles => false;
            public string AutomationBarcodeParser => null;
            public string ResourceDir => Path.Combine(Utils.BaseDir, "Resources");
            public string ResultsDir => Path.Combine(Utils.BaseDir, "Results");
            public string ResultcodeImagesDir => Path.Combine(Utils.BaseDir, "ResultcodeImages");
            public string FiducialDir => Path.Combine(Utils.BaseDir, "Fiducials");
            public string AutomaticBackupsDir => Path.Combine(Utils.BaseDir, "AutomaticBackups");
        }

        /// <summary>
        /// The repository reads the creation script from its resource directory before it connects
        /// to the server (App.config: port 1 of this machine, where nothing listens): the failed
        /// connection, not a missing file, shows the script is where the build lays it out. The
        /// repository's interfaces name WPF types, which Mono cannot load.
        /// </summary>
        [WindowsOnlyFact]
        public void CreatingTheDatabaseRunsTheScriptTheBuildLaysOut()
        {
            var repository = CollectedDatabaseFunctions.GetInstance(null, null, new ProgramDirectories(), null, null);

            Assert.Throws<SqlException>(() => repository.CreateDatabase(Path.GetTempPath(), null, CancellationToken.None));
        }
    }
}
