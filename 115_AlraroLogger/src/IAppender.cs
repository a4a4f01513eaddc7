using System.Xml.Serialization;

namespace Alraro.Logger
{
	/// <summary>
	/// Defines interface of a AlraroLogger appender
	/// </summary>
	public interface IAppender : IXmlSerializable
	{
        /// <summary>
        /// Gets the severity.
        /// </summary>
        /// <value>
        /// The severity.
        /// </value>
		Severity Severity { get; }

        /// <summary>
        /// Dispose appender, e.g. close files
        /// </summary>
        void Dispose();

        /// <summary>
        /// Add log message to appender.
        /// Write message to output e.g. file or console application
        /// </summary>
        /// <param name="msg">The MSG.</param>
        void AddMessage(LogMessage msg);

        /// <summary>
        /// Initializes this instance.
        /// </summary>
		void Start();

        /// <summary>
        /// Sets the severity.
        /// </summary>
        /// <param name="severity">The severity.</param>
		void SetSeverity(Severity severity);
	}
}
