/*
 * Entry point that builds a recognizer with factory defaults and runs BitmapWithFiducial.Test on
 * one sample image file.
 */
namespace WELRORA.Syvelia
{
    class Test
    {
        static void Main()
        {
            FiducialRecognitionApiImplWithSyvelia fiducialRecognitionApiImplWithSyvelia = new FiducialRecognitionApiImplWithSyvelia();

            BitmapWithFiducial bitmapWithFiducial = new BitmapWithFiducial();
            bitmapWithFiducial.FileName = @"G:\Projects\CondorSigma\Applications\TestImageRecognitionLibraries\Resources\SampleImageWithFiducial.png";
            // The fiducial lies within this rectangle, whose centre (287, 291.5) is the location
            // that Test traces as expected.
            bitmapWithFiducial.RectangleContainingFiducial = new System.Drawing.Rectangle(x: 215, y: 232, width: 144, height: 119);
            bitmapWithFiducial.Test(fiducialRecognitionApiImplWithSyvelia);
        }
    }
}
