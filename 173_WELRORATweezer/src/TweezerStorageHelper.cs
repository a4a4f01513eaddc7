/*
 * Writes a tweezer's configuration to the device behind a modal wait window, after first saving a
 * timestamped XML backup in an AutomaticBackups folder under Utils.BaseDir. The configuration is
 * serialized to bytes once, backed up, then stored in up to three attempts. Only a failed EEPROM
 * verification leads to a retry. Errors are passed to Utils.HandleException and are not thrown to
 * the caller.
 */
using System;
using WELRORA.SigmaInterfaces;
using System.Xml.XPath;
using WELRORA.UtilsManaged;
using System.Diagnostics;
using System.IO;
using System.Windows;
using WELRORA.UtilsManaged45;
using System.Collections.Concurrent;

namespace WELRORA.Tweezer
{
    public static class TweezerStorageHelper
    {
        const string ConstantImageStoreName = "TweezerConfig";
        internal static string GetImageStoreName()
        {
            return ConstantImageStoreName;
        }

        internal static void StoreTweezerConfiguration(Tweezer tweezer, DependencyObject dp)
        {
            IXmlSerializableConfiguration xmlSerClass = tweezer as IXmlSerializableConfiguration;
            if (xmlSerClass == null) return;                        // type cast failed
            // The base directory is read before the deferred action runs, and the lambda captures
            // it.
            string initialDirectory = Utils.BaseDir;
            WindowModalPleaseWait windowModalPleaseWait = new WindowModalPleaseWait(Window.GetWindow(dp), Resources.Please_wait_until_the_configuration_data_has_been_flashed, null);
            windowModalPleaseWait.doAction(() =>
            {
                try
                {
                    byte[] configBytes = xmlSerClass.GetConfigAsBytes();
                    // The backup is written before the device is touched, so a copy exists even if
                    // programming fails. If the backup throws, the store is skipped and the error
                    // reaches the outer catch blocks.
                    MakeAutomaticBackupTimeStamped(configBytes, initialDirectory, xmlSerClass);
                    Trace.WriteLine(String.Format("Store {0} bytes", configBytes.Length));
                    // With the limit of 3 in the while condition, a verification failure on
                    // attempt 1 or 2 is reported and retried. A failure on attempt 3 is reported
                    // and ends the loop with no further error.
                    int attempts = 0;
                    do
                    {
                        try
                        {
                            if (++attempts > 1)
                            {
                                Trace.WriteLine(String.Format("Attempt no {0}", attempts));
                            }
                            tweezer.StoreConfiguration(configBytes);
                            // Success leaves the loop. Any exception other than
                            // EepromVerificationException skips the remaining attempts and goes to
                            // the outer handlers.
                            break;
                        }
                        catch (EepromVerificationException err)
                        {
                            Utils.HandleException(err, false);
                        }
                    }
                    while (attempts < 3);
                }
                catch (ApplicationException err)
                {
                    // An ApplicationException is wrapped in an EepromException that names the
                    // store before it is reported.
                    Utils.HandleException(new EepromException(String.Format("Error while programming {0}", ConstantImageStoreName), err), false);
                    return;
                }
                catch (Exception err)
                {
                    Utils.HandleException(err, false);
                }
            });
        }

        private static void MakeAutomaticBackupTimeStamped(byte[] bytes, string initialDirectory, IXmlSerializableConfiguration objectToSerialize)
        {
            string automaticBackupsDirectory = Path.Combine(initialDirectory, "AutomaticBackups");
            Utils.CreateDirectories(automaticBackupsDirectory);
            MakeBackup(GetPathAutomaticBackup(automaticBackupsDirectory, objectToSerialize), objectToSerialize);
        }

        /// <summary>
        /// The suggested name goes through Utils.InsertDateTime and
        /// Utils.GetFileNameWithoutMultipleExtensions, then gets the fixed suffix _Bank1.xml.
        /// </summary>
        private static string GetPathAutomaticBackup(string directory, IXmlSerializableConfiguration objectToSerialize)
        {
            string fileName = objectToSerialize.SuggestFilename();
            fileName = Utils.InsertDateTime(fileName);
            fileName = Utils.GetFileNameWithoutMultipleExtensions(fileName);
            fileName += "_Bank1.xml";
            return Path.Combine(directory, fileName);
        }

        internal static void MakeBackup(String path, IXmlSerializableConfiguration objectToSerialize)
        {
            byte[] configBytes = objectToSerialize.GetConfigAsBytes();
            Utils.ReportProgress(String.Format("Backing up '{0}' to file '{1}'", ConstantImageStoreName, Path.GetFileName(path)));
            // File.WriteAllBytes replaces any file already at path. The progress messages show
            // only the file name, not the full path.
            File.WriteAllBytes(path, configBytes);
            Utils.ReportProgress(String.Format("'{0}' has been backed up to file '{1}'", ConstantImageStoreName, Path.GetFileName(path)));
        }
    }
}
