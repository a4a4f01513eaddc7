/*
 * Returns the index of the largest value below Length / 2; ties keep the earlier index, and arrays
 * shorter than four give 0.
 */
namespace WELRORA.Dsp
{
    public static class DspFFT
    {
          public static int DetermineFundamentalFrequency(double[] v)
        {
            int maxIndex = 0;
            for (int i = 1; i < v.Length / 2; i++)
            {
                if (v[i] > v[maxIndex]) maxIndex = i;
            }
            return maxIndex;
        }
    }
}
