using System.Collections.Generic;
using System.Drawing;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.WafermapBitmapManipulation;
using Xunit;
using WPoint = System.Windows.Point;

public class WaferMapBitmapTests
{
    /// <summary>The test's own wafer map: 1 mm dies on a square grid, die (0, 0) at the origin.</summary>
    private class GridMap : IWaferMapFormat
    {
        public WPoint DiePitch => new WPoint(1e-3, 1e-3);
        public int NCols => 10;
        public int NRows => 10;
        public WPoint GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point i1, WPoint r1, bool reverseX, bool reverseY) => new WPoint(die.X * 1e-3, die.Y * 1e-3);
        public WPoint GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point i1, WPoint r1, System.Drawing.Point i2, WPoint r2, bool reverseX, bool reverseY) => new WPoint(die.X * 1e-3, die.Y * 1e-3);
        public WPoint GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point i1, WPoint r1, Matrix2D rotation, bool reverseX, bool reverseY, out WPoint abs1)
        {
            abs1 = r1;
            return new WPoint(die.X * 1e-3, die.Y * 1e-3);
        }
        public Matrix2D GetRotationMatrix(System.Drawing.Point i1, WPoint r1, System.Drawing.Point i2, WPoint r2, out double angle, bool reverseX, bool reverseY)
        {
            angle = 0;
            return Matrix2D.GetRotationMatrix(0);
        }
    }

    private class Die : IDie
    {
        public System.Drawing.Point Index => new System.Drawing.Point(2, 3);
        public List<WPoint> GetRelativeLocationsAllDefects() => new List<WPoint> { new WPoint(0.3e-3, 0.5e-3) };
    }

    [Fact]
    public void DefectIsMarkedWhereItLiesRelativeToTheDieCentre()
    {
        var manipulation = new WaferMapBitmapManipulation(new GridMap(), Matrix2D.GetRotationMatrix(0), new System.Drawing.Point(0, 0), new WPoint(0, 0), false, false);
        using (var bitmap = new Bitmap(200, 200))
        {
            // 10 µm pixels: the defect lies 0.2 mm from the die centre, 20 pixels left of the
            // bitmap centre (image X runs against wafer X).
            manipulation.MarkDefectsOnBitmap(bitmap, new Die(), 10e-6, 10e-6);

            int minX = int.MaxValue, maxX = int.MinValue, minY = int.MaxValue, maxY = int.MinValue;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (bitmap.GetPixel(x, y).ToArgb() == Color.Orange.ToArgb())
                    {
                        minX = System.Math.Min(minX, x); maxX = System.Math.Max(maxX, x);
                        minY = System.Math.Min(minY, y); maxY = System.Math.Max(maxY, y);
                    }
            Assert.InRange((minX + maxX) / 2.0, 79, 81);
            Assert.InRange((minY + maxY) / 2.0, 99, 101);
        }
    }

    [Fact]
    public void RelativePointIsRotatedAndSubtractedFromTheDiePosition()
    {
        var die = new WPoint(5, 5);
        var rotated = WaferMapBitmapManipulation.ConvertRelativePointToAbsolutePoint(Matrix2D.GetRotationMatrix(System.Math.PI / 2), die, new WPoint(1, 0));
        var unrotated = WaferMapBitmapManipulation.ConvertRelativePointToAbsolutePoint(null, die, new WPoint(1, 0));

        Assert.Equal(5, rotated.X, 9);
        Assert.Equal(4, rotated.Y, 9);
        Assert.Equal(new WPoint(4, 5), unrotated);
    }
}
