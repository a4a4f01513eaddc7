/*
 * Holds an observable list of reference segments with a referencing flag. It supports clearing,
 * adding a batch, and adding one segment from its index, width, position, transition direction and
 * angle flag.
 */
using System.Collections.Generic;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CoreCondorSigma
{
    public interface IHasReferenceSegments
    {
        DispatchedObservableCollection<ReferenceSegment> ReferenceSegments { get; }

        bool IsReferencing { get; set; }

        void ClearReferenceSegments();

        void AddReferenceSegmentRange(IList<ReferenceSegment> refSegmentList);

        void AddReferenceSegment(uint index, double width, double position, bool blackToWhiteTransition, bool angleFlag);
    }
}
