/*
 * Checks that JoystickButtonMappingToFunction.FromXml, started on the Entry element, steps past a
 * leading CommandDescription and parses the Button text into the VirtualJoystickButtons member of
 * the same name.
 */
using System.IO;
using System.Xml;
using WELRORA.CoreCondorSigma;
using Xunit;

namespace WELRORA.CoreCondorSigmaSimulator.Tests
{
    public class JoystickButtonMappingToFunctionTests
    {
        [Fact]
        public void ReadXmlReadsTheButtonAfterADescription()
        {
            const string xml = "<Entry><CommandDescription>Stage up</CommandDescription><Button>VirtualSigmaStageUp</Button></Entry>";
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();

                var mapping = JoystickButtonMappingToFunction.FromXml(reader);

                Assert.Equal(VirtualJoystickButtons.VirtualSigmaStageUp, mapping.Button);
            }
        }
    }
}
