using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces {
    public static class IBackupHelper {

        /// <summary>
        /// Query all peripherals that are instances of <see cref="IBackup"/> for their configuration, 
        /// and store all responses in the provided <paramref name="dictionary"/>.
        /// Calling this method does not perform any file system IO operation.
        /// </summary>
        /// <param name="peripherals">The peripherals to query.</param>
        /// <param name="dictionary">The all erstwhile transient that now should be held persistently.</param>
        public static void UpdateConfigurationPeripherals(IEnumerable<IPeripheral> peripherals, Dictionary<string, byte[]> dictionary) {
            // Entries are overwritten per peripheral name, so two peripherals that share a name
            // keep only the last configuration.
            Trace.WriteLine("IBackupHelper.UpdateConfigurationPeripherals");
            if (peripherals != null)
                foreach (var peripheral in peripherals) {
                    if (peripheral is IBackup backupPeripheral) {
                        // A failure in one peripheral is handled and does not stop the others from
                        // being backed up; its previous entry in the dictionary stays.
                        try {
                            dictionary[peripheral.Name] = backupPeripheral.GetConfiguration();
                        } catch (Exception e) {
                            Utils.HandleException(e, false);
                        }
                    }
                }
        }

        /// <summary>
        /// Iterate over all peripherals that are instances of <see cref="IRestore"/>, try to find their
        /// configuration in the provided <paramref name="dictionary"/> and then call them, when available.
        /// </summary>
        /// <param name="peripherals">List of peripherals to configure.</param>
        /// <param name="dictionary">All configurations currently transient in memory.</param>
        /// <param name="cancellationToken">To cancel the restore operation.</param>
        public static void ConfigurePeripherals(IEnumerable<IPeripheral> peripherals, IDictionary<string, byte[]> dictionary, CancellationToken cancellationToken) {
            if (peripherals != null) {
                foreach (var peripheral in peripherals) {
                    if (peripheral is IRestore restorePeripheral) {
                        try {
                            // Cancellation is checked inside the try, so the
                            // OperationCanceledException is passed to HandleException and the loop
                            // goes on to the next peripheral instead of stopping.
                            cancellationToken.ThrowIfCancellationRequested();
                            // Peripherals are matched by Name; a peripheral with no saved entry is
                            // only traced and left unchanged.
                            if (dictionary.TryGetValue(peripheral.Name, out byte[] resource)) {
                                restorePeripheral.SetConfiguration(resource);
                            } else {
                                Trace.WriteLine("ConfigurePeripherals: no configuration found for '" + peripheral.Name + "'");
                            }
                        } catch (Exception e) {
                            Utils.HandleException(e, false);
                        }
                    }
                }
            }
        }
    }
}
