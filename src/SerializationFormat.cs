/*
 * Chooses between FlatBuffers binary encoding and JSON text encoding.
 */
namespace ClientNetworking
{
	public enum SerializationFormat
	{
		FlatBuffers,
		JSON,
	}
}
