/*
 * Thrown by the low-pass filters when the cutoff divided by the sample rate exceeds 0.5.
 */
namespace WELRORA.Dsp
{
    [System.Serializable]
    public class CutoffFrequencyTooLargeException : WELRORA.UtilsManaged.WELRORAApplicationException
	{
	    public CutoffFrequencyTooLargeException(string msg) : base(msg)
	    {
	    }
    }
}
