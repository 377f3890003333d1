/*
 * Wraps an outgoing game payload as bytes, together with its game id and an optional metadata
 * string capped at 80 characters.
 */
using ClientNetworking.Util;
using Newtonsoft.Json;

namespace ClientNetworking.Models.GameServer
{
	public class GameMessage
	{
		public string gameId;

		public byte[] message;

		private const int MetadataMaxLength = 80;
		private string _metadata;

		public string metadata {
			get { return _metadata;}
			// A 100-character value keeps only its first 80 characters; null and shorter values
			// pass through unchanged.
			set { _metadata = (value != null && value.Length > MetadataMaxLength) ? value.Substring(0, MetadataMaxLength) : value; }
		}

		public static GameMessage FromJson<T>(string gameId, T message, string metadata = null)
		{
			return new GameMessage { gameId = gameId, message = Util.Utils.ToJsonBytes(message), metadata = metadata };
		}
	}
}
