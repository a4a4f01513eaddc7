/*
 * Keeps string values as UTF-8 text files in one root folder, one file per key. Every method
 * builds its path through GetFullPath, which rejects blank keys, escapes characters not allowed in
 * file names and adds an .xml extension. A missing file loads as an empty string, and removing it
 * does nothing; saving creates the folder if it is absent.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PRIDALIN.FabLink.API.GEM300.Common
{
    public class FolderPersistentStorage : IPersistentStorage
    {
        private readonly string rootPath;

        public FolderPersistentStorage(string rootPath)
        {
            this.rootPath = rootPath;
        }

        public string LoadData(string key)
        {
            string file = GetFullPath(key);
            return File.Exists(file) ? File.ReadAllText(file) : String.Empty;
        }

        public void SaveData(string key, string value)
        {
            if (value == null)
                throw new ArgumentException("Value cannot be null.", nameof(value));

            if (!Directory.Exists(rootPath))
                Directory.CreateDirectory(rootPath);

            File.WriteAllText(GetFullPath(key), value, Encoding.UTF8);
        }

        public void RemoveData(string key)
        {
            string file = GetFullPath(key);
            if (File.Exists(file))
                File.Delete(file);
        }

        private string GetFullPath(string key)
        {
            if (String.IsNullOrWhiteSpace(key))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(key));

            // Each invalid character becomes "#0x" plus its four-digit hex code, so the key "a/b"
            // maps to the file "a#0x002Fb.xml".
            key = Path.GetInvalidFileNameChars().Aggregate(key, (current, invalidFileNameChar) =>
                current.Replace(String.Format("{0}", invalidFileNameChar), String.Format("#0x{0:X4}", (int)invalidFileNameChar)));

            return Path.Combine(rootPath, key + ".xml");
        }
    }
}
