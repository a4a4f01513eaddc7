/*
 * Computes an amplitude spectrum. The public FFT copies the real samples into a komplex array with
 * zero imaginary parts, the private FFT transforms that array in place, and the magnitude of each
 * bin is returned. The in-place transform first puts the samples into bit-reversed order, then
 * runs radix-2 butterfly stages whose block size doubles each time.
 */
using System;

namespace WELRORA.Dsp
{
    /// <summary>
    /// Summary description for Spectrum.
    /// </summary>
    public static class Spectrum
    {
        public static double[] FFT(double[] input)
        {
            var data = new komplex[input.Length];
            for (int i = 0; i < input.Length; i++)
            {
                data[i].re = input[i];
                data[i].im = 0.0;
            }
            FFT(data);
            var amplitude = new double[input.Length];
            for (int i = 0; i < input.Length; i++)
            {
                // Magnitude of bin i, with as many bins as input samples; for real input, bins i
                // and N - i are equal.
                amplitude[i] = Math.Sqrt(data[i].re * data[i].re + data[i].im * data[i].im);
            }
            return amplitude;
        }

        private static void FFT(komplex[] data)
        {
            int i, j;
            //  Nach Vorschrift 
            int m = 0;
            // m holds the bit-reversed index of j, and swapping only when j < m exchanges each
            // pair once. For 8 samples, 1 trades with 4 and 3 with 6.
            for (j = 0; j < (data.Length - 1); j++)
            {
                if (j < m)
                {
                    double temp;  //  Vertauschen 
                    temp = data[j].re;
                    data[j].re = data[m].re;
                    data[m].re = temp;
                    temp = data[j].im;
                    data[j].im = data[m].im;
                    data[m].im = temp;
                }
                i = data.Length / 2;
                while (i <= m)
                {
                    m = m - i;
                    i = i / 2;
                    if (m == 0)
                        break;
                }
                m = m + i;
            }

            //  n ist die Anzahl der Schritte Wurzel(1) = ld(N) 
            int n = (int)(Math.Log10(data.Length) / Math.Log10(2));
            int k = 2;           // Teilsummenanzahl in einem Schritt
            for (int s = 0; s < n; ++s)
            {   //  Im jeden Schritt werden die Teilsummen berechnet 
                int offset = 0;          // erster Summationsindex
                // j counts the Length / k blocks of size k, and offset walks through them.
                for (j = data.Length / k; j >= 1; --j)
                {    //  berechne Teilsummen gleichen Gewichts 
                    int bruch_k = k / 2;
                    for (i = 0; i < bruch_k; ++i)
                    {
                        // The twiddle factor cos + i sin of 2 pi i / k multiplies the upper-half
                        // element, which is then added to and subtracted from the lower-half one.
                        // The sign of the sine leaves the magnitudes of real input unchanged.
                        double koef = Math.Cos((i * 2 * Math.PI) / k);
                        double exp = Math.Sin((i * 2 * Math.PI) / k);
                        double kwre = data[offset + i].re + (koef * data[offset + i + bruch_k].re - exp * data[offset + i + bruch_k].im);
                        double kwim = data[offset + i].im + (koef * data[offset + i + bruch_k].im + exp * data[offset + i + bruch_k].re);
                        double b1re = data[offset + i].re - (koef * data[offset + i + bruch_k].re - exp * data[offset + i + bruch_k].im);
                        double b1im = data[offset + i].im - (koef * data[offset + i + bruch_k].im + exp * data[offset + i + bruch_k].re);
                        data[offset + i].re = kwre;
                        data[offset + i].im = kwim;
                        data[offset + i + bruch_k].re = b1re;
                        data[offset + i + bruch_k].im = b1im;
                    }
                    offset += k;   //  Erhöhung des ersten Summationsindex
                }
                k *= 2;        //  Zahl der Teilsummen inkrementieren
            }
        }
    }
}
