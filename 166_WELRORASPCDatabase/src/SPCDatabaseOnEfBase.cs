/*
 * An abstract base owns one Entity Framework context, built from a fixed SQL Server connection
 * string, for derived classes to query; Dispose releases it.
 */
using System;
using System.Collections.Concurrent;
using System.Data.Entity;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCDatabase {
	public abstract class SPCDatabaseOnEfBase : SimpleINotifyPropertyChangedImplementation, IDisposable {
		protected SPCDatabaseEntities database;

		protected SPCDatabaseOnEfBase() {
			database = new SPCDatabaseEntities("metadata=res://*/SPCDatabase.csdl|res://*/SPCDatabase.ssdl|res://*/SPCDatabase.msl;provider=System.Data.SqlClient;provider connection string='data source=.\\SQLEXPRESS;initial catalog=SPCDatabase;integrated security=True;multipleactiveresultsets=True;App=EntityFramework'");
		}

		public void Dispose() {
			// The null check makes a second Dispose do nothing; afterwards database is null, so
			// DeleteDatabase must come before disposal.
			database?.Dispose();
			database = null;
		}

		public void DeleteDatabase() {
			database.DeleteDatabase();
		}

		#region Log
		/// <summary>
		/// When msg is omitted, CallerMemberName fills in the caller's name; '&gt;' marks sends
		/// here and '&lt;' marks receives in LogReceive.
		/// </summary>
		protected void LogSend([CallerMemberName] string msg = "") {
			Trace.WriteLine(Utils.Timestamp + " > " + GetType().Name + "." + msg);
		}
		protected void LogReceive([CallerMemberName] string msg = "") {
			Trace.WriteLine(Utils.Timestamp + " < " + GetType().Name + "." + msg);
		}
		#endregion
	}
}
