/*
 * Loads up to ten table names from an XML file. Each child element gives a one-based number in
 * fld.num and a name in fld.tbs, and the name is stored in the matching zero-based slot.
 * GetTableName returns null for an unset or out-of-range slot.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public class CondorUserTableNames
    {
        private string[] tableNames = new string[10];

        public CondorUserTableNames(string path)
        {
            ReadFile(path);
        }
        public string GetTableName(UInt32 index)
        {
            if( index < tableNames.Length )
            {
                return tableNames[index];
            }
            return null;
        }
        private void ReadFile(string path)
        {
            XElement root = XElement.Load(path);

            foreach (var element in root.Elements())
            {
                try
                {
                    // A number of 0 wraps below zero and then fails the range check, or throws and
                    // is handled, so either way that element is skipped. A missing fld.num makes
                    // the cast throw, which is handled before moving on to the next element.
                    UInt32 index = (UInt32)(element.Element("fld.num")) - 1;
                    string name = (string)(element.Element("fld.tbs"));

                    if (index < tableNames.Length)
                    {
                        tableNames[index] = name;
                    }
                }
                catch (Exception exception)
                {
                    WELRORA.UtilsManaged.Utils.HandleException(exception);
                }
            }
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < tableNames.Length; i++ )
            {
                sb.AppendFormat("{0}: {1}", i, tableNames[i]);
            }
            return sb.ToString();
        }
    }
}
