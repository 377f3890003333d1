/*
 * Encodes user data-store get, save and overwrite requests as FlatBuffers tables, and decodes the
 * get and write responses into model objects. Each encoder creates the key string and data vector
 * before the table that points at them, then calls Finish to make that table the root.
 */
using ClientNetworking.Models.User;
using Google.FlatBuffers;

namespace ClientNetworking.Flatbuffers
{
    internal static class UserData
    {
        internal static void EncodeDataStoreGetRequest(FlatBufferBuilder builder, DataStoreGetRequest request)
        {
            var keyOffset = builder.CreateString(request.key);
            var offset = com.daldedor.studio.contracts.client_user.UserDataGetRequest.CreateUserDataGetRequest(builder, keyOffset);
            builder.Finish(offset.Value);
        }

        internal static void EncodeDataStoreSaveRequest(FlatBufferBuilder builder, DataStoreSaveRequest request)
        {
            var keyOffset = builder.CreateString(request.key);
            // The data bytes are copied into the builder as a vector before the request table is
            // started.
            var dataOffset = builder.CreateByteArray(request.data);
            // Unlike Overwrite, Save also passes request.expectedVersion alongside the key and
            // data.
            var offset = com.daldedor.studio.contracts.client_user.UserDataSaveRequest.CreateUserDataSaveRequest(builder, keyOffset, dataOffset, request.expectedVersion);
            builder.Finish(offset.Value);
        }

        internal static void EncodeDataStoreOverwriteRequest(FlatBufferBuilder builder, DataStoreOverwriteRequest request)
        {
            var keyOffset = builder.CreateString(request.key);
            var dataOffset = builder.CreateByteArray(request.data);
            // No version field is written here, which is the only difference from the Save
            // encoder.
            var offset = com.daldedor.studio.contracts.client_user.UserDataOverwriteRequest.CreateUserDataOverwriteRequest(builder, keyOffset, dataOffset);
            builder.Finish(offset.Value);
        }

        internal static DataStoreGetResponse DecodeDataStoreGetResponse(ByteBuffer bytes)
        {
            var payload = com.daldedor.studio.contracts.client_user.UserDataGetResponse.GetRootAsUserDataGetResponse(bytes);
            // The data vector is copied into a managed byte array, so the model does not reference
            // the ByteBuffer.
            var data = payload.GetDataArray();

            return new DataStoreGetResponse
            {
                key = payload.Key,
                data = data,
                version = payload.Version
            };
        }

        internal static DataStorePutResponse DecodeDataStorePutResponse(ByteBuffer bytes)
        {
            // Save and overwrite share one response table, UserDataWriteResponse. Its Version is
            // mapped to newVersion.
            var payload = com.daldedor.studio.contracts.client_user.UserDataWriteResponse.GetRootAsUserDataWriteResponse(bytes);

            return new DataStorePutResponse
            {
                key = payload.Key,
                newVersion = payload.Version
            };
        }
    }
}
