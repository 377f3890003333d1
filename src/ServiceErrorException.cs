using System;
using System.Net;

using ClientNetworking.Models;

namespace ClientNetworking
{
	/// <summary>
	/// This class encapsulates HTTP errors for Studio Services API calls.  It is thrown for
	/// REST 4xx and 5xx responses and surfaces the Studio Services normalized body.
	/// </summary>
	public class ServiceErrorException : Exception
	{
		/// <summary> The HTTP status code that indicated failure. </summary>
		public HttpStatusCode StatusCode { get; }
		/// <summary> Body of the REST request that failed. </summary>
		public ErrorResponse ErrorResponse { get; }

		/// <summary>
		/// Reports the numeric status, for example "Service error, HTTP status 404: ..." with the
		/// error body's own string form after it.
		/// </summary>
		public override string Message => $"Service error, HTTP status {(int)StatusCode}: {ErrorResponse}";

		/// <summary>
		/// The base exception message is not set; the Message override above supplies the text.
		/// </summary>
		public ServiceErrorException(HttpStatusCode status, ErrorResponse error)
		{
			StatusCode = status;
			ErrorResponse = error;
		}
	}
}
