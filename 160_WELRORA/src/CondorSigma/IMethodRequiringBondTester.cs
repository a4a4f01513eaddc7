using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A method executed on the bond tester with a measurement unit, and edited in its own user
    /// control.
    /// </summary>
    public interface IMethodRequiringBondTester : IMethod
    {
        bool MakePictureBeforeTest { get; set; }
        bool MakePictureAfterTest { get; set; }

        /// <summary>
        /// Runs the method; the flag tells whether the measurement should be stored, and the
        /// measurement may be null.
        /// </summary>
        Task<Tuple<bool, IMeasurement>> ExecAsync(ITester tester, IMeasurementUnit measurementUnit, bool recordFullGraph = false);
        IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset startdatetime);
        UIElement GetUserControlMethod(IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods);
        UIElement GetUserControlAutograding(ISPCResultcodeGroup resultcodeGroup, ISPCDataProviderInterface dataProviderInterface);
    }
}
