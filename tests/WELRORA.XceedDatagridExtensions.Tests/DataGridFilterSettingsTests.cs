/*
 * Checks that a grid filter written to XML with type information and read back through ReadXml
 * keeps its keys, their order and each value's runtime type. The round trip runs under a culture
 * whose decimal separator is a comma. The thread's culture is put back afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using WELRORA.UtilsManaged;
using Xunit;

namespace WELRORA.XceedDatagridExtensions.Tests
{
    public class DataGridFilterSettingsTests
    {
        /// <summary>A query's grid filter is stored as XML in the database and read back with each value's type.</summary>
        [Fact]
        public void StoredFilterValuesComeBackWithTheirTypes()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 1.25 is formatted as "1,25" by default. So the doubles come back equal
            // only if writing and reading do not depend on the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Each key holds a different value type (int, double, string), so a lost type
                // shows up in the assertions below.
                var stored = new DataGridFilterSettings
                {
                    filterkeys = new List<KeyValuePair<string, IList>>
                    {
                        new KeyValuePair<string, IList>("MHIS_MethodNr", new List<object> { 3 }),
                        new KeyValuePair<string, IList>("MRES_Value", new List<object> { 1.25, 2.5 }),
                        new KeyValuePair<string, IList>("SAMP_Operator", new List<object> { "Ann" })
                    }
                };
                string xml = XmlUtils.XmlWriteWithTypeInfo("DataGridFilterSettings", stored);

                var read = new DataGridFilterSettings();
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                    read.ReadXml(reader);

                // Reading must also set up the repository, not just fill the key list.
                Assert.NotNull(read.settingsrepository);
                Assert.Equal(3, read.filterkeys.Count);
                // Comparing object arrays compares the boxed values, so a 3 read back as a long or
                // as the string "3" would not equal the int 3.
                Assert.Equal(new object[] { 3 }, new List<object>((IEnumerable<object>)read.filterkeys[0].Value).ToArray());
                Assert.Equal(new object[] { 1.25, 2.5 }, new List<object>((IEnumerable<object>)read.filterkeys[1].Value).ToArray());
                Assert.Equal("SAMP_Operator", read.filterkeys[2].Key);
                Assert.Equal("Ann", read.filterkeys[2].Value[0]);
            }
            finally
            {
                // Restoring in finally keeps a failed assertion from leaving de-DE on the thread
                // for later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
