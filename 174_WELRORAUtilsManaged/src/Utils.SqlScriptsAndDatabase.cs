using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Runs an SQL script file in sqlcmd form on a server (a connection string, or just a data
        /// source such as ".\SQLEXPRESS", then with Windows authentication): the script's variables
        /// $(DatabaseDirectory) and $(DatabaseName) get the values given, and the batches between
        /// the GO lines run one after the other; the first failing batch throws.
        /// </summary>
        public static void ExecuteSqlScriptFromFile(string connectionString, string scriptPathName, string databaseDirectory, string databaseName)
        {
            var variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "DatabaseDirectory", databaseDirectory ?? string.Empty },
                { "DatabaseName", databaseName },
            };
            ExecuteSqlScript(connectionString, File.ReadAllText(scriptPathName), variables);
        }

        /// <summary>As the other overload, with the server's default folder for the database files.</summary>
        public static void ExecuteSqlScriptFromFile(string connectionString, string scriptPathName, string databaseName)
        {
            ExecuteSqlScriptFromFile(connectionString, scriptPathName, string.Empty, databaseName);
        }

        private static void ExecuteSqlScript(string connectionString, string script, IDictionary<string, string> variables)
        {
            if (!connectionString.Contains("="))
            {
                connectionString = new SqlConnectionStringBuilder { DataSource = connectionString, IntegratedSecurity = true }.ConnectionString;
            }
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                foreach (string batch in SqlScriptBatches(script, variables))
                {
                    using (var command = new SqlCommand(batch, connection) { CommandTimeout = 0 })
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// The batches of an sqlcmd script: split at the lines holding only GO, empty batches left
        /// out, each $(Name) replaced by the variable's value. A value inside [..] has its ']'
        /// doubled, inside '..' its quote doubled, so a value stays one name or one text. A
        /// variable without value throws, as sqlcmd does.
        /// </summary>
        public static List<string> SqlScriptBatches(string script, IDictionary<string, string> variables)
        {
            var batches = new List<string>();
            var batch = new StringBuilder();
            foreach (string line in script.Replace("\r\n", "\n").Split('\n'))
            {
                if (Regex.IsMatch(line, @"^\s*GO\s*$", RegexOptions.IgnoreCase))
                {
                    AddBatch(batches, batch);
                    continue;
                }
                batch.AppendLine(Regex.Replace(line, @"\$\((\w+)\)", match =>
                {
                    if (!variables.TryGetValue(match.Groups[1].Value, out string value) || value == null)
                    {
                        throw new WELRORAApplicationException($"The script variable '{match.Groups[1].Value}' has no value");
                    }
                    char before = match.Index > 0 ? line[match.Index - 1] : ' ';
                    return before == '[' ? value.Replace("]", "]]") : before == '\'' ? value.Replace("'", "''") : value;
                }));
            }
            AddBatch(batches, batch);
            return batches;
        }

        private static void AddBatch(List<string> batches, StringBuilder batch)
        {
            string text = batch.ToString();
            if (text.Trim().Length > 0)
            {
                batches.Add(text);
            }
            batch.Clear();
        }
        /// <summary>The number of files in the directory; 0 when it does not exist.</summary>
        public static int GetNrOfFiles(string directory)
        {
            return Directory.Exists(directory) ? Directory.GetFiles(directory).Length : 0;
        }

        /// <summary>
        /// Whether every file of the source directory is in the destination directory with the same
        /// size (a copy made by another process, e.g. an elevated backup).
        /// </summary>
        public static bool FilesHaveBeenCopied(string sourceDirectory, string destinationDirectory)
        {
            if (!Directory.Exists(sourceDirectory) || !Directory.Exists(destinationDirectory))
            {
                return false;
            }
            foreach (string source in Directory.GetFiles(sourceDirectory))
            {
                var copy = new FileInfo(Path.Combine(destinationDirectory, Path.GetFileName(source)));
                if (!copy.Exists || copy.Length != new FileInfo(source).Length)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The version of the database server: the full description (@@VERSION) or only the
        /// product version number.
        /// </summary>
        public static string GetDatabaseManagerVersion(string connectionString, bool fullDescription)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(fullDescription ? "SELECT @@VERSION" : "SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128))", connection))
            {
                connection.Open();
                return command.ExecuteScalar() as string;
            }
        }

        /// <summary>The file of the database's data (its .mdf) on the server; null when there is no such database.</summary>
        public static string GetDatabasePhysicalLocation(string connectionString, string databaseName)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("SELECT TOP 1 physical_name FROM sys.master_files WHERE database_id = DB_ID(@databaseName) AND type = 0", connection))
            {
                command.Parameters.AddWithValue("@databaseName", databaseName);
                connection.Open();
                return command.ExecuteScalar() as string;
            }
        }
    }
}
