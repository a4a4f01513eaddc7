using System;
using WELRORA.ConcentricityCorrectionWizard.ViewModels;
using Xunit;

namespace WELRORA.ConcentricityCorrectionWizard.Tests
{
    public class ConcentricityDataTests
    {
        /// <summary>
        /// Image positions of a tool 10 pixels off the axis at 30°, taken at P = 0, 90, 180, 270 degrees
        /// (direction +1 or -1), as the wizards fill them in.
        /// </summary>
        private static ConcentricityData MakeData(int direction)
        {
            var data = new ConcentricityData { XPos = new double[4], YPos = new double[4], PixelSizeX = 0.002, PixelSizeY = 0.003 };
            for (int i = 0; i < 4; i++)
            {
                double angle = 90.0 * i;
                double phi = (30.0 + direction * angle) * Math.PI / 180.0;
                data.Input.Add(new ConcentricityPosition { X = i, Y = 0, Angle = angle });
                data.XPos[i] = 100.0 + 10.0 * Math.Cos(phi);
                data.YPos[i] = 50.0 + 10.0 * Math.Sin(phi);
            }
            return data;
        }

        /// <summary>
        /// From the positions at the rotation angles: the offset angle at P = 0 and the correction vector
        /// pointing back to the rotation centre, in pixels and in length.
        /// </summary>
        [Fact]
        public void CalculatesCorrectionFromPositionsAtRotationAngles()
        {
            var data = MakeData(+1);

            data.Calculate();

            Assert.True(data.Calculated);
            Assert.Equal(30.0, data.OffsetAngle.Value, 6);
            Assert.Equal(-10.0 * Math.Cos(Math.PI / 6), data.XOffsetInPixels.Value, 6);
            Assert.Equal(-5.0, data.YOffsetInPixels.Value, 6);
            Assert.Equal(-0.02 * Math.Cos(Math.PI / 6), data.XOffsetDistance.Value, 9);
            Assert.Equal(-0.015, data.YOffsetDistance.Value, 9);
        }

        /// <summary>
        /// A P axis that turns the image the other way gives the same offset at P = 0.
        /// </summary>
        [Fact]
        public void OppositeRotationDirectionGivesSameOffset()
        {
            var data = MakeData(-1);

            data.Calculate();

            Assert.Equal(30.0, data.OffsetAngle.Value, 6);
            Assert.Equal(-5.0, data.YOffsetInPixels.Value, 6);
        }

        /// <summary>
        /// Without image positions nothing is calculated, so the wizards save no correction.
        /// </summary>
        [Fact]
        public void WithoutPositionsNothingIsCalculated()
        {
            var data = new ConcentricityData();

            data.Calculate();

            Assert.False(data.Calculated);
            Assert.Null(data.XOffsetDistance);
        }
    }
}
