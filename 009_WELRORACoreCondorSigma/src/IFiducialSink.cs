/*
 * Raises FiducialAnalyzed whenever a new fiducial analysis becomes available.
 */
using WELRORA.SigmaInterfaces;
using System;


namespace WELRORA.CoreCondorSigma
{
    public interface IFiducialSink
    {
        event EventHandler<NewFiducialAnalyzedEventArgs> FiducialAnalyzed;
    }
}
