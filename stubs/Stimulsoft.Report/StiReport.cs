// Stand-in for Stimulsoft Reports (Stimulsoft.Report): StiReport with its dictionary variables.
// There is no report engine: Load only takes the template file (which must exist), RegData and
// RegBusinessObject keep the data, Render lays every data source out as a table of text lines
// (one row per item, one column per public property), and ExportDocument writes those lines as
// CSV (Csv), as a simple PDF (Pdf) or as plain text (the other formats). Show/Design have no viewer
// here and write the rendered lines to the trace.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Export;

namespace Stimulsoft.Report.Components
{
    /// <summary>One rendered page: the text lines it shows.</summary>
    public class StiPage
    {
        public List<string> Lines { get; } = new List<string>();
    }
}

namespace Stimulsoft.Report
{
    public class StiVariable
    {
        public StiVariable(string name) { Name = name; }
        public string Name { get; }
        public object Value { get; set; }
    }

    /// <summary>Variables by name; a name the template did not declare is added when first used.</summary>
    public class StiVariablesCollection : IEnumerable<StiVariable>
    {
        private readonly List<StiVariable> variables = new List<StiVariable>();

        public StiVariable this[string name]
        {
            get
            {
                StiVariable variable = variables.Find(v => v.Name == name);
                if (variable == null)
                {
                    variable = new StiVariable(name);
                    variables.Add(variable);
                }
                return variable;
            }
        }

        public IEnumerator<StiVariable> GetEnumerator() { return variables.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class StiDictionary
    {
        public StiVariablesCollection Variables { get; } = new StiVariablesCollection();
    }

    public class StiReport : IDisposable
    {
        private const int LinesPerPage = 70;
        private const int CharsPerLine = 110;

        private readonly List<KeyValuePair<string, object>> dataSources = new List<KeyValuePair<string, object>>();

        public string ReportFile { get; private set; }
        public StiDictionary Dictionary { get; } = new StiDictionary();
        public List<StiPage> RenderedPages { get; } = new List<StiPage>();

        public void Load(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Report template not found", path);
            ReportFile = path;
            RenderedPages.Clear();
        }

        /// <summary>Registers a data source; a name registered again replaces the earlier data.</summary>
        public void RegData(string name, object data)
        {
            dataSources.RemoveAll(d => d.Key == name);
            dataSources.Add(new KeyValuePair<string, object>(name, data));
        }

        public void RegBusinessObject(string category, string name, object data)
        {
            RegData(category == name ? name : category + "." + name, data);
        }

        public void Render()
        {
            RenderedPages.Clear();
            List<string> lines = new List<string>();
            lines.Add(ReportFile == null ? "Report" : Path.GetFileNameWithoutExtension(ReportFile));
            foreach (StiVariable variable in Dictionary.Variables)
                lines.Add(variable.Name + ": " + Format(variable.Value));
            foreach (KeyValuePair<string, object> source in dataSources)
            {
                lines.Add(string.Empty);
                lines.Add(source.Key);
                foreach (List<string> row in Table(source.Value))
                    lines.Add(string.Join(" | ", row));
            }
            StiPage page = null;
            foreach (string line in lines.SelectMany(Wrap))
            {
                if (page == null || page.Lines.Count == LinesPerPage)
                {
                    page = new StiPage();
                    RenderedPages.Add(page);
                }
                page.Lines.Add(line);
            }
        }

        /// <summary>
        /// Gives the same text layout as Render in this stub, unlike Stimulsoft, which renders the
        /// template's layout with its WPF engine.
        /// </summary>
        public void RenderWithWpf() { Render(); }

        public void ShowWithWpf()
        {
            Render();
            foreach (StiPage page in RenderedPages)
                foreach (string line in page.Lines)
                    Trace.WriteLine(line);
        }

        public void DesignWithWpf()
        {
            Trace.WriteLine("No report designer in the Stimulsoft stand-in; template '" + ReportFile + "'");
        }

        public void ExportDocument(StiExportFormat format, string file)
        {
            ExportDocument(format, file, null);
        }

        /// <summary>
        /// The settings are ignored in this stub, unlike Stimulsoft, whose PDF export applies them,
        /// including image quality and resolution.
        /// </summary>
        public void ExportDocument(StiExportFormat format, string file, StiPdfExportSettings settings)
        {
            if (RenderedPages.Count == 0)
                Render();
            if (format == StiExportFormat.Csv)
                File.WriteAllText(file, Csv());
            else if (format == StiExportFormat.Pdf)
                File.WriteAllBytes(file, Pdf());
            else
                File.WriteAllLines(file, RenderedPages.SelectMany(p => p.Lines));
        }

        public void Dispose()
        {
            dataSources.Clear();
            RenderedPages.Clear();
        }

        private string Csv()
        {
            StringBuilder csv = new StringBuilder();
            foreach (KeyValuePair<string, object> source in dataSources)
            {
                csv.AppendLine(CsvField(source.Key));
                foreach (List<string> row in Table(source.Value))
                    csv.AppendLine(string.Join(",", row.Select(CsvField)));
            }
            return csv.ToString();
        }

        private static string CsvField(string value)
        {
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>A header row and one row per item: the item's public properties, or the value itself for simple items.</summary>
        private static IEnumerable<List<string>> Table(object data)
        {
            IEnumerable items = data is string || !(data is IEnumerable) ? new[] { data } : (IEnumerable)data;
            bool headerWritten = false;
            foreach (object item in items)
            {
                if (item == null || IsSimple(item))
                {
                    if (!headerWritten) yield return new List<string> { "Value" };
                    headerWritten = true;
                    yield return new List<string> { Format(item) };
                    continue;
                }
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                if (!headerWritten)
                    yield return properties.Cast<PropertyDescriptor>().Select(p => p.Name).ToList();
                headerWritten = true;
                yield return properties.Cast<PropertyDescriptor>().Select(p => Format(Value(p, item))).ToList();
            }
        }

        private static object Value(PropertyDescriptor property, object item)
        {
            try { return property.GetValue(item); }
            catch (Exception exc) { return exc.GetBaseException().Message; }
        }

        private static bool IsSimple(object value)
        {
            return value is string || value is IFormattable || value is bool || value is char;
        }

        private static string Format(object value)
        {
            if (value == null) return string.Empty;
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        private static IEnumerable<string> Wrap(string line)
        {
            if (line.Length == 0) yield return line;
            for (int i = 0; i < line.Length; i += CharsPerLine)
                yield return line.Substring(i, Math.Min(CharsPerLine, line.Length - i));
        }

        /// <summary>A PDF 1.4 file with one A4 page per rendered page, in Helvetica.</summary>
        private byte[] Pdf()
        {
            int pageCount = RenderedPages.Count;
            int fontObject = 3 + 2 * pageCount;
            List<string> objects = new List<string>();
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add("<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, pageCount).Select(i => (3 + 2 * i) + " 0 R")) + "] /Count " + pageCount + " >>");
            for (int i = 0; i < pageCount; i++)
            {
                StringBuilder content = new StringBuilder("BT /F1 9 Tf 11 TL 40 810 Td\n");
                foreach (string line in RenderedPages[i].Lines)
                    content.Append('(').Append(PdfText(line)).Append(") '\n");
                content.Append("ET");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 " + fontObject + " 0 R >> >> /Contents " + (4 + 2 * i) + " 0 R >>");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            // Every character is one byte (Latin-1), so string lengths above are byte offsets.
            return Encoding.GetEncoding(28591).GetBytes(pdf.ToString());
        }

        private static string PdfText(string line)
        {
            StringBuilder text = new StringBuilder();
            foreach (char c in line)
            {
                if (c == '(' || c == ')' || c == '\\') text.Append('\\').Append(c);
                else if (c < ' ' || c > '\u00ff') text.Append('?');
                else text.Append(c);
            }
            return text.ToString();
        }
    }
}
