/*
 * Holds the export configuration and runs the query-driven export that it describes. The
 * configuration covers the connection string, the timer interval, five SQL texts, the export
 * directory and two flags. PerformExport(SqlConnection) passes the stored texts to a string
 * overload. That overload runs the filename, data and header queries and hands the resulting lists
 * to a list overload, which writes or appends one file per row and then runs the update statement.
 * Rows are paired purely by index, so the filename query and the first data query must return the
 * same number of rows in the same order. The settings round-trip through ReadXml and WriteXml as
 * one child element per property.
 */
using System;
using System.Collections.Generic;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Globalization;

namespace WELRORA.CondorSigmaExport
{
    /// <summary>
    /// Inherits property-change notification, but only exportDirectory raises it; the
    /// auto-properties change silently.
    /// </summary>
    public class CondorSigmaExportSettings : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {
        /// <summary>
        /// The default uses a local SQL Express instance with integrated security; ReadXml replaces
        /// it when the settings file has a connectionString element.
        /// </summary>
        public string connectionString { get; set; } = @"Server=(local)\SQLEXPRESS;Integrated Security=True;Database=SPCDatabase"; // initialize default
        /// <summary>
        /// Parsed with Int32.Parse in ReadXml, so a non-numeric element throws FormatException and
        /// aborts the read.
        /// </summary>
        public int exportTimer { get; set; } = 5000; // initialize default
        /// <summary>
        /// Main data query: each row's columns are concatenated by SQLExportBase.ExecuteQuery into
        /// one string, and row i becomes the content for filename i.
        /// </summary>
        public string runSQLDataQuery1String { get; set; }
        /// <summary>
        /// Optional second data query: its row i is appended to file i only if that file already
        /// exists.
        /// </summary>
        public string runSQLDataQuery2String { get; set; }
        /// <summary>
        /// Gives one filename per row; when OneSamplePerFile is set, the first 16 characters of
        /// each name are a grouping prefix that is stripped before use.
        /// </summary>
        public string runSQLFilenameString { get; set; }
        /// <summary>
        /// Optional header query: row i starts a new file i, or overwrites the leading lines of an
        /// existing file i.
        /// </summary>
        public string runSQLFileheaderString { get; set; }
        /// <summary>
        /// Executed once, as plain text, only after both data phases of PerformExport succeed.
        /// </summary>
        public string runSQLUpdateString { get; set; }
        private string _exportDirectory;
        public string exportDirectory
        {
            get
            {
                return _exportDirectory;
            }
            set
            {
                // Compares first so PropertyChanged fires only on a real change; the constructor's
                // default assignment also raises it.
                if (_exportDirectory != value)
                {
                    _exportDirectory = value;
                    OnPropertyChanged("exportDirectory");
                }
            }
        }
        public bool autoStart { get; set; }
        /// <summary>
        /// When true, consecutive rows that share a 16-character name prefix go into one file that
        /// is deleted and restarted whenever the prefix changes.
        /// </summary>
        public bool OneSamplePerFile { get; set; }
       
        /// <summary>
        /// Subfolder names under Utils.BaseDir for the settings, the logs and the default export
        /// target.
        /// </summary>
        private const string exportSettingsDir = "ExportSettings";
        private const string exportLogsDir = "Logs";
        private const string exportDir = "Export";
        private string _logDir;
        private string _exportSettingsDir;

        /// <summary>
        /// Empty strings rather than null mean CheckQueries and PerformExport see unset queries as
        /// absent.
        /// </summary>
        public CondorSigmaExportSettings()
        {
            runSQLDataQuery1String = "";
            runSQLDataQuery2String = "";
            runSQLFilenameString = "";
            runSQLFileheaderString = "";
            runSQLUpdateString = "";

            string baseDir = Utils.BaseDir;
            _logDir = Path.Combine(baseDir, CondorSigmaExportSettings.exportLogsDir);
            _exportSettingsDir = Path.Combine(baseDir, CondorSigmaExportSettings.exportSettingsDir);
            exportDirectory = Path.Combine(baseDir, CondorSigmaExportSettings.exportDir);

            // Creates the base, log, settings and default export folders up front; a directory
            // loaded later by ReadXml is not created by this class.
            Utils.CreateDirectories(new string[] { baseDir, _logDir, _exportSettingsDir, exportDirectory });
        }

        /// <summary>
        /// Builds the settings XML path under the settings folder; no file is read here.
        /// </summary>
        public string SettingsFileName()
        {
            return (Path.Combine(_exportSettingsDir, "CondorSigmaExportSettings.xml"));
        }

        /// <summary>
        /// Returns true only when at least one data query and both the filename and update queries
        /// are non-empty; the header query is optional. Example: data1 and filename set but update
        /// empty gives false.
        /// </summary>
        public bool CheckQueries()
        {
            if (!String.IsNullOrEmpty(runSQLDataQuery1String) || !String.IsNullOrEmpty(runSQLDataQuery2String))
            {
                if (!String.IsNullOrEmpty(runSQLFilenameString) && !String.IsNullOrEmpty(runSQLUpdateString))
                {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Public entry point, which passes the five stored SQL texts on; the caller owns the
        /// connection and must already have opened it for the queries to run.
        /// </summary>
        public bool PerformExport(SqlConnection sqlconnection)
        {
            return (PerformExport(sqlconnection, runSQLDataQuery1String, runSQLDataQuery2String, runSQLFilenameString, runSQLFileheaderString, runSQLUpdateString));
        }

        /// <summary>
        /// Runs the filename query unconditionally, and the data and header queries only when their
        /// texts are non-empty. Each Run helper returns null after reporting an exception, so the
        /// next overload cannot tell a failed query from a skipped one.
        /// </summary>
        private bool PerformExport(
            SqlConnection sqlconnection,
            string sqldata1,//Select query part
            string sqldata2,//Select query part
            string sqlfilename,//Definition of the export file name
            string sqlfilehead,//Definition of the file header
            string sqlupdate)
        {
            // Runs even when the text is empty; a null result makes the next overload return true
            // with no files written and no update.
            List<string> listfilenamestring = RunSQLFileName(sqlconnection, sqlfilename);
            List<string> listfileheadstring = null;
            List<string> listdata1string = null;
            List<string> listdata2string = null;
            if (!String.IsNullOrEmpty(sqldata1))
            {
                listdata1string = RunSQLData(sqlconnection, sqldata1);
            }

            if (!String.IsNullOrEmpty(sqldata2))
            {
                listdata2string = RunSQLData(sqlconnection, sqldata2);
            }

            if (!String.IsNullOrEmpty(sqlfilehead))
            {
                listfileheadstring = RunSQLFileHead(sqlconnection, sqlfilehead);
            }

            return PerformExport(sqlconnection, listfilenamestring, listfileheadstring, listdata1string, listdata2string, sqlupdate);
        }

        /// <summary>
        /// Gets lists with file contents and runs the Update query
        /// </summary>
        /// <param name="sqlconnection"></param>
        /// <param name="sqlupdate"></param>
        /// <param name="listfilenamestring"></param>
        /// <param name="listdata1string"></param>
        /// <param name="listfileheadstring"></param>
        /// <param name="listdata2string"></param>
        /// <returns></returns>
        private bool PerformExport(
           SqlConnection sqlconnection,
           List<string> listfilenamestring,
           List<string> listfileheadstring,
           List<string> listdata1string,
           List<string> listdata2string,
           string sqlupdate)
        {
            // A local copy of the property, read once so that both loops use the same value.
            bool OneSamplePerFile = this.OneSamplePerFile;

            string previousFileName = null;
            Boolean isNewFileName = false;

            //listfileheadstring is optional, can be null

            if (listdata1string == null)
            {
                return true; //there are no files to output
            }

            if (listfilenamestring == null)
            {
                return true; //there are no files to output
            }

            //Check number of File contents == number of filenames
            if (listdata1string.Count != listfilenamestring.Count)
            {
                // Returns false without writing anything or running the update, for example with 3
                // filenames and 4 data rows. Rows that ExecuteQuery drops because they concatenate
                // to an empty string also shift these counts.
                return false;
            }

            // Set only after every row of the first loop has been written; any exception leaves it
            // false, and then the update is skipped.
            Boolean exportfile1succeeded = false;
            try
            {
                // Data row i goes to filename i; the header at index i is used only if the header
                // list is long enough to have it.
                for (int i = 0; i < listdata1string.Count; i++)
                {
                    try
                    {
                        string filename = listfilenamestring[i];
                        string filenameFullPath = null;

                        // 1 sample per file
                        if (OneSamplePerFile)
                        {
                            isNewFileName = false;
                            // A name shorter than 16 characters throws ArgumentOutOfRangeException
                            // here, which the inner catch traces and rethrows.
                            string fileNameNew = filename.Substring(0, 16);
                            // A file is restarted only when the prefix differs from the previous
                            // row's prefix. Example: rows with prefixes P, P, Q that all name
                            // a.txt. Row 1 deletes any existing a.txt and creates it afresh with
                            // its header. Row 2 appends to it. Row 3 deletes a.txt and recreates
                            // it.
                            if (previousFileName == null)
                            {
                                isNewFileName = true;
                            }
                            else if (previousFileName != fileNameNew)
                            {
                                isNewFileName = true;
                            }
                            previousFileName = fileNameNew; // need for next check
                            // With the prefix removed, only the remaining characters name the file
                            // in the export directory.
                            filename = filename.Substring(16);

                            // filename is sampleNr__filename (16 characters)
                            filenameFullPath = Path.Combine(exportDirectory, filename);

                            //if previous store file with same sample has been found, remove and overwrite file
                            if (File.Exists(filenameFullPath) & isNewFileName)
                            {
                                Trace.WriteLine("Delete previous samples file name");
                                File.Delete(filenameFullPath);
                            }
                        }
                        else
                        {
                            // filename without sampleNr is used
                            filenameFullPath = Path.Combine(exportDirectory, filename);
                        }

                        string dataString = listdata1string[i];
                        Trace.WriteLine("filename : " + filenameFullPath);
                        Trace.WriteLine("export: " + dataString);

                        // Appending to existing files is what lets several rows with the same
                        // filename build up one file across rows and across runs.
                        if (File.Exists(filenameFullPath))
                        {
                            if ((listfileheadstring != null) && (i < listfileheadstring.Count))
                            {
                                // Rewrites the existing file's leading lines with this row's
                                // header before appending, so the header at the top matches the
                                // latest one.
                                VerifyHeader(filenameFullPath, listfileheadstring[i]);
                                // Do not read header into dataString as it will then be used in both file cases
                                // Do not worry about overwriting header when second file is written. Perfect if this overwrites since headers are the same.
                            }
                            using (StreamWriter sw = File.AppendText(filenameFullPath))
                            {
                                sw.Write(dataString);
                                sw.Close();
                            }
                        }
                        else
                        {
                            // The file does not exist yet, so it is created with this index's
                            // header, if there is one, followed by the data.
                            using (StreamWriter sw = File.CreateText(filenameFullPath))
                            {
                                if ((listfileheadstring != null) && (i < listfileheadstring.Count))
                                {
                                    Trace.WriteLine("header: " + listfileheadstring[i]);
                                    sw.Write(listfileheadstring[i]);
                                }
                                sw.Write(dataString);
                                sw.Close();
                            }
                        }
                    }
                    catch (ArgumentException e)
                    {
                        // Traces the inputs that failed and rethrows, so the outer catch marks the
                        // first phase failed and the remaining rows are not written.
                        Trace.WriteLine(String.Format("Path.Combine('{0}', '{1}'): {2}", exportDirectory, listfilenamestring[i], e.Message));
                        throw;
                    }
                }

                exportfile1succeeded = true;

            }
            catch (Exception e)
            {
                // Reports the exception through Utils.HandleException and continues; the method
                // still returns true at the end.
                Utils.HandleException(e, false);
            }

            //Two exports;
            Boolean exportfile2succeeded = true;
            // With no second data list this phase counts as succeeded, so the first phase alone
            // decides whether the update runs.
            if (listdata2string != null)
            {
                exportfile2succeeded = false; //default; in the try section, we set this to TRUE.
                try
                {
                    // Indexes the filename list with this list's index, so a second list longer
                    // than the filename list throws and marks this phase failed.
                    for (int i = 0; i < listdata2string.Count; i++)
                    {
                        // Uses the same name transform as the first loop but never deletes or
                        // creates a file, so this data always lands after the first list's rows.
                        string filename = Path.Combine(exportDirectory, OneSamplePerFile ? listfilenamestring[i].Substring(16) : listfilenamestring[i]);
                        string dataString = listdata2string[i];
                        Trace.WriteLine("filename : " + filename);
                        Trace.WriteLine("export: " + dataString);

                        //if the file exists, append a new measurement to it.
                        //if no 1st file found, do not create 2nd file!!!
                        if (File.Exists(filename))
                        {
                            using (StreamWriter sw = File.AppendText(filename))
                            {
                                sw.Write(dataString);
                                sw.Close();
                            }
                        }
                    }

                    exportfile2succeeded = true;
                }
                catch (Exception e)
                {
                    Utils.HandleException(e, false);
                }
            }

            //Update the export column in the database, only when BOTH exports succeeded.
            if ((exportfile1succeeded == true) && (exportfile2succeeded == true))
            {
                // The boolean result is not checked; the method returns true whether the update
                // ran, failed or was skipped.
                RunSQLUpdate(sqlconnection, sqlupdate);
            }

            return true;
        }

        private void VerifyHeader(string fileName, string fileHeader)
        {
            // create a temporary file
            string tempFile = Path.Combine(exportDirectory, "header.tmp");
            // A leftover header.tmp in the export directory is removed before it is written again.
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }
            using(StreamWriter sw = File.CreateText(tempFile))
            {
                sw.Write(fileHeader);
                sw.Close();
            };

            string[] linesHeader;
            string[] linesFile;

            linesHeader = File.ReadAllLines(tempFile);
            linesFile = File.ReadAllLines(fileName);

            // Replave lines corresponding to lines in Header
            for(int i = 0; i < linesHeader.Length; i++)
            {
                if(i < linesFile.Length)
                {
                    linesFile[i] = linesHeader[i];
                }
            }

            // WriteAllLines ends every line with a newline, including the last, so data appended
            // afterwards starts on a fresh line.
            File.WriteAllLines(fileName, linesFile);

            File.Delete(tempFile); //Clean up

        }

        /// <summary>
        /// Returns the query's row strings, or null after reporting an exception; PerformExport
        /// treats a null data list as nothing to export.
        /// </summary>
        public List<string> RunSQLData(SqlConnection sqlconnection, string sqlselect)
        {
            try
            {
                return(SQLExportBase.ExecuteQuery(sqlconnection, sqlselect));
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
            return (null);
        }

        /// <summary>
        /// Returns the filename rows, or null after reporting an exception.
        /// </summary>
        public List<string> RunSQLFileName(SqlConnection sqlconnection, string sqlfilename)
        {
            try
            {
                return(SQLExportBase.ExecuteQuery(sqlconnection, sqlfilename));
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
            return (null);

        }

        /// <summary>
        /// Returns the header rows, or null after reporting an exception; a null header list means
        /// files are written without headers.
        /// </summary>
        private List<string> RunSQLFileHead(SqlConnection sqlconnection, string sqlfileheader)
        {
            try
            {
                return(SQLExportBase.ExecuteQuery(sqlconnection, sqlfileheader));
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
            return (null);
        }

        /// <summary>
        /// Runs the text as a non-query on the caller's open connection; it returns true on
        /// success, or false after reporting an exception.
        /// </summary>
        public bool RunSQLUpdate(SqlConnection sqlconnection, string sqlupdate)
        {
            try
            {
                SqlCommand updateCommand = sqlconnection.CreateCommand();
                updateCommand.CommandText = sqlupdate;
                updateCommand.CommandType = CommandType.Text;
                updateCommand.ExecuteNonQuery();

                return true;
            }
            catch (Exception e)
            {
                Utils.HandleException(e, false);
            }
            return false;
        }


        #region IXmlSerializable Members

        /// <summary>
        /// Returns null, meaning no schema is supplied for this type.
        /// </summary>
        public XmlSchema GetSchema()
        {
            // XSD to be generated automatically from class.
            return null;
        }

        /// <summary>
        /// Reads nodes until the end element named GenericRootElementName. Each known element's
        /// text replaces its property, unknown elements are ignored, and properties with no element
        /// keep their constructor defaults. Int32.Parse and Boolean.Parse throw FormatException on
        /// malformed text, which ends the read.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "connectionString":
                                connectionString = reader.ReadString();
                                break;
                            case "runSQLDataQuery1String":
                                runSQLDataQuery1String = reader.ReadString();
                                break;
                            case "runSQLDataQuery2String":
                                runSQLDataQuery2String = reader.ReadString();
                                break;
                            case "runSQLFilenameString":
                                runSQLFilenameString = reader.ReadString();
                                break;
                            case "runSQLFileheaderString":
                                runSQLFileheaderString = reader.ReadString();
                                break;
                            case "runSQLUpdateString":
                                runSQLUpdateString = reader.ReadString();
                                break;
                            case "exportDirectory":
                                // Goes through the property setter, so it raises PropertyChanged;
                                // the directory itself is not created here.
                                exportDirectory = reader.ReadString();
                                break;
                            case "exportTimer":
                                exportTimer = Int32.Parse(reader.ReadString());
                                break;
                            case "autoStart":
                                autoStart = Boolean.Parse(reader.ReadString());
                                break;
                            case "OneSamplePerFile":
                                OneSamplePerFile = Boolean.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // End of object reading
                        if (reader.Name == CondorSigmaExportSettings.GenericRootElementName) { return; }
                        break;
                }
            }
        }

        /// <summary>
        /// Equals the element name WriteXml emits for this class via GetType().Name, which is how
        /// ReadXml recognises where the object ends.
        /// </summary>
        public const string GenericRootElementName = "CondorSigmaExportSettings";

        /// <summary>
        /// Wraps all properties in one element named after the runtime type. The booleans are
        /// written with the invariant culture, so Boolean.Parse in ReadXml reads back "True" or
        /// "False".
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // some extra nesting for clarity:
            writer.WriteStartElement(this.GetType().Name); // to identify/recognize the settings object
            {
                writer.WriteElementString("connectionString", connectionString);
                writer.WriteElementString("runSQLDataQuery1String", runSQLDataQuery1String);
                writer.WriteElementString("runSQLDataQuery2String", runSQLDataQuery2String);
                writer.WriteElementString("runSQLFilenameString", runSQLFilenameString);
                writer.WriteElementString("runSQLFileheaderString", runSQLFileheaderString);
                writer.WriteElementString("runSQLUpdateString", runSQLUpdateString);
                writer.WriteElementString("exportDirectory", exportDirectory);
                writer.WriteElementString("exportTimer", exportTimer.ToString());
                writer.WriteElementString("autoStart", autoStart.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("OneSamplePerFile", OneSamplePerFile.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteEndElement();
        }
        #endregion // IXmlSerializable Members


    }
}
