// ReSharper disable once CheckNamespace
namespace WELRORA.NuGet.NLogBase.Base
{
	/// <summary>
	/// Implements the base function for logging with Nlog
	/// </summary>
	public abstract class LogNLogBase
	{
		/// <summary>
		/// One lock per instance, shared by derived classes so their log calls from several threads
		/// on the same instance run one at a time.
		/// </summary>
		protected readonly object LockObject = new object();

		/// <summary>
		/// Protected so only derived loggers can be created.
		/// </summary>
		protected LogNLogBase()
		{
		}

		/// <summary>
		/// Sends informational messages.
		/// </summary>
		/// <param name="message">The message.</param>
		public abstract void Information(string message);

		/// <summary>
		/// Sends warnings to the console and the log file.
		/// </summary>
		/// <param name="message">The message.</param>
		public abstract void Warning(string message);

		/// <summary>
		/// Sends debug messages to the console and log file.
		/// </summary>
		/// <param name="message">The message.</param>
		public abstract void Debug(string message);

		/// <summary>
		/// Sends error messages to the console and log file.
		/// </summary>
		/// <param name="message">The message.</param>
		public abstract void Error(string message);
	}
}
