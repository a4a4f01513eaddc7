/*
 * Extends IFXHPSResponse with Summary and Report texts, as filled by the interface's Diagnosis in
 * demo mode. Dispose only calls the base, which does nothing, and the finalizer is empty.
 */
using System;
using System.Xml.Serialization;

namespace Pelrebex.DALVITIX.TorneMex
{
#pragma warning disable CA1062 // Validate arguments of public methods

    public class IFXHPSDiagnosisResponse : IFXHPSResponse
    {
        private String _summary;
        private String _report;

        public IFXHPSDiagnosisResponse()
            : base()
        {
        }

        ~IFXHPSDiagnosisResponse()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public String Summary
        {
            get { return _summary; }
            set { _summary = value; }
        }

        public String Report
        {
            get { return _report; }
            set { _report = value; }
        }
    }

#pragma warning restore CA1062 // Validate arguments of public methods

}
