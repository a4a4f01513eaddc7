/*
 * Keeps per-module logging thresholds keyed by dotted module names and guards the dictionary with
 * a reader/writer lock. GetSeverity resolves a module by walking up its dotted prefixes to the
 * nearest configured entry, falling back to DefaultSeverity. A trailing ".*" in SetSeverity or
 * ResetSeverity also clears every configured submodule, and an empty name in SetSeverity changes
 * the default.
 */
namespace PRIDALIN.Core.IO {
    using Threading;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    class ModuleSeverities {
        readonly Dictionary<string, LoggingSeverity> severities = new Dictionary<string, LoggingSeverity>();
        ReaderWriterSpinLock resourceLock;

        public LoggingSeverity DefaultSeverity { get; private set; } = LoggingSeverity.SoftwareError;

        /// <summary>
        /// Returns a copy taken under the read lock, so callers can enumerate it without holding
        /// the lock and do not see later changes.
        /// </summary>
        public IEnumerable<KeyValuePair<string, LoggingSeverity>> Severities {
            get {
                try {
                    resourceLock.EnterReadLock();
                    return new Dictionary<string, LoggingSeverity>(severities);
                } finally {
                    resourceLock.ExitReadLock();
                }
            }
        }

        public void SetSeverity(string module, LoggingSeverity severity) {
            if (string.IsNullOrEmpty(module)) {
                // The default is replaced without taking the lock.
                DefaultSeverity = severity;
                return;
            }
            try {
                resourceLock.EnterWriteLock();
                string mainModule;
                IEnumerable<string> submodules;
                // For "A.*", the entry is stored under "A" and overrides such as "A.B" or "A.C.D"
                // are removed, so they inherit the new value. Without ".*", existing submodule
                // entries stay and still take precedence.
                if (GetSubmodules(module, out mainModule, out submodules)) {
                    // reset affected submodule severities
                    submodules.ToList().ForEach(m => severities.Remove(m));
                }
                severities[mainModule] = severity;
            } finally {
                resourceLock.ExitWriteLock();
            }
        }

        public void SetSeverity(string module, string severity) {
            LoggingSeverity s = LoggingSeverityExtension.FromString(severity);
            SetSeverity(module, s);
        }

        /// <summary>
        /// Removing an entry makes the module inherit from its nearest configured parent, or from
        /// the default.
        /// </summary>
        public void ResetSeverity(string module) {
            if (string.IsNullOrEmpty(module)) {
                throw new ArgumentNullException("module");
            }
            try {
                resourceLock.EnterWriteLock();
                string mainModule;
                IEnumerable<string> submodules;
                if (GetSubmodules(module, out mainModule, out submodules)) {
                    // reset affected submodule severities
                    submodules.ToList().ForEach(m => severities.Remove(m));
                }
                severities.Remove(mainModule);
            } finally {
                resourceLock.ExitWriteLock();
            }
        }

        public LoggingSeverity GetSeverity(string module) {
            if (string.IsNullOrEmpty(module) || module == "---") {
                return DefaultSeverity;
            }
            LoggingSeverity result;
            try {
                resourceLock.EnterReadLock();
                string mod = module;
                // For example, with only "A.B" configured, "A.B.C.D" tries "A.B.C.D", then
                // "A.B.C", then finds "A.B". A name with no configured prefix ends with
                // DefaultSeverity.
                while (true) {
                    if (!severities.TryGetValue(mod, out result)) {
                        result = DefaultSeverity;
                        int i = mod.LastIndexOf('.');
                        if (i >= 0) {
                            mod = mod.Substring(0, i);
                            continue;
                        }
                    }
                    break;
                }
            } finally {
                resourceLock.ExitReadLock();
            }
            return result;
        }

        /// <summary>
        /// The submodule query is lazy over the dictionary keys. Callers hold the write lock and
        /// copy it with ToList before removing entries, so the dictionary is never changed while it
        /// is being enumerated.
        /// </summary>
        bool GetSubmodules(string module, out string mainModule, out IEnumerable<string> submodules) {
            if (!module.EndsWith(".*")) {
                mainModule = module;
                submodules = null;
                return false;
            }
            mainModule = module.Substring(0, module.Length - 2);
            string submoduleSignature = mainModule + ".";
            submodules = from m in severities.Keys
                         where m.StartsWith(submoduleSignature)
                         select m;
            return true;
        }
    }
}
