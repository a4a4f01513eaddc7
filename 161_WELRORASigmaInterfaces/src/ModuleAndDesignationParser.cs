/*
 * Joins a module and a designation with a semicolon for storage, and splits that stored text back
 * into the pair.
 */
using System;

namespace WELRORA.SigmaInterfaces
{
    public static class ModuleAndDesignationParser
    {
        public static string CreateStoredDesignationFromModuleAndDesignation(string module, string designation)
        {
            return module + ";" + designation;
        }

        public static (string module, string designation) GetModuleAndDesignationFromStoredDesignation(string storedDesignation)
        {
            if (string.IsNullOrWhiteSpace(storedDesignation))
            {
                return (null, null);
            }
            // Empty parts are dropped. So ";X" yields (null, "X"), while "A;B;C" yields ("A", "B")
            // and ignores the rest. Whitespace-only input has already returned (null, null).
            string[] storedDesignationSplit = storedDesignation.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            if (storedDesignationSplit.Length <= 1)
            {
                return (null, storedDesignation.Replace(";", string.Empty));
            }
            return (storedDesignationSplit[0], storedDesignationSplit[1]);
        }
    }
}
