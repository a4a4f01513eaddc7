/*
 * Builds periodic test waveforms from Fourier series tables. The static constructor fills the
 * shared Triangle, Saw and Block tables, each with ten harmonics that carry a harmonic number, an
 * amplitude and a phase in degrees, all scaled together by K. Signal adds one
 * DspSignalGenerators.Cos per harmonic, so a caller that changes a public table alters every later
 * Signal call using it.
 */
namespace WELRORA.Dsp
{
    internal struct komplex
    {
        public double re;
        public double im;
    };

    public struct SubFourierPars
    {
        public int n;
        public double C;
        /// <summary>
        /// Phase in degrees; Cos converts it to radians and subtracts it from the argument.
        /// </summary>
        public int PHI;
    };

    public class FourierParameters
    {
        public double c0;
        public double K;
        public SubFourierPars[] pars;

        public  FourierParameters() 
        { }
    };

    public static class DspFourier
    {
        public static FourierParameters Triangle;

        public static FourierParameters Saw;

        public static FourierParameters Block;


        public static double[] Signal(int size, FourierParameters signal)
        {
            const int fs1 = 3;
            const double fs2 = 1000.0;
            // fs = size·1000/3 while harmonic n runs at 1000·n, so the fundamental spans size/3
            // samples and the array holds three periods. Example size=300: fs = 100000 and the
            // period is 100 samples.
            double fs = (double)size * fs2 / fs1;
            double[] temp = new double[size];

            for (int k = 0; k < temp.Length; k++)
            {
                temp[k] = 0.0;
            }

            SubFourierPars[] sfp = signal.pars;

            // A null harmonic table yields all zeros; otherwise each harmonic's amplitude is K·C.
            if (sfp != null)
            {
                for (int i = 0; i < sfp.Length; i++)
                {
                    double[] x = DspSignalGenerators.Cos(size, 0, fs, fs2 * sfp[i].n, signal.K * sfp[i].C, sfp[i].PHI);
                    for (int j = 0; j < temp.Length; j++)
                    {
                        temp[j] += x[j];
                    }
                }
            }
            return temp;
        }
        static DspFourier()
        {
            FourierParameters p = new FourierParameters();
            p.c0 = 0.0;
            p.K = 0.8105694;
            p.pars = new SubFourierPars[10];
            // Triangle uses odd harmonics 1 to 19 with amplitude 1/n² and zero phase.
            p.pars[0].n = 1;    p.pars[0].C = 1.0 / (1 * 1);   p.pars[0].PHI = 0;
            p.pars[1].n = 3;    p.pars[1].C = 1.0 / (3 * 3);   p.pars[1].PHI = 0;
            p.pars[2].n = 5;    p.pars[2].C = 1.0 / (5 * 5);   p.pars[2].PHI = 0;
            p.pars[3].n = 7;    p.pars[3].C = 1.0 / (7 * 7);   p.pars[3].PHI = 0;
            p.pars[4].n = 9;    p.pars[4].C = 1.0 / (9 * 9);   p.pars[4].PHI = 0;
            p.pars[5].n = 11;   p.pars[5].C = 1.0 / (11 * 11); p.pars[5].PHI = 0;
            p.pars[6].n = 13;   p.pars[6].C = 1.0 / (13 * 13); p.pars[6].PHI = 0;
            p.pars[7].n = 15;   p.pars[7].C = 1.0 / (15 * 15); p.pars[7].PHI = 0;
            p.pars[8].n = 17;   p.pars[8].C = 1.0 / (17 * 17); p.pars[8].PHI = 0;
            p.pars[9].n = 19;   p.pars[9].C = 1.0 / (19 * 19); p.pars[9].PHI = 0;
            Triangle = p;

            p = new FourierParameters();
            p.c0 = 0.0;
            p.K = 0.6366197;
            p.pars = new SubFourierPars[10];
            // Saw uses every harmonic from 1 to 10 with amplitude 1/n. Phase 90 turns the cosine
            // into sin and 270 into −sin, so the signs alternate.
            p.pars[0].n = 1;    p.pars[0].C = 1.0 / 1;   p.pars[0].PHI = 90;
            p.pars[1].n = 2;    p.pars[1].C = 1.0 / 2;   p.pars[1].PHI = 270;
            p.pars[2].n = 3;    p.pars[2].C = 1.0 / 3;   p.pars[2].PHI = 90;
            p.pars[3].n = 4;    p.pars[3].C = 1.0 / 4;   p.pars[3].PHI = 270;
            p.pars[4].n = 5;    p.pars[4].C = 1.0 / 5;   p.pars[4].PHI = 90;
            p.pars[5].n = 6;    p.pars[5].C = 1.0 / 6;   p.pars[5].PHI = 270;
            p.pars[6].n = 7;    p.pars[6].C = 1.0 / 7;   p.pars[6].PHI = 90;
            p.pars[7].n = 8;    p.pars[7].C = 1.0 / 8;   p.pars[7].PHI = 270;
            p.pars[8].n = 9;    p.pars[8].C = 1.0 / 9;   p.pars[8].PHI = 90;
            p.pars[9].n = 10;   p.pars[9].C = 1.0 / 10;  p.pars[9].PHI = 270;
            Saw = p;

            p = new FourierParameters();
            p.c0 = 0.0;
            p.K = 1.2732395;
            p.pars = new SubFourierPars[10];
            // Block uses odd harmonics with amplitude 1/n, and phase 180 negates every second
            // cosine term.
            p.pars[0].n = 1; p.pars[0].C = 1.0 / 1; p.pars[0].PHI = 0;
            p.pars[1].n = 3; p.pars[1].C = 1.0 / 3; p.pars[1].PHI = 180;
            p.pars[2].n = 5; p.pars[2].C = 1.0 / 5; p.pars[2].PHI = 0;
            p.pars[3].n = 7; p.pars[3].C = 1.0 / 7; p.pars[3].PHI = 180;
            p.pars[4].n = 9; p.pars[4].C = 1.0 / 9; p.pars[4].PHI = 0;
            p.pars[5].n = 11; p.pars[5].C = 1.0 / 11; p.pars[5].PHI = 180;
            p.pars[6].n = 13; p.pars[6].C = 1.0 / 13; p.pars[6].PHI = 0;
            p.pars[7].n = 15; p.pars[7].C = 1.0 / 15; p.pars[7].PHI = 180;
            p.pars[8].n = 17; p.pars[8].C = 1.0 / 17; p.pars[8].PHI = 0;
            p.pars[9].n = 19; p.pars[9].C = 1.0 / 19; p.pars[9].PHI = 180;
            Block = p;
        }
    }
}
