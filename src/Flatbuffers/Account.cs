/*
 * Converts account request models into FlatBuffers messages and decodes FlatBuffers replies back
 * into models. Each Encode method writes into a FlatBufferBuilder passed in by the caller and ends
 * with Finish, so the caller reads the finished bytes from that builder afterward; nothing is
 * returned. String fields are created before any table is started, because a FlatBuffers table
 * cannot be built while other objects are being added. The two private parsers turn request text
 * into contract enums. Auth types must match exactly or an exception is thrown, while device types
 * fall back to UNKNOWN.
 */
using System;
using com.daldedor.studio.contracts.client_account;
using Google.FlatBuffers;

namespace ClientNetworking.Flatbuffers
{
    static class Account
    {

        /// <summary>
        /// Maps the request's auth type text to the contract enum by exact, case-sensitive match.
        /// Anything else, including null (which matches no case), throws ArgumentException, so an
        /// unrecognised value stops encoding.
        /// </summary>
        private static AuthType ParseAuthType(string authType)
        {
            switch (authType)
            {
                case "PCAS3": return AuthType.PCAS3;
                case "PJWT": return AuthType.PJWT;
                case "PTOK": return AuthType.PTOK;
                default: throw new ArgumentException("Invalid auth type: " + authType);
            }
        }

        /// <summary>
        /// Maps device type text to the contract enum, case-sensitively. Unlike ParseAuthType it
        /// never throws: null or unmatched input, for example "ios" or "Windows", yields
        /// DeviceType.UNKNOWN, the same value as the explicit "UNKNOWN" case.
        /// </summary>
        private static DeviceType ParseDeviceType(string deviceType)
        {
            switch (deviceType)
            {
                case "UNKNOWN":      return DeviceType.UNKNOWN;
                case "IOS":          return DeviceType.IOS;
                case "ANDROID":      return DeviceType.ANDROID;
                case "CHROMECAST":   return DeviceType.CHROMECAST;
                case "FIRE_OS":      return DeviceType.FIRE_OS;
                case "WEB":          return DeviceType.WEB;
                case "ROKU_OS":      return DeviceType.ROKU_OS;
                case "WINDOWS":      return DeviceType.WINDOWS;
                case "MAC_OS":       return DeviceType.MAC_OS;
                case "TV_OS":        return DeviceType.TV_OS;
                case "ANDROID_TV":   return DeviceType.ANDROID_TV;
                default:             return DeviceType.UNKNOWN;
            }
        }

        /// <summary>
        /// Uses the generated CreateAuthRequest helper, which starts, fills and ends the table in
        /// one call; the token string must exist first so its offset can be passed in.
        /// ParseAuthType runs as an argument, so a bad auth type throws before the table is begun.
        /// </summary>
        internal static void EncodeAuthRequest(FlatBufferBuilder builder, Models.Account.AuthRequest request)
        {
            var authToken = builder.CreateString(request.AuthToken);
            var payload = com.daldedor.studio.contracts.client_account.AuthRequest
                .CreateAuthRequest(builder, authToken, ParseAuthType(request.AuthType));
            builder.Finish(payload.Value);
        }

        internal static void EncodeLoginRequest(FlatBufferBuilder builder, Models.Account.LoginRequest request)
        {
            var authToken = builder.CreateString(request.AuthToken);
            var clientTypeAccessKey = builder.CreateString(request.ClientTypeAccessKey);
            var deviceType = builder.CreateString(request.DeviceType);
            var deviceModel = builder.CreateString(request.DeviceModel);
            var deviceId = builder.CreateString(request.DeviceId);
            var clientVersion = builder.CreateString(request.ClientVersion);

            // The six string offsets above were created first because no string may be added once
            // StartLoginRequest opens the table.
            com.daldedor.studio.contracts.client_account.LoginRequest.StartLoginRequest(builder);
            com.daldedor.studio.contracts.client_account.LoginRequest.AddAuthToken(builder, authToken);
            // ParseAuthType can throw here, after the table has been started, leaving the builder
            // without a finished message.
            com.daldedor.studio.contracts.client_account.LoginRequest.AddAuthType(builder, ParseAuthType(request.AuthType));
            com.daldedor.studio.contracts.client_account.LoginRequest.AddClientTypeAccessKey(builder, clientTypeAccessKey);
            // Device type goes out as the raw request string here, whereas EncodeRegisterRequest
            // converts it to the DeviceType enum.
            com.daldedor.studio.contracts.client_account.LoginRequest.AddDeviceType(builder, deviceType);
            com.daldedor.studio.contracts.client_account.LoginRequest.AddDeviceModel(builder, deviceModel);
            com.daldedor.studio.contracts.client_account.LoginRequest.AddDeviceId(builder, deviceId);
            com.daldedor.studio.contracts.client_account.LoginRequest.AddClientVersion(builder, clientVersion);

            Offset<com.daldedor.studio.contracts.client_account.LoginRequest> payload = com.daldedor.studio.contracts.client_account.LoginRequest.EndLoginRequest(builder);

            builder.Finish(payload.Value);
        }

        internal static void EncodeRegisterRequest(FlatBufferBuilder builder, Models.Account.RegisterRequest request)
        {
            var clientId = builder.CreateString(request.ClientId);
            var clientTypeAccessKey = builder.CreateString(request.ClientTypeAccessKey);
            var deviceModel = builder.CreateString(request.DeviceModel);
            var deviceId = builder.CreateString(request.DeviceId);
            var clientVersion = builder.CreateString(request.ClientVersion);

            com.daldedor.studio.contracts.client_account.RegisterRequest.StartRegisterRequest(builder);
            com.daldedor.studio.contracts.client_account.RegisterRequest.AddClientId(builder, clientId);
            com.daldedor.studio.contracts.client_account.RegisterRequest.AddClientTypeAccessKey(builder, clientTypeAccessKey);
            // Device type is sent as an enum, so an unrecognised string is sent as UNKNOWN rather
            // than rejected.
            com.daldedor.studio.contracts.client_account.RegisterRequest.AddDeviceType(builder, ParseDeviceType(request.DeviceType));
            com.daldedor.studio.contracts.client_account.RegisterRequest.AddDeviceModel(builder, deviceModel);
            com.daldedor.studio.contracts.client_account.RegisterRequest.AddDeviceId(builder, deviceId);
            com.daldedor.studio.contracts.client_account.RegisterRequest.AddClientVersion(builder, clientVersion);

            Offset<com.daldedor.studio.contracts.client_account.RegisterRequest> payload = com.daldedor.studio.contracts.client_account.RegisterRequest.EndRegisterRequest(builder);
            builder.Finish(payload.Value);
        }

        internal static void EncodeSessionUpdatePayload(FlatBufferBuilder builder, Models.Account.SessionUpdatePayload payload)
        {
            var token = builder.CreateString(payload.Token);
            // This payload type belongs to the client_websocket contract, not client_account,
            // although the model sits with the account models.
            var tokenPayload = com.daldedor.studio.contracts.client_websocket.SessionUpdatePayload.
                CreateSessionUpdatePayload(builder, token);
            builder.Finish(tokenPayload.Value);
        }

        /// <summary>
        /// Wraps the buffer from its current position as the root table and copies both string
        /// fields into an immutable model.
        /// </summary>
        internal static Models.Account.TokenResponse DecodeTokenResponse(ByteBuffer bytes)
        {
            com.daldedor.studio.contracts.client_account.TokenResponse response = com.daldedor.studio.contracts.client_account.TokenResponse.GetRootAsTokenResponse(bytes);
            return new Models.Account.TokenResponse(response.AccessToken, response.AccountData);
        }

        internal static Models.Account.SessionUpdatePayload DecodeSessionUpdatePayload(ByteBuffer bytes)
        {
            com.daldedor.studio.contracts.client_websocket.SessionUpdatePayload payload =
                com.daldedor.studio.contracts.client_websocket.SessionUpdatePayload.GetRootAsSessionUpdatePayload(bytes);
            return new Models.Account.SessionUpdatePayload(payload.Token);
        }
    }
}
