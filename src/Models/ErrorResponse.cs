/*
 * Collects one or more service errors, optionally with the network exception behind them, and
 * formats them for logs. A JSON reply fills the list through the attributed constructor, while
 * client-side failures build a one-entry list from a single error or from a code and message.
 */
namespace ClientNetworking.Models
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class ErrorResponse
    {
        public readonly List<ServiceError> errors;
        public readonly Exception networkException;

        /// <summary>
        /// Null when the list is empty. The list itself is never null, because every constructor
        /// sets it or throws.
        /// </summary>
        public ServiceError FirstError => (errors.Count == 0) ? null : errors[0];

        [JsonConstructor]
        public ErrorResponse(List<ServiceError> errors)
        {
            // A reply with no errors field arrives here as null, and rejecting it keeps FirstError
            // and ToString from dereferencing a null list.
            this.errors = errors ?? throw new InvalidOperationException("received an empty error list; check that the URL you are using is correct");
        }

        public ErrorResponse(int code, string message, Exception networkException = null)
            : this(new ServiceError(code, message), networkException)
        {
        }

        public ErrorResponse(ServiceError error, Exception networkException = null)
        {
            this.errors = new List<ServiceError>{error};
            this.networkException = networkException;
        }

        /// <summary>
        /// Each error is wrapped in angle brackets and separated by commas, so two errors give
        /// "errors: &lt;code: 1, message: "a"&gt;, &lt;code: 2, message: "b"&gt;", and an empty
        /// list gives "errors: ".
        /// </summary>
        public override string ToString()
        {
            string errString = "";
            foreach (ServiceError err in errors)
            {
                if (errString != "")
                {
                    errString += ", ";
                }
                errString += $"<{err}>";
            }
            return "errors: " + errString;
        }
    }

    public class ServiceError
    {
        public readonly int code;
        public readonly string message;

        public ServiceError(int code, string message)
        {
            this.code = code;
            this.message = message;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}, {2}: \"{3}\"", nameof(code), code, nameof(message), message);
        }
    }
}
