using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace WELRORA.CondorSigma
{
    public partial class ForceGraphData
    {
        private const string XmlElementSamples = "ForceGraphDatas";

        /// <summary>
        /// Writes the samples as XML: one element per sample, named after its type, with the values
        /// as attributes (see WriteXml).
        /// </summary>
        public static void Save(string path, IEnumerable<ForceGraphData> samples)
        {
            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement(XmlElementSamples);
                foreach (var sample in samples)
                {
                    writer.WriteStartElement(sample.GetType().Name);
                    sample.WriteXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the samples to a CSV file: the column header and one line per sample.
        /// </summary>
        public static void SaveAsCSV(string path, IEnumerable<ForceGraphData> samples)
        {
            using (var tw = new StreamWriter(path))
            {
                SaveAsCSV(tw, samples, null);
            }
        }

        /// <summary>
        /// Reads the samples of a file written by Save (.xml) or by SaveAsCSV (any other extension;
        /// lines before the column header are skipped).
        /// </summary>
        public static List<ForceGraphData> ReadSamples(string path)
        {
            if (string.Equals(Path.GetExtension(path), ".xml", StringComparison.OrdinalIgnoreCase))
            {
                var samples = new List<ForceGraphData>();
                using (var reader = XmlReader.Create(path))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Depth == 1)
                        {
                            ForceGraphData sample = reader.Name == nameof(ForceGraphDataExtended) ? new ForceGraphDataExtended() : new ForceGraphData();
                            sample.ReadXml(reader);
                            samples.Add(sample);
                        }
                    }
                }
                return samples;
            }

            using (var sr = new StreamReader(path))
            {
                string line;
                while ((line = sr.ReadLine()) != null && line != CsvHeaderWithTime)
                {
                }
                return ReadSamples(sr, true);
            }
        }
    }
}
