/*
 * Value type that pairs one sample with its list of field items.
 */
using System.Collections.Generic;

namespace WELRORA.SharedClasses
{
    public struct SampleWithItems
    {
        public ISPCSample Sample { get; set; }
        public IList<ISPCSampleFields> Items { get; set; }
    }
}
