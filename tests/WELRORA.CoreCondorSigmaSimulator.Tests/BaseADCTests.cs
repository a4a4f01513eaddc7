/*
 * Checks that BaseADC.ReadXml, given a reader on an empty ADC element, consumes only that element,
 * so the next Read lands on the following sibling rather than skipping it.
 */
using System.IO;
using System.Xml;
using WELRORA.CoreCondorSigma;
using Xunit;

namespace WELRORA.CoreCondorSigmaSimulator.Tests
{
    public class BaseADCTests
    {
        [Fact]
        public void ReadXmlOfEmptyElementLeavesTheNextSiblingUnread()
        {
            using (var reader = XmlReader.Create(new StringReader("<Axis><ADC/><HomePositionOffset>0.5</HomePositionOffset></Axis>")))
            {
                reader.ReadToDescendant("ADC");

                new BaseADC().ReadXml(reader);

                Assert.True(reader.Read());
                Assert.Equal("HomePositionOffset", reader.Name);
            }
        }
    }
}
