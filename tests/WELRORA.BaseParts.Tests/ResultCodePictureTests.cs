/*
 * Checks ResultCode picture files in a temp image directory: copying a picture to a group and
 * code, exchanging the pictures of two codes, and deleting a whole group's pictures. File names
 * follow RCOD_ plus a six-digit group and a six-digit code, as the png assertion shows.
 */
using System.IO;
using WELRORA.ResultCodesCore;
using Xunit;

public class ResultCodePictureTests
{
    [Fact]
    public void PicturesAreStoredExchangedAndDeletedByCodeName()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        try
        {
            // ImageDirectory is set through the type itself, and the temp folder is deleted in the
            // finally block.
            ResultCode.ImageDirectory = dir;
            string png = Path.Combine(dir, "a.png"), jpg = Path.Combine(dir, "b.jpg"), bmp = Path.Combine(dir, "c.bmp");
            File.WriteAllBytes(png, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(jpg, new byte[] { 4, 5 });
            File.WriteAllBytes(bmp, new byte[] { 6 });
            // The local function gives the full path of group 1's picture for a code and an
            // extension.
            string Picture(int code, string ext) => Path.Combine(dir, ResultCode.GetPathPicture(1, code, ext));

            ResultCode.CopyImageToResultcodeImage(bmp, 1, 2);
            // A new picture replaces the code's picture of another format.
            ResultCode.CopyImageToResultcodeImage(png, 1, 2);
            ResultCode.CopyImageToResultcodeImage(jpg, 1, 5);
            Assert.False(File.Exists(Picture(2, ".bmp")));
            // Group 1 and code 2 are padded to six digits each, and the replacing file keeps its
            // .png extension.
            Assert.True(File.Exists(Path.Combine(dir, "RCOD_000001_000002.png")));

            // After the exchange, code 5 holds the png's bytes 1,2,3 and code 2 holds the jpg's
            // bytes 4,5, so each picture keeps its extension.
            ResultCode.ExchangeResultcodeImages(1, 2, 1, 5);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Picture(5, ".png")));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Picture(2, ".jpg")));
            Assert.False(File.Exists(Picture(2, ".png")));
            // The exchange leaves no .tmp files behind.
            Assert.Empty(Directory.GetFiles(dir, "*.tmp"));

            ResultCode.DeleteResultcodeGroupImages(1);
            // Every RCOD_ file of group 1 is gone after the delete.
            Assert.Empty(Directory.GetFiles(dir, "RCOD_*"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
