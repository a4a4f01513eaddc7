/*
 * Describes a measurement of a located region. It gives row and column, area, angle, width, height
 * and the pixel size in each direction. It also holds sequence and sample numbers, an end time and
 * results, and these can be evaluated or updated with a percentage.
 */
using System;
using System.Collections.Generic;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    public interface IMeasurementAOI
    {
        List<ITestResult> TestResults { get; set; }
        double Row { get; }
        double Col { get; }
        double Area { get; }
        double Angle { get; }
        double Width { get; }
        double Height { get; }
        double PixelSizeX { get; }
        double PixelSizeY { get; }
        int SequenceNr { get; }
        int SampleNr { get; }

        DateTimeOffset EndTime { get; set; }


        void UpdatePercentage(double percentage);
        void Evaluate(IEvaluator evaluator);
    }

}
