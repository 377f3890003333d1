/*
 * Encodes requests for a profile owner's data, either for selected keys or for all of them, and
 * decodes the key/value response. Both requests write the owner string before the table, and the
 * keyed request also packs its keys into a vector first. ReadProfileKeyValue is the per-element
 * mapper that DecodeProfileDataGetResponse hands to the shared list converter.
 */
using System;
using Google.FlatBuffers;
using ClientNetworking.Models.Profile;

namespace ClientNetworking.Flatbuffers
{
    internal static class Profile
    {
        internal static void EncodeProfileDataGetRequest(FlatBufferBuilder builder, ProfileDataGetRequest request)
        {
            var ownerOffset = builder.CreateString(request.owner);

            // Each key becomes a string offset, and those offsets are then packed into the keys
            // vector. Both steps must finish before CreateProfileDataGetRequest opens its table.
            var keysOffsets = builder.CreateStrings(request.keys, "Profile key cannot be null");
            var keysOffset = com.daldedor.studio.contracts.client_profile.ProfileDataGetRequest.CreateKeysVector(builder, keysOffsets);

            var profileDataOffset = com.daldedor.studio.contracts.client_profile.ProfileDataGetRequest.CreateProfileDataGetRequest(
                                        builder,
                                        ownerOffset,
                                        keysOffset);

            builder.Finish(profileDataOffset.Value);
        }

        /// <summary>
        /// Works like the keyed request, minus the keys vector, so only the owner string precedes
        /// the table.
        /// </summary>
        internal static void EncodeProfileDataGetAllRequest(FlatBufferBuilder builder, ProfileDataGetAllRequest request)
        {
            var ownerOffset = builder.CreateString(request.owner);

            var profileDataOffset = com.daldedor.studio.contracts.client_profile.ProfileDataGetAllRequest.CreateProfileDataGetAllRequest(
                                        builder,
                                        ownerOffset);

            builder.Finish(profileDataOffset.Value);
        }

        internal static ProfileDataGetResponse DecodeProfileDataGetResponse(ByteBuffer bytes)
        {
            var response = com.daldedor.studio.contracts.client_profile.ProfileDataGetResponse.GetRootAsProfileDataGetResponse(bytes);

            // Each element of the profile vector is mapped by ReadProfileKeyValue through the
            // shared converter.
            var keyValues = Decoding.ConvertList(
                response.ProfileLength,
                response.Profile,
                ReadProfileKeyValue);

            return new ProfileDataGetResponse
            {
                owner = response.Owner,
                profile = keyValues
            };
        }

        /// <summary>
        /// Copies key, data and version from one wire entry without validating them.
        /// </summary>
        internal static ProfileKeyValue ReadProfileKeyValue(com.daldedor.studio.contracts.client_profile.ProfileKeyValue profile)
        {
            return new ProfileKeyValue
            {
                key = profile.Key,
                data = profile.Data,
                version = profile.Version
            };
        }
    }
}
