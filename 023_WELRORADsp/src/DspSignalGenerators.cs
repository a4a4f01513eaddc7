/*
 * Generates test signals, each as a new array of size samples: impulse, cosine, sine, square,
 * step, decaying exponential, noise, a two-exponential pulse and a damped oscillation. fs is the
 * sampling rate and f0 the frequency, so sample k lies at time k/fs; nd is the sample where
 * delayed signals start.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.Dsp
{
    public static class DspSignalGenerators
    {
        public static double[] Impuls(int size, int nd, double Ampl)
        {
            double[] res = new double[size];
            for (int k = 0; k < size; k++)
            {
                res[k] = 0;
            }
            // nd must lie in 0..size−1.
            res[nd] = Ampl;
            return res;
        }

        public static double[] Cos(int size, int nd, double fs, double f0, double Ampl, int phase)
        {
            double fase = (double)phase * Math.PI / (double)180;
            double w0 = (double)2.0 * Math.PI * f0;
            double[] res = new double[size];
            for (int k = 0; k < res.Length; k++)
            {
                res[k] = Ampl * Math.Cos(w0 * k / fs - fase);
            }
            return res;
        }

        public static double[] Sin(int size, int nd, double fs, double f0, double Ampl)
        {
            double[] res = new double[size];
            double w0 = (double)2.0 * Math.PI * f0;
            for (int k = 0; k < size; k++)
            {
                res[k] = Ampl * Math.Sin(w0 * k / fs);
            }
            return res;
        }

        public static double[] BlockWave(int size, double fs, double f0, double Ampl)
        {
            double femp = 2.0 * Math.PI * f0 / fs; 
            double[] res = new double[size];
            for (int k = 0; k < size; k++)
            {
                // Takes the sign of the cosine, giving ±Ampl, and gives 0 only where the cosine is
                // exactly zero.
                res[k] = Ampl * Math.Sign(Math.Cos(femp * k));
            }
            return res;
        }


        public static double[] Step(int size, int nd, double Ampl)
        {
            double[] res = new double[size];
            // nd may equal size, which gives all zeros; a larger nd makes the first loop run past
            // the end.
            for (int k = 0; k < nd; k++)
            {
                res[k] = 0;
            }
            for (int k = nd; k < size; k++)
            {
                res[k] = Ampl;
            }
            return res;
        }

        public static double[] PowerofE(int size, int nd, double Ampl, double df)
        {
            double[] res = new double[size];
            for (int k = 0; k < nd; k++)
            {
                res[k] = 0;
            }
            for (int k = nd; k < size; k++)
            {
                double arg = (double)(df * (k - nd));
                // Once arg exceeds 30, the sample is written as 0. With df = 0.5 that starts at k
                // = nd+61.
                if (arg > 30)
                {
                    res[k] = 0.0;
                }
                else
                {
                    res[k] = (double)(Ampl * Math.Exp(-arg));
                }
            }
            return res;
        }

        public static double[] Noise(int size, double Ampl)
        {
            double ampl = 2 * Ampl;

            double[] res = new double[size];
            for (int k = 0; k < size; ++k)
            {
                // Ampl − 2·Ampl·r maps r = 0 to Ampl and r = 1 to −Ampl, so the noise is centred
                // on zero.
                res[k] = Ampl - ampl * Utils.Random.NextDouble();
            }
            return res;
        }

        /// <summary>
        /// U(t) = Ampl * (e^(-d1*(t-ts)) - e^(-d2*(t-ts)))
        /// </summary>
        public static double[] Crpuls2(int size, int nd, double ts, double Ampl, double d1, double d2)
        {
            if ((nd < 0) || (nd > (size - 1)))
            {
                return null;
            }
            // Requiring d1 ≤ d2 keeps e^(−d1·t) ≥ e^(−d2·t) for t ≥ 0, so the pulse keeps the sign
            // of Ampl. An invalid nd or d1 > d2 returns null instead of an array.
            if (d1 > d2)
            {
                return null;
            }
            double[] res = new double[size];
            for (int k = 0; k < nd; k++)
            {
                res[k] = 0;
            }
            for (int k = nd; k < size; k++)
            {
                // tf is one less than the offset from nd, so sample nd uses t = −ts and sample
                // nd+1 uses t = 0, where the value is 0.
                int tf = k - nd - 1;
                double exp1 = d1 * tf * ts;
                double exp2 = d2 * tf * ts;
                res[k] = (double)(Ampl * (Math.Exp(-exp1) - Math.Exp(-exp2)));
            }
            return res;
        }

        public static double[] OscFreq(int size, int nd, double fs, double f0, double beta, double Ampl)
        {
            // A sine at w0·√(1−β²) damped by e^(−β·w0·t), then scaled so its largest positive
            // sample equals Ampl. β above 1 makes the root NaN. If no sample exceeds zero, maxV
            // stays 0 and the scale factor is not finite.
            double fb = Math.Sqrt(1.0 - beta * beta);
            double w0 = 2.0 * Math.PI * f0;
            double[] res = new double[size];
            for (int k = 0; k < nd; k++)
            {
                res[k] = 0;
            }
            double maxV = 0;
            for (int k = nd; k < size; k++)
            {
                double arg = (double)(k - nd) / fs;
                res[k] = Math.Exp(-beta * w0 * arg);
                res[k] *= Math.Sin(w0 * fb * arg);
                if (maxV < res[k])
                {
                    maxV = res[k];
                }
            }
            for (int k = 0; k < size; k++)
            {
                res[k] *= Ampl / maxV;
            }
            return res;
        }
    }
}
