/*
 * Declares the database activity trace switch and a nested empty lock class for LINQtoEntities;
 * the switch's level comes from the configured switch named logDatabaseActivity.
 */
#region Using Directives
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using WELRORA.SPCDatabase;
#endregion

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// LINQtoEntities Class
    /// </summary>
    partial class LINQtoEntities : ITesterRepository, IDisposable, INotifyPropertyChanged
    {
        #region Fields

        private static TraceSwitch tsDatabaseActivity = new TraceSwitch("logDatabaseActivity", "");

        class LockClass 
        {
            public LockClass() { }
        }
        #endregion
    }
}
