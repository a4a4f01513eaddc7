/*
 * Opens grading windows by narrowing the interface-typed result code group, result codes and
 * measurement to their concrete database entity classes and passing them to a new WindowGrading
 * whose first argument is null. One overload grades a measurement, either existing or new
 * according to newmeas; the other grades a sample number under the given grading run settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WELRORA.ApplicationService.Models;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma.Services
    {
    public class GradingWindowServices : IGradingWindowServices
        {
        public Window GetGradingWindow(ISPCResultcodeGroup rcgr, IEnumerable<ISPCResultcode> spcResultCodes, ITester tester, ISPCMeasurement measurement, IMeasurement imeasurement, IMethod method, TestResultType resulttype, bool newmeas)
            {
            // The collection is filled right here, so any code that is not an RCOD_Resultcodes
            // makes Cast throw InvalidCastException before a window is built; the same applies to
            // the casts on the next line.
            var rcs = new System.Collections.ObjectModel.ObservableCollection<RCOD_Resultcodes>(spcResultCodes.Cast<RCOD_Resultcodes>());
            return new WindowGrading(null, (RCGR_ResultcodeGroups)rcgr, rcs, tester, (MEAS_Measurements)measurement, imeasurement, method, resulttype, newmeas);
            }
        public Window GetGradingWindow(ISPCResultcodeGroup rcgr, IEnumerable<ISPCResultcode> spcResultCodes, ITester tester, int samplenr, GradingRunSettings gradingrunsettings, IMethod method, TestResultType resulttype)
            {
            var rcs = new System.Collections.ObjectModel.ObservableCollection<RCOD_Resultcodes>(spcResultCodes.Cast<RCOD_Resultcodes>());
            return new WindowGrading(null, (RCGR_ResultcodeGroups)rcgr, rcs, tester, samplenr, gradingrunsettings, method, resulttype);
            }

        /// <summary>
        /// Reads a static member of WindowGrading, so it reports state shared by the class rather
        /// than that of one window returned above.
        /// </summary>
        public bool GradingWindowEdited => WindowGrading.Edited;
        }
    }
