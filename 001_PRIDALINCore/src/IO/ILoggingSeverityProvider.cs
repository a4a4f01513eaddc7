/*
 * Exposes per-module severity levels, both as a name/level pair list and by lookup.
 */
using System.Collections.Generic;

namespace PRIDALIN.Core.IO
{
    public interface ILoggingSeverityProvider
    {
        List<KeyValuePair<string, LoggingSeverity>> Severities
        {
            get;
        }

        LoggingSeverity GetSeverity(string module);

    }
}
