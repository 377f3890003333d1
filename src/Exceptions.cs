using System;

namespace ClientNetworking
{
    /// <summary>
    /// Helpers that unwrap task exceptions for logging.
    /// </summary>
    internal static class Exceptions
    {
        /// <summary>
        /// Create a short summary message for an exception
        /// </summary>
        /// <param name="ex">The exception to summarize</param>
        /// <returns>Summary string</returns>
        public static string Summarize(Exception ex)
        {
            return Cleanup(ex).Message;
        }

        /// <summary>
        /// Peels nested AggregateExceptions down to the first inner exception; any other exception
        /// is returned unchanged.
        /// </summary>
        public static Exception Cleanup(Exception ex)
        {
            while (ex is AggregateException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            return ex;
        }
    }
}
