/*
 * Covers the XML reading helpers. ReadXml walks an element's children through a callback, and
 * HandleUnhandledElement skips an unknown subtree. DeserializeFile returns null for a file that
 * ends mid-document and deletes that file. A last test checks the static percentage preset's
 * promille factor as applied by FormattingConverterHelper.
 */
using System.Globalization;
using System.IO;
using System.Xml;
using Xunit;

namespace WELRORA.UtilsManaged.Tests
{
    /// <summary>
    /// This is the target type for deserialization and the type named when an unknown element is
    /// skipped.
    /// </summary>
    public class StoredSettings
    {
        public string After;
    }

    public class XmlReadingTests
    {
        [Fact]
        public void AnUnknownElementWithChildrenIsSkippedAndLaterElementsAreRead()
        {
            const string xml = "<Root><Old><Part>1</Part><Part>2</Part></Old><Known>42</Known></Root>";
            string known = null;
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                XmlUtils.ReadXml(reader, (r, name) =>
                {
                    // Old and its two Part children go to HandleUnhandledElement; Known is only
                    // reached if that call consumes the whole Old subtree.
                    if (name == "Known")
                        known = r.ReadString();
                    else
                        XmlUtils.HandleUnhandledElement(r, name, typeof(StoredSettings));
                });
            }

            Assert.Equal("42", known);
        }

        [Fact]
        public void ATruncatedFileIsDeletedAndReadsAsNothing()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            // The root element is never closed, so the document is truncated.
            File.WriteAllText(file, "<StoredSettings><After>end</After>");
            try
            {
                var read = XmlUtils.DeserializeFile<StoredSettings>(file, new[] { typeof(StoredSettings) });

                Assert.Null(read);
                Assert.False(File.Exists(file));
            }
            finally
            {
                // This removes the file if the reader left it in place.
                File.Delete(file);
            }
        }

        [Fact]
        public void PromilleShowsTenTimesThePercentage()
        {
            UnitPercentagePreset.Set(EnPercentageUnit.promille, CultureInfo.InvariantCulture);
            try
            {
                var shown = FormattingConverterHelper.Convert(2.5, typeof(string), UnitPercentagePreset.Format,
                    UnitPercentagePreset.Culture, UnitPercentagePreset.Factor);

                // 2.5 percent times the promille factor 10 gives 25, shown with one decimal in the
                // invariant culture.
                Assert.Equal("25.0", shown);
            }
            finally
            {
                // The preset is static, so it is set back to percentage to keep promille from
                // leaking into other tests.
                UnitPercentagePreset.Set(EnPercentageUnit.percentage, CultureInfo.InvariantCulture);
            }
        }
    }
}
