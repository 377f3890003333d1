/*
 * Declares a codec contract: a media type, encoding objects into buffers, and decoding buffers
 * into reference types.
 */
using System.Net.Http.Headers;

using ClientNetworking.Util;

namespace ClientNetworking.Codecs
{
	public interface ICodec
	{
		MediaTypeHeaderValue GetMediaType();
		ReusableBuffer Serialize(object value);
		TResponse Deserialize<TResponse>(ReusableBuffer buffer) where TResponse : class;
	}
}
