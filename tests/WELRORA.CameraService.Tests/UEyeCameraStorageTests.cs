using WELRORA.UtilsManaged;
using WELRORA.xuEye;
using Xunit;

namespace WELRORA.CameraService.Tests
{
    public class UEyeCameraStorageTests
    {
        /// <summary>
        /// The uEye plug-in keeps each user's light brightness per camera serial number as a byte
        /// blob in its settings (written on dispose, read on start). The uEye container itself is
        /// a WPF type and does not load under Mono, so its storage is tested here.
        /// </summary>
        [Fact]
        public void LightBrightnessPerCameraSurvivesTheSettingsBlob()
        {
            var stored = new MultipleCameraPerUserStorage();
            stored.SetBrightness("4102812345", 0.25, 0.75);

            byte[] blob = UtilsXmlSerializer.ToBytesArray(stored);
            var loaded = new MultipleCameraPerUserStorage();
            UtilsXmlSerializer.FromByteArray(loaded, blob);

            Assert.True(loaded.GetBrightness("4102812345", out double dome, out double coaxial));
            Assert.Equal(0.25, dome);
            Assert.Equal(0.75, coaxial);
            Assert.False(loaded.GetBrightness("unknown", out dome, out coaxial));
            Assert.Equal(0.0, dome);
        }

        /// <summary>
        /// Stored exposure settings written without whitespace: the value after CameraSettings is
        /// read too, and the reader ends after the wrapper's end tag.
        /// </summary>
        [Fact]
        public void ExposureSettingsAfterCameraSettingsAreRead()
        {
            const string xml = "<Root><ExposureSettingsStorage><CameraSettings>AQID</CameraSettings>" +
                               "<FitImage>true</FitImage></ExposureSettingsStorage><Next>x</Next></Root>";
            using (var reader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml)))
            {
                reader.ReadToFollowing("ExposureSettingsStorage");
                var storage = new ExposureSettingsStorage();
                storage.ReadXml(reader);

                Assert.Equal(new byte[] { 1, 2, 3 }, storage.CameraSettings);
                Assert.True(storage.FitImage);
                Assert.Equal("Next", reader.Name);
            }
        }
    }
}
