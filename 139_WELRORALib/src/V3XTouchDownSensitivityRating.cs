/*
 * Twenty sensitivity levels, S01 to S20, numbered implicitly from 0, so S20 has the value 19.
 */
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [ComVisible(false)]
    public enum V3xTouchDownSensitivityRating
    {
        S01 = 0,
        S02,
	    S03,
	    S04,
	    S05,
	    S06,
	    S07,
	    S08,
	    S09,
	    S10,
	    S11,
	    S12,
	    S13,
	    S14,
	    S15,
	    S16,
	    S17,
	    S18,
	    S19,
	    S20
    };
}
