using System;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Savapi exception, this is the base exception type for all savapi related exception. If one of the
    /// <see cref="Savapi"/> or the <see cref="Scanner"/> class has trouble, this is the exception that is thrown.
    /// This means it can also be thrown from the constructor of the Scanner. This might happen if
    /// you are trying to instantiate the Scanner on a null Savapi object.
    /// </summary>
    public class SavapiException : Exception
    {
        /// <summary>
        /// The exception text
        /// </summary>
        private string message;

        /// <summary>
        /// Creates a new savapi exception
        /// </summary>
        /// <param name="status">
        /// The status code for this exception
        /// </param>
        public SavapiException(Status status)
        {
            // The message is built once here, so later changes to Code do not affect Message.
            Code = status;
            message = "Status: " + status;
        }

        /// <summary>
        /// Creates a new savapi exception with a custom message
        /// </summary>
        /// <param name="message">
        /// The exceptions message
        /// </param>
        /// <param name="status">
        /// The status code for this exception
        /// </param>
        public SavapiException(string message, Status status)
        {
            Code = status;
            // No separator is inserted, so the custom message should end with its own space or
            // punctuation.
            this.message = message + "Status: " + status;
        }
            /// <summary>
            /// Reimplementation of the Message property
            /// </summary>
        public override string Message
        {
            get { return message; }
        }

        /// <summary>
        /// The status code for this exception
        /// </summary>
        public Status Code { get; set; }
    }
}
