/*
 * Holds an incoming game payload with two readers: AsString decodes the bytes as UTF-8, and AsJson
 * deserializes the same bytes.
 */
using System.Collections.Generic;
using System.Text;
using ClientNetworking.Util;
using Newtonsoft.Json;

namespace ClientNetworking.Models.GameServer
{
	public class PlayerMessage
	{
		public string gameId;

		public byte[] message;

		/// <summary>
		/// Lets Json.NET fill this internal field even though it is not public.
		/// </summary>
		[JsonProperty]
		internal List<GameTimer> timers;

		public string AsString()
		{
			return Encoding.UTF8.GetString(message);
		}

		public T AsJson<T>()
		{
			return Utils.FromJsonBytes<T>(message);
		}
	}
}
