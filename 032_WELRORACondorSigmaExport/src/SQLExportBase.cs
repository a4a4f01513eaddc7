/*
 * Defines the export workflow that subclasses fill in. A subclass supplies the filename list, the
 * body list and the update statement. Export backs up the directory, writes or appends one body
 * per filename, runs the update and prunes old backups. The static ExecuteQuery flattens each
 * result row into one string, and the lists are paired by index, so a subclass's filename and body
 * queries must yield matching rows in the same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaExport
{
    /// <summary>
    /// Export the tests which have not been exported before.
    /// </summary>
    public abstract class SQLExportBase
    {
        /// <summary>
        /// Fixed at construction; Export opens a new SqlConnection from this string on every call.
        /// </summary>
        string connectionString;
        string directory;

        public abstract List<string> GetFileNames(DbConnection dbConnection);
        public abstract List<string> GetBodies(DbConnection dbConnection);
        public abstract void RunUpdateQuery(DbConnection dbConnection);

        protected SQLExportBase(string connectionString, string directory)
        {
            this.connectionString = connectionString;
            this.directory = directory;

        }

        /// <summary>
        /// Runs the statement as text on an already open connection; any exception propagates to
        /// the caller.
        /// </summary>
        public static void RunUpdateQuery(DbConnection dbConnection, string query)
        {
            DbCommand updateCommand = dbConnection.CreateCommand();
            updateCommand.CommandText = query;
            updateCommand.CommandType = CommandType.Text;
            updateCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Concatenates all columns of each row with no separator. For example, a row ('a', NULL,
        /// 'b') yields "ab", because DBNull converts to an empty string. Rows that come out empty
        /// are dropped, so the list can be shorter than the row count.
        /// </summary>
        public static List<string> ExecuteQuery(DbConnection dbConnection, string query)
        {
            DbCommand selectCommand = dbConnection.CreateCommand();
            selectCommand.CommandText = query;
            selectCommand.CommandType = CommandType.Text;

            using (DbDataReader dataReader = selectCommand.ExecuteReader())
            {
                List<string> listOfStrings = new List<string>();

                while (dataReader.Read())
                {
                    IDataRecord idataRecord = dataReader as IDataRecord;
                    if (idataRecord != null)
                    {
                        string resultLine = String.Empty;
                        for (int i = 0; i < dataReader.FieldCount; ++i)
                        {
                            resultLine += idataRecord[i].ToString();
                        }
                        if (!String.IsNullOrEmpty(resultLine))
                        {
                            listOfStrings.Add(resultLine);
                        }
                    }
                }
                return (listOfStrings);
            }
        }

        /// <summary>
        /// Each step runs only if the previous one did not throw. Any exception skips the remaining
        /// steps and is reported through Utils.HandleException, so a failed file write leaves the
        /// database without the update and the backups undeleted.
        /// </summary>
        public void Export()
        {
            try
            {
                string backupcontentsfilesExtension = ".bk";
                // The same extension is later used as the file pattern for DeleteOutDatedFiles,
                // with 14 as its age argument.
                WELRORA.UtilsManaged.Utils.MakeBackupOfExistingFiles(directory, backupcontentsfilesExtension);

                using (SqlConnection sqlconnection = new SqlConnection(this.connectionString))
                {
                    sqlconnection.Open();

                    // create new export files
                    WriteNewFiles(sqlconnection, directory);

                    //perform an update on the database
                    this.RunUpdateQuery(sqlconnection);

                    // delete old files:
                    Utils.DeleteOutDatedFiles(directory, String.Format("*{0}", backupcontentsfilesExtension), 14);
                }

            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
        }

        /// <summary>
        /// Gets lists with file names and file contents and writes them to the export files
        /// </summary>
        /// <param name="dbConnection"></param>
        /// <param name="directory"></param>
        protected void WriteNewFiles(DbConnection dbConnection, string directory)
        {
            List<string> listfilenamestring = GetFileNames(dbConnection);
            List<string> listdata1string = GetBodies(dbConnection);

            // With equal counts, body i goes to filename i, appended if the file already exists.
            // For example, names a, a, b with three bodies put two bodies in a and one in b.
            if (listfilenamestring.Count == listdata1string.Count)
            {
                for (int i = 0; i < listfilenamestring.Count; i++)
                {
                    string filename = Path.Combine(directory, listfilenamestring[i]);
                    if (!File.Exists(filename))
                    {
                        using (StreamWriter sw = File.CreateText(filename))
                        {
                            sw.Write(listdata1string[i]);
                        }
                    }
                    else
                    {
                        using (StreamWriter sw = File.AppendText(filename))
                        {
                            sw.Write(listdata1string[i]);
                        }
                    }
                }
            }
            else
            {
                // On a count mismatch, all bodies are appended to the file named by the first
                // filename entry.
                Trace.WriteLine(String.Format("{0}: {1} filenames, {2} bodies", Utils45.GetNameOfCallingFunction(), listfilenamestring.Count, listdata1string.Count));
                // With an empty filename list this index throws, and the exception reaches
                // Export's catch before the update runs.
                using (StreamWriter sw = File.AppendText(Path.Combine(directory, listfilenamestring[0])))
                {
                    foreach (string s in listdata1string)
                    {
                        sw.Write(s);
                    }
                    sw.Close();
                }
            }

        }
    }
}
