/*
 * Implements ISPCExporter by appending each measurement summary as one line to a fixed file. The
 * UserControl property returns null, so this exporter offers no settings panel.
 */
using System.IO;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SPCExport
{
    public class SimpleFileSPCExporter : ISPCExporter
    {
        private readonly string fileName;

        public UserControl UserControl
        {
            get
            {
                return null;
            }
        }

        public SimpleFileSPCExporter(string fileName)
        {
            this.fileName = fileName;
        }

        public void Export(string measurementSummary)
        {
            // FileMode.Append creates the file if it is missing and writes at its end, so earlier
            // summaries are kept.
            using (var fileStream = new FileStream(this.fileName, FileMode.Append))
            {
                using (StreamWriter writer = new StreamWriter(fileStream))
                {
                    writer.Write(measurementSummary + System.Environment.NewLine);
                }
            }
        }
    }
}
