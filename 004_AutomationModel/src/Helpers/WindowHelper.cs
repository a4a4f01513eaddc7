using AutomationModel.Entries;
using System;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;

namespace AutomationModel.Helpers
{
    public static class WindowHelper
    {
        /// <summary>
        /// Callback used to make the main tester screen reload.
        /// </summary>
        public static Action ReloadMainTesterScreen { get; set; } = null;
    }
}
