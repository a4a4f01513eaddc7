/*
 * An export variant whose SQL texts come from a settings XML file. The constructor loads the
 * settings, and the overrides pass the stored filename, first data and update texts to the static
 * helpers in SQLExportBase, which Export then runs in sequence.
 */
using System.Data.Common;
using System.Data.SqlClient;

namespace WELRORA.CondorSigmaExport
{
    public class SQLExport : SQLExportBase, IExport
    {
        CondorSigmaExportSettings condorSigmaExportSettings;

        public SQLExport(string connectionString, string directory, string pathToCondorSigmaExportSettings)
            : base(connectionString, directory)
        {
            // Loaded once at construction, so later edits to the file do not affect this instance.
            condorSigmaExportSettings = WELRORA.UtilsManaged.XmlUtils.SafeReadXmlFile<CondorSigmaExportSettings>(pathToCondorSigmaExportSettings);
        }

        override public System.Collections.Generic.List<string> GetFileNames(DbConnection dbConnection)
        {
            return (ExecuteQuery(dbConnection, condorSigmaExportSettings.runSQLFilenameString));
        }

        private System.Collections.Generic.List<string> GetFileHeaders(DbConnection dbConnection)
        {
            return (ExecuteQuery(dbConnection, condorSigmaExportSettings.runSQLFileheaderString));
        }

        override public System.Collections.Generic.List<string> GetBodies(DbConnection dbConnection)
        {
            return (ExecuteQuery(dbConnection, condorSigmaExportSettings.runSQLDataQuery1String));
        }

        override public void RunUpdateQuery(DbConnection dbConnection)
        {
            RunUpdateQuery(dbConnection, condorSigmaExportSettings.runSQLUpdateString);
        }

    }
}
