/*
 * Holds a tagged duration in milliseconds; ToString renders it as, e.g., [turn(500 ms)].
 */
namespace ClientNetworking.Models.GameServer
{
	internal class GameTimer
	{
		public string tag;

		public int durationMilliseconds;

		public override string ToString()
		{
			return string.Format("[{0}({1} ms)]", tag, durationMilliseconds);
		}
	}
}
