/*
 * Packs an automation script and its related database entities into a zip archive, and reads such
 * an archive back. AutomationHelper.Export serializes the helper with XmlSerializer to a temporary
 * XML file beside the target, zips that file together with any files gathered from the fiducials,
 * then deletes the XML file. Import extracts an archive into a temporary folder, deserializes the
 * helper file and deletes the folder. With CDATA export on, the automation and its methods are
 * written through the MACR_Automations_XML and METH_Methods_XML mirrors, whose byte blobs travel
 * as UTF-8 text in CDATA sections; Import turns them back into entities. Both directions share one
 * static XmlSerializer.
 */
namespace WELRORA.DatabaseFunctionality {
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Core;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Xml;
    using System.Xml.Serialization;

    using WELRORA.SPCDatabase;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    #endregion

    /// <summary>
    /// Serializable mirror of a MACR_Automations entity with the same scalar values and EntityKey,
    /// but with the three byte blobs held as CDATA text; the converting constructor and
    /// ToAutomationScript copy every field, one in each direction.
    /// </summary>
    [Serializable]
    public class MACR_Automations_XML {
        #region Fields & Properties 

        public EntityKey EntityKey { get; set; }

        public string MACR_ApplicationName { get; set; }

        public string MACR_AutomationName { get; set; }

        public int MACR_AutomationNr { get; set; }

        public bool MACR_Continuous { get; set; }

        /// <summary>
        /// Speeds and the automation body are held as text: BytesToCData decodes the entity's bytes
        /// as UTF-8 and CDataToBytes encodes them back, so a round trip gives the same bytes only
        /// when the blob is valid UTF-8.
        /// </summary>
        public XmlCDataSection MACR_MaxSpeed { get; set; }

        public XmlCDataSection MACR_LowSpeed { get; set; }

        public double MACR_SaveZHeight { get; set; }

        public XmlCDataSection MACR_Automation { get; set; }

        #endregion

        #region Constructors 

        /// <summary>
        /// Leaves all three CDATA properties null, so ToAutomationScript works only on an instance
        /// that deserialization has filled.
        /// </summary>
        public MACR_Automations_XML() {
            /*for XML-serialization*/
        }

        /// <summary>
        /// Copies the entity field by field; MACR_MaxSpeed, MACR_LowSpeed and MACR_Automation must
        /// each be non-null, because Encoding.UTF8.GetString throws on a null array.
        /// </summary>
        public MACR_Automations_XML(MACR_Automations automation) {
            this.EntityKey = automation.EntityKey;
            this.MACR_ApplicationName = automation.MACR_ApplicationName;
            this.MACR_AutomationName = automation.MACR_AutomationName;
            this.MACR_AutomationNr = automation.MACR_AutomationNr;
            this.MACR_Continuous = automation.MACR_Continuous;
            this.MACR_MaxSpeed = this.BytesToCData(automation.MACR_MaxSpeed);
            this.MACR_LowSpeed = this.BytesToCData(automation.MACR_LowSpeed);
            this.MACR_SaveZHeight = automation.MACR_SaveZHeight;
            this.MACR_Automation = this.BytesToCData(automation.MACR_Automation);
        }

        #endregion

        #region MXL slimming

        /// <summary>
        /// Builds a fresh entity from the deserialized mirror, keeping the exported EntityKey and
        /// re-encoding each CDATA text to bytes.
        /// </summary>
        public MACR_Automations ToAutomationScript() {
            MACR_Automations automation = new MACR_Automations();
            automation.EntityKey = this.EntityKey;
            automation.MACR_ApplicationName = this.MACR_ApplicationName;
            automation.MACR_AutomationName = this.MACR_AutomationName;
            automation.MACR_AutomationNr = this.MACR_AutomationNr;
            automation.MACR_Continuous = this.MACR_Continuous;
            automation.MACR_MaxSpeed = this.CDataToBytes(this.MACR_MaxSpeed);
            automation.MACR_LowSpeed = this.CDataToBytes(this.MACR_LowSpeed);
            automation.MACR_SaveZHeight = this.MACR_SaveZHeight;
            automation.MACR_Automation = this.CDataToBytes(this.MACR_Automation);
            return automation;
        }

        #endregion

        #region Mehods 

        /// <summary>
        /// Decodes the blob as UTF-8 and wraps the text in a CDATA node created by a throwaway
        /// XmlDocument; the node only holds the value, and the document is not kept.
        /// </summary>
        private XmlCDataSection BytesToCData(byte[] bytes) {
            string xmlString = Encoding.UTF8.GetString(bytes);
            return new XmlDocument().CreateCDataSection(xmlString);
        }


        /// <summary>
        /// Reads the node's Data text and encodes it as UTF-8; a null node throws a
        /// NullReferenceException.
        /// </summary>
        private byte[] CDataToBytes(XmlCDataSection cData) {
            return Encoding.UTF8.GetBytes(cData.Data);
        }

        #endregion
    }

    /// <summary>
    /// Serializable mirror of METH_Methods with the same scalar and nullable values; only the
    /// METH_MethodObject blob changes form, carried as CDATA text in METH_MethodObjectXml and
    /// turned back into bytes by ToMethod.
    /// </summary>
    [Serializable]
    public class METH_Methods_XML {
        #region Fields & Properties 

        public EntityKey EntityKey { get; set; }

        public int METH_MethodNr { get; set; }

        public string METH_MethodName { get; set; }

        public string METH_MethodType { get; set; }

        public bool METH_Destructive { get; set; }

        public int? METH_ResultcodeGroupNr { get; set; }

        public bool METH_AutoResultcode { get; set; }

        public long? METH_ResultcodeIndex { get; set; }

        public int? METH_CreationDate { get; set; }

        public int? METH_CreationTime { get; set; }

        public int? METH_ModificationDate { get; set; }

        public int? METH_ModificationTime { get; set; }

        public int? METH_UserHistoryNr { get; set; }

        public XmlCDataSection METH_MethodObjectXml { get; set; }

        public double? METH_SensorMaxForceRange { get; set; }

        public bool METH_AutomationMethods { get; set; }

        public int METH_FormNr { get; set; }

        public int METH_MethodOrderNr { get; set; }

        #endregion

        #region Constructors

        public METH_Methods_XML() {
            /*for XML-serialization*/
        }

        /// <summary>
        /// Copies every field of the entity; METH_MethodObject must be non-null for BytesToCData,
        /// while nullable values such as METH_ResultcodeGroupNr pass through as null.
        /// </summary>
        public METH_Methods_XML(METH_Methods method) {
            this.EntityKey = method.EntityKey;
            this.METH_MethodNr = method.METH_MethodNr;
            this.METH_MethodName = method.METH_MethodName;
            this.METH_MethodType = method.METH_MethodType;
            this.METH_Destructive = method.METH_Destructive;
            this.METH_ResultcodeGroupNr = method.METH_ResultcodeGroupNr;
            this.METH_AutoResultcode = method.METH_AutoResultcode;
            this.METH_ResultcodeIndex = method.METH_ResultcodeIndex;
            this.METH_CreationDate = method.METH_CreationDate;
            this.METH_CreationTime = method.METH_CreationTime;
            this.METH_ModificationDate = method.METH_ModificationDate;
            this.METH_ModificationTime = method.METH_ModificationTime;
            this.METH_UserHistoryNr = method.METH_UserHistoryNr;
            this.METH_MethodObjectXml = this.BytesToCData(method.METH_MethodObject);
            this.METH_SensorMaxForceRange = method.METH_SensorMaxForceRange;
            this.METH_AutomationMethods = method.METH_AutomationMethods;
            this.METH_FormNr = method.METH_FormNr;
            this.METH_MethodOrderNr = method.METH_MethodOrderNr;
        }

        #endregion

        #region MXL slimming

        /// <summary>
        /// Reverse of the converting constructor, used by Import for each entry of
        /// AssociatedMethodsXml; a METH_Methods field that is not copied here, in the constructor
        /// and as a property is lost on a CDATA export.
        /// </summary>
        public METH_Methods ToMethod() {
            METH_Methods method = new METH_Methods();
            method.EntityKey = this.EntityKey;
            method.METH_MethodNr = this.METH_MethodNr;
            method.METH_MethodName = this.METH_MethodName;
            method.METH_MethodType = this.METH_MethodType;
            method.METH_Destructive = this.METH_Destructive;
            method.METH_ResultcodeGroupNr = this.METH_ResultcodeGroupNr;
            method.METH_AutoResultcode = this.METH_AutoResultcode;
            method.METH_ResultcodeIndex = this.METH_ResultcodeIndex;
            method.METH_CreationDate = this.METH_CreationDate;
            method.METH_CreationTime = this.METH_CreationTime;
            method.METH_ModificationDate = this.METH_ModificationDate;
            method.METH_ModificationTime = this.METH_ModificationTime;
            method.METH_UserHistoryNr = this.METH_UserHistoryNr;
            method.METH_MethodObject = this.CDataToBytes(this.METH_MethodObjectXml);
            method.METH_SensorMaxForceRange = this.METH_SensorMaxForceRange;
            method.METH_AutomationMethods = this.METH_AutomationMethods;
            method.METH_FormNr = this.METH_FormNr;
            method.METH_MethodOrderNr = this.METH_MethodOrderNr;

            return method;
        }

        #endregion

        #region Mehods 

        /// <summary>
        /// Same UTF-8 decoding as in MACR_Automations_XML, so bytes that are not valid UTF-8 do not
        /// survive the round trip unchanged.
        /// </summary>
        private XmlCDataSection BytesToCData(byte[] bytes) {
            string xmlString = Encoding.UTF8.GetString(bytes);
            return new XmlDocument().CreateCDataSection(xmlString);
        }


        private byte[] CDataToBytes(XmlCDataSection cData) {
            return Encoding.UTF8.GetBytes(cData.Data);
        }

        #endregion
    }

    /// <summary>
    /// The public fields form the content of the helper XML; Export works on an instance the caller
    /// has filled, and Import returns a new one built from an archive.
    /// </summary>
    [Serializable]
    public class AutomationHelper {
        // there was a defect in automation export that used in combination with certain fiducial topologies caused a data-loss...
        // so there for zips before 2019-03-04 the extension was distinct and clearly different from recent date exports
        public static readonly string extensionAutomationScriptLegacy = ".automationScript.zip";
        // normal export of date >= 2019-03-04
        public static readonly string extensionAutomationScript = ".autom";

        //called AutomationScript in XML
        public MACR_Automations AutomationScript;
        //based on AutomationScript
        public MACR_Automations_XML AutomationScriptXml;
        //mandatory
        public List<MACR_SampleDefinitions> SampleDefinitions;
        //optional 
        public List<MACR_Patterns> Patterns;
        //optional
        public List<MACR_PatternEntries> PatternEntries;
        //optional
        public List<MACR_Fiducial> Fiducials;
        //optional
        public List<MACR_FiducialEntries> FiducialEntries;
        //optional
        public List<MACR_AutomationEntries> AutomationEntries;
        //optional
        public List<METH_Methods> AssociatedMethods;
        //based on AssociatedMethods
        public List<METH_Methods_XML> AssociatedMethodsXml;

        /// <summary>
        /// Created on first use by Export (from this.GetType()) or by Import (from
        /// typeof(AutomationHelper)) and reused by both afterwards.
        /// </summary>
        private static XmlSerializer serializer;
        /// <summary>
        /// Extension of the temporary helper XML; Export writes the file next to the archive path,
        /// and Unpack looks for a file ending in it.
        /// </summary>
        private const string extensionAutomationHelper = ".AutomationHelper.xml";


        /// <summary>
        /// Returns the helper XML text as written to disk. The original AutomationScript and
        /// AssociatedMethods are saved first, replaced by their mirrors in CDATA mode, and put back
        /// right after serialization.
        /// </summary>
        public string Export(string pathNameExportedScript, string comment, string fiducialDir, bool exportEmbeddedXmlInCData) {
            //store the probably huge automations
            MACR_Automations storedAutomation = this.AutomationScript;
            List<METH_Methods> storedAssociatedMethods = this.AssociatedMethods;
            //pack as XML-CDATA because the huge text-automations cannot be serialized with standard XML-serializer to a file
            if (exportEmbeddedXmlInCData) {
                // In CDATA mode the entity fields are nulled so that XmlSerializer writes only the
                // slim mirrors; a null AssociatedMethods gives a null AssociatedMethodsXml through
                // the ?. operator.
                this.AutomationScriptXml = new MACR_Automations_XML(this.AutomationScript);
                this.AutomationScript = null;
                this.AssociatedMethodsXml = this.AssociatedMethods?.Select(m => new METH_Methods_XML(m)).ToList();
                this.AssociatedMethods = null;
            }

            if (serializer == null) {
                serializer = new XmlSerializer(this.GetType());
            }

            // serialize it to disk
            string pathNameExportedHelper = Path.ChangeExtension(pathNameExportedScript, extensionAutomationHelper);
            // Path.ChangeExtension swaps only the last extension: for job.autom the helper becomes
            // job.AutomationHelper.xml, and for a legacy job.automationScript.zip it becomes
            // job.automationScript.AutomationHelper.xml.
            Utils.XmlWrite(serializer, pathNameExportedHelper, this, comment);
            // Read back before the finally block deletes the file, so the caller gets exactly the
            // text that went into the archive.
            string content = File.ReadAllText(pathNameExportedHelper);
            // The originals must be restored before the try block reads
            // AutomationScript.MACR_AutomationName; in CDATA mode that field would still be null.
            this.AutomationScript = storedAutomation;
            this.AssociatedMethods = storedAssociatedMethods;

            try {
                List<string> filesToBeZipped = new List<string> { pathNameExportedHelper }; // at least all serialized entities
                // A null result, as with no Fiducials, leaves only the helper file in the list.
                List<string> embeddedFiles = GetListOfAllExternalFilesReferencedByAutomation(this.AutomationScript.MACR_AutomationName, fiducialDir, this.Fiducials);
                if (embeddedFiles != null) {
                    filesToBeZipped.AddRange(embeddedFiles);
                }

                // Creates the archive at the script path, overwriting any existing file.
                ZipUtils.AddToArchive(pathNameExportedScript, filesToBeZipped, ZipUtils.ArchiveAction.Create, ZipUtils.Overwrite.Yes, CompressionLevel.Optimal);
            }
            finally {
                // Runs whether zipping succeeded or not, so the helper file never stays beside the
                // archive; an exception from zipping still reaches the caller.
                File.Delete(pathNameExportedHelper);
            }

            return content;
        }

        /// <summary>
        /// Extracts an archive into unpackDir, which the caller owns and must clean up; the helper
        /// path found by Unpack is discarded.
        /// </summary>
        public static void UnpackFile(string pathNameExportedScript, string unpackDir) {
            Unpack(pathNameExportedScript, unpackDir);
        }

        /// <summary>
        /// Creates the folder if needed (CreateDirectory does nothing when it exists), extracts the
        /// archive into it and returns the helper file's path, or null when no extracted file ends
        /// with the helper extension.
        /// </summary>
        private static string Unpack(string pathNamePackedAutomationScript, string unpackDir) {
            //make dir
            Directory.CreateDirectory(unpackDir);

            //unzip contents into dir
            ZipUtils.Extract(pathNamePackedAutomationScript, unpackDir);

            GetFile(unpackDir, extensionAutomationHelper, out string pathNameExportedHelper);
            return pathNameExportedHelper;
        }

        /// <summary>
        /// Scans only the top level of the folder; when several files match, the one listed last by
        /// Directory.GetFiles wins, and when none match the out value stays null.
        /// </summary>
        private static void GetFile(string directory, string extensionToInclude, out string pathNameExportedHelper) {
            List<string> allFiles = new List<string>(Directory.GetFiles(directory)); //create writeable instance
            pathNameExportedHelper = null;

            foreach (string pathname in allFiles) {
                if (pathname.EndsWith(extensionToInclude)) {
                    pathNameExportedHelper = pathname;
                }
            }
        }

        /// <summary>
        /// Always unpacks into the same tmpAutomationUnpackDir under the application temp folder,
        /// and deletes it with its subfolders when done, even on failure.
        /// </summary>
        public static AutomationHelper Import(string pathNamePackedScript) {
            string unpackDir = Path.Combine(Utils.GetTempDirectory(), "tmpAutomationUnpackDir");
            Directory.CreateDirectory(unpackDir);
            try {
                string pathNameExportedHelper = Unpack(pathNamePackedScript, unpackDir);
                if (serializer == null) {
                    serializer = new XmlSerializer(typeof(AutomationHelper));
                }

                // DTD processing is ignored and no resolver is set, so reading the helper file
                // fetches no external resources.
                using (XmlTextReader reader = new XmlTextReader(pathNameExportedHelper) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }) {
                    var automationHelper = (AutomationHelper)serializer.Deserialize(reader);

                    // slimmed XML helper file - convert it first to original Database entity (serialize Database entity contained metadata about EDM)
                    if (automationHelper.AutomationScript == null && automationHelper.AutomationScriptXml != null) {
                        automationHelper.AutomationScript = automationHelper.AutomationScriptXml.ToAutomationScript();
                    }

                    // Unlike the script check above, a non-empty mirror list replaces
                    // AssociatedMethods even if that field was also deserialized; an empty list
                    // leaves it unchanged.
                    if (automationHelper.AssociatedMethodsXml != null && automationHelper.AssociatedMethodsXml.Count > 0) {
                        automationHelper.AssociatedMethods = automationHelper.AssociatedMethodsXml.Select(m => m.ToMethod()).ToList();
                    }

                    // Returning from inside the using block disposes the reader before the finally
                    // block runs, so the file is closed when Directory.Delete removes the folder.
                    return automationHelper;
                }
            }
            finally {
                Directory.Delete(unpackDir, true); //recursively delete also subdirs
            }
        }

        /// <summary>
        /// Collects the distinct file paths named by each fiducial through ExtractReferencedFiles,
        /// keeping first-seen order; null fiducials yield null, which Export accepts.
        /// </summary>
        private static List<string> GetListOfAllExternalFilesReferencedByAutomation(string automationName, string fiducialDir, IEnumerable<MACR_Fiducial> fiducials) {
            if (fiducials == null) {
                return null;
            }

            List<string> filePathNames = new List<string>();
            foreach (MACR_Fiducial macr_Fiducial in fiducials) {
                Trace.WriteLine($"MACR_FiducialName = '{macr_Fiducial.MACR_FiducialName}'");
                try {
                    List<string> lstFilesInFiducial = ExtractReferencedFiles(macr_Fiducial, fiducialDir);
                    if (null != lstFilesInFiducial && lstFilesInFiducial.Count > 0) {
                        foreach (string filePath in lstFilesInFiducial) {
                            // List.Contains compares strings exactly and case-sensitively, so two
                            // spellings of one path are both kept.
                            if (!filePathNames.Contains(filePath)) {
                                filePathNames.Add(filePath);
                            }
                        }
                    }
                }
                catch (ExportAutomationException ex) {
                    // An ExportAutomationException from one fiducial is rethrown wrapped with the
                    // automation name; any other exception passes through unwrapped.
                    throw new ExportAutomationException($"Cannot fully export '{automationName}'", ex);
                }
            }

            return filePathNames;
        }


        private static List<string> ExtractReferencedFiles(MACR_Fiducial macr_Fiducial, string fiducialDir) {
            return null;
        }
    }
}
