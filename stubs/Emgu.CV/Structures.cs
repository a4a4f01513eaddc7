// Stand-in for Emgu CV's colour structures (Emgu.CV.Structure: Gray, Bgr, Bgra, MCvScalar) and
// Emgu.CV.IColor, written from the callers in the autofocus service.
namespace Emgu.CV.Structure
{
    /// <summary>Up to four channel values.</summary>
    public struct MCvScalar
    {
        public double V0;
        public double V1;
        public double V2;
        public double V3;

        public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        internal double this[int channel] => channel == 0 ? V0 : channel == 1 ? V1 : channel == 2 ? V2 : V3;
    }

    /// <summary>One grey channel.</summary>
    public struct Gray : IColor
    {
        public Gray(double intensity) { Intensity = intensity; }
        public double Intensity { get; set; }
        public int Dimension => 1;
        public MCvScalar MCvScalar { get => new MCvScalar(Intensity); set => Intensity = value.V0; }
    }

    /// <summary>Blue, green, red: the byte order of a 24 bit bitmap.</summary>
    public struct Bgr : IColor
    {
        public double Blue { get; set; }
        public double Green { get; set; }
        public double Red { get; set; }
        public int Dimension => 3;
        public MCvScalar MCvScalar { get => new MCvScalar(Blue, Green, Red); set { Blue = value.V0; Green = value.V1; Red = value.V2; } }
    }

    /// <summary>Blue, green, red, alpha: the byte order of a 32 bit bitmap.</summary>
    public struct Bgra : IColor
    {
        public double Blue { get; set; }
        public double Green { get; set; }
        public double Red { get; set; }
        public double Alpha { get; set; }
        public int Dimension => 4;
        public MCvScalar MCvScalar { get => new MCvScalar(Blue, Green, Red, Alpha); set { Blue = value.V0; Green = value.V1; Red = value.V2; Alpha = value.V3; } }
    }
}

namespace Emgu.CV
{
    using Emgu.CV.Structure;

    /// <summary>A colour type: its number of channels and its values as a scalar.</summary>
    public interface IColor
    {
        int Dimension { get; }
        MCvScalar MCvScalar { get; set; }
    }
}
