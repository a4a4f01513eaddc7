/*
 * Supplies the stored samples as a list of V3xSample.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [ComVisible(false)]
    public interface ISampleStore
    {
        List<V3xSample> getData();
    }
}
