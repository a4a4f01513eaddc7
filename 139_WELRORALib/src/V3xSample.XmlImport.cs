using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using WELRORA.Statistics;

namespace WELRORA.Lib
{
    /// <summary>
    /// Reading V3x SAMPLE files (SAMP_*.xml) and the figures jalberix draws from the samples.
    /// </summary>
    public partial class V3xSample
    {
        /// <summary>
        /// The user-table entries of the sample (user table 1 at index 0), as the V3x software stores them.
        /// </summary>
        public string[] UserTable { get; set; }

        /// <summary>
        /// The samples of a V3x SAMPLE export: one child element of the root per sample, its fields as child
        /// elements named "prefix.field" like the other V3x exports (fldn.xml, MGXP_*.xml): num, unt, tot, fai, dis,
        /// min, max, avg, sdv, lcl, ucl, lsl, usl, lfl, ufl and the user tables ut1 to ut10. Numbers are
        /// invariant culture; a missing field stays 0 or empty.
        /// </summary>
        public static List<V3xSample> FromXML(string path)
        {
            var samples = new List<V3xSample>();
            foreach (XElement record in XElement.Load(path).Elements())
            {
                var fields = record.Elements().ToDictionary(e => e.Name.LocalName.Substring(e.Name.LocalName.LastIndexOf('.') + 1).ToLowerInvariant(),
                                                            e => e.Value.Trim());
                Func<string, double> number = name => fields.TryGetValue(name, out string v) && v.Length > 0 ? double.Parse(v, CultureInfo.InvariantCulture) : 0.0;
                var userTables = new List<string>();
                for (int i = 1; fields.ContainsKey("ut" + i); i++)
                {
                    userTables.Add(fields["ut" + i]);
                }
                samples.Add(new V3xSample
                {
                    Number = (int)number("num"),
                    Unit = fields.TryGetValue("unt", out string unit) ? unit : string.Empty,
                    Tot = (int)number("tot"),
                    Fai = (int)number("fai"),
                    Dis = (int)number("dis"),
                    Min = number("min"),
                    Max = number("max"),
                    Avg = number("avg"),
                    StdDev = number("sdv"),
                    Lcl = number("lcl"),
                    Ucl = number("ucl"),
                    LowerSpecLimit = number("lsl"),
                    UpperSpecLimit = number("usl"),
                    LowerFailLimit = number("lfl"),
                    UpperFailLimit = number("ufl"),
                    UserTable = userTables.ToArray(),
                });
            }
            return samples;
        }

        /// <summary>
        /// The first sample that has counted measurements (Tot above 0); the first sample when none has.
        /// </summary>
        public static V3xSample GetFirstEnabledSample(IEnumerable<V3xSample> samples)
        {
            return samples.FirstOrDefault(s => s.Tot > 0) ?? samples.FirstOrDefault();
        }

        /// <summary>
        /// A unit as V3x writes it, made fit for an axis title: trimmed, "u" for micro written as "µ" (um, uN).
        /// </summary>
        public static string BeautifyUnit(string unit)
        {
            string u = (unit ?? string.Empty).Trim();
            return u.Length > 1 && u[0] == 'u' ? "µ" + u.Substring(1) : u;
        }

        /// <summary>
        /// The figures of each sample as statistics: N all measurements, D disabled, F failed, P passed (of the
        /// counted ones), and Min, Max, Avg, StandardDev and the control limits as the sample holds them.
        /// </summary>
        public static List<GeneralStatistics> ConvertToGeneralStatistics(IEnumerable<V3xSample> samples)
        {
            return samples.Select(s => new GeneralStatistics
            {
                N = s.Tot + s.Dis,
                D = s.Dis,
                F = s.Fai,
                P = s.Tot - s.Fai,
                Min = s.Min,
                Max = s.Max,
                Avg = s.Avg,
                Range = s.Max - s.Min,
                StandardDev = s.StdDev,
                LowerControlLimit = s.Lcl,
                UpperControlLimit = s.Ucl,
            }).ToList();
        }
    }
}
