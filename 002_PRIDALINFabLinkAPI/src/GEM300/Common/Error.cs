using System;

namespace PRIDALIN.FabLink.API.GEM300.Common
{
    /// <summary>
    /// Represents an error object.
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Error"/> class.
        /// </summary>
        /// <param name="code">Contains the error code defined by the user.</param>
        /// <param name="text">User-defined text that is sent to the remote application.</param>
        public Error(UInt64 code, string text)
        {
            // Null text becomes an empty string, so Text is never null.
            Code = code;
            Text = text ?? String.Empty;
        }

        /// <summary>
        /// Gets the error code define by the user.
        /// </summary>
        public UInt64 Code { get; }

        /// <summary>
        /// Gets user-defined text that is sent to the remote application.
        /// </summary>
        public String Text { get; }
    }
}
