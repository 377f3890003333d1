using System;

namespace ClientNetworking
{
	/// <summary> Logger for standalone diagnostic tools using this networking library. </summary>
	public class ClientConsoleLogger : IClientLogger
	{
		/// <summary>
		/// Errors and normal messages both go to standard output.
		/// </summary>
		public void Log(string message) => Console.WriteLine(message);
        public void Error(string message) => Console.WriteLine(message);
	}
}
