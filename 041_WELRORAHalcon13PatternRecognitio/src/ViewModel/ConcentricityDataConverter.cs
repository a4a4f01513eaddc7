// Written (the code names it, the code base lacks it): turns the concentricity input pairs into the
// three arrays the Halcon concentricity procedure takes.
using System.Linq;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Halcon13.PatternRecognition.ViewModel
{
    internal static class ConcentricityDataConverter
    {
        /// <summary>Per input pair: the image before and after the turn, and the turn angle. No data gives nulls.</summary>
        internal static void Convert(IConcentricityData data, out string[] imageFilesBefore, out string[] imageFilesAfter, out double[] angles)
        {
            var input = data?.InputData;
            imageFilesBefore = input?.Select(i => i.StartImageName).ToArray();
            imageFilesAfter = input?.Select(i => i.EndImageName).ToArray();
            angles = input?.Select(i => i.Angle).ToArray();
        }
    }
}
