using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System;
using WELRORA.UtilsManaged;

namespace UtilsSQLServer
{
    public static class BackupRestore
    {
        private static void BackupDatabase(ServerConnection connection, string databaseName, string destinationPath)
        {
            // Checksum verifies page checksums, while ContinueAfterError lets the operation go on
            // past checksum errors instead of stopping. Initialize overwrites any backup sets
            // already in the file.
            Backup backup = new Backup { Initialize = true, Checksum = true, ContinueAfterError = true, Action = BackupActionType.Database };

            backup.BackupSetDescription = $"BackUp of '{databaseName}' d.d. {Utils.FormatDateTime(DateTime.Now)}";

            backup.BackupSetName = "FullBackUp";
            backup.Database = databaseName;

            backup.Incremental = false;
            backup.ExpirationDate = DateTime.Now.AddDays(3);

            backup.LogTruncation = BackupTruncateLogType.TruncateOnly; // Sets BACKUP LOG truncate option.
            backup.FormatMedia = false;  // Does not format the backup media before writing the backup.

            // Creates a backup device item to write the Sqlbackup to.
            var backupDeviceItem = new BackupDeviceItem(destinationPath, DeviceType.File);

            var server = new Server(connection);
            // Timeout is in seconds, so 3600 allows one hour, enough for large databases.
            server.ConnectionContext.StatementTimeout = 3600;

            // Adds the device to the backup object.
            backup.Devices.Add(backupDeviceItem);

            // The path is opened by the SQL Server service, so it is resolved on the server
            // machine, not the client.
            backup.SqlBackup(server);

            // Removes the backup device from the backup.
            backup.Devices.Remove(backupDeviceItem);
        }

        public static void BackupDatabase(string databaseName, string serverName, string destinationPath)
        {
            BackupDatabase(new ServerConnection(serverName), databaseName, destinationPath);
        }

        [Obsolete]
        public static void BackupDatabase(string databaseName, string userName, string password, string serverName, string destinationPath)
        {
            BackupDatabase(new ServerConnection(serverName, userName, password), databaseName, destinationPath);
        }

        /// <summary>
        /// Restores a full backup over the named database, replacing it if it exists.
        /// </summary>
        private static void RestoreDatabase(ServerConnection connection, string databaseName, string sourcePath)
        {
            Restore restore = new Restore();

            restore.Action = RestoreActionType.Database;
            // With recovery, the database comes online right after the restore and no further log
            // backups can be applied.
            restore.NoRecovery = false;
            restore.Database = databaseName;
            // Needed to overwrite an existing database with this name.
            restore.ReplaceDatabase = true;
            // Progress notifications are raised at every 10 percent.
            restore.PercentCompleteNotification = 10;
            restore.Checksum = true;
            // Checksum errors found in the backup do not stop the restore.
            restore.ContinueAfterError = true;

            // Specify the complete name (including path) of the backup file. The Windows account under which the SQL 
            // Server service is running must have read permissions on this backup file.
            var deviceItem = new BackupDeviceItem(sourcePath, DeviceType.File);
            restore.Devices.Add(deviceItem);

            var server = new Server(connection);
            // Same one-hour limit as the backup; a long restore would otherwise time out.
            server.ConnectionContext.StatementTimeout = 3600;

            // Restore the database.
            restore.SqlRestore(server);

            // Removes the backup device from the backup.
            restore.Devices.Remove(deviceItem);
        }

        public static void RestoreDatabase(string databaseName, string serverName, string sourcePath)
        {
            RestoreDatabase(new ServerConnection(serverName), databaseName, sourcePath);
        }

        [Obsolete]
        public static void RestoreDatabase(string databaseName, string userName, string password, string serverName, string sourcePath)
        {
            RestoreDatabase(new ServerConnection(serverName, userName, password), databaseName, sourcePath);
        }       
    }
}
