/*
 * Checks pure client rules without a server: stage lookup by name, StudioJwt claim and flag
 * parsing, the Alteration diff between two tokens, STOMP frame parsing from a buffer, and
 * JwtUtil's base64url decoding. Jwt builds an unsigned token with a fixed header segment, the
 * claims as the middle segment and an empty signature, so only the claims vary per test.
 */
using System;
using System.Linq;
using System.Text;
using ClientNetworking;
using ClientNetworking.Stomp;
using ClientNetworking.Util;
using Xunit;

public class TokenAndStageRulesTests
{
    /// <summary>
    /// Base64url form: '=' padding is stripped, '+' becomes '-', '/' becomes '_', and the trailing
    /// dot leaves the signature empty.
    /// </summary>
    internal static string Jwt(string claimsJson) =>
        "eyJhbGciOiJub25lIn0." + Convert.ToBase64String(Encoding.UTF8.GetBytes(claimsJson)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".";

    [Fact]
    public void FindStageResolvesAliasesIgnoringCaseAndRejectsUnknownNames()
    {
        Assert.Equal("studio-dev", Stages.FindStage("DEV").Name);
        Assert.Equal("studio-prod", Stages.FindStage("Studio-Prod").Name);
        Assert.Equal("ide", Stages.FindStage("ide").Name);
        Assert.Equal("studio-sandbox", Stages.FindStage("studio-sandbox").Name);
        // Lookup is case-insensitive, but "sandbox" alone is not an alias, so only full or listed
        // names resolve.
        Assert.Null(Stages.FindStage("sandbox"));
        Assert.Null(Stages.FindStage("nowhere"));
    }

    [Fact]
    public void StudioJwtReadsClaimsAndFlagsWithAndWithoutExpiry()
    {
        long past = DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeSeconds();
        long future = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
        // Claim values are strings; in "dat", DBG carries an already-passed time and DMS a future
        // one, XYZ is unknown, and RQA has an unparseable suffix. The assertions below show DBG,
        // XYZ and RQA read as false while DMS stays set.
        var jwt = new StudioJwt(Jwt($"{{\"sub\":\"acc-1\",\"tof\":\"-30\",\"exp\":\"{future}\",\"iat\":\"{past}\",\"dat\":\"RAD,RPL,DBG-{past},DMS-{future},XYZ,RQA-bad\"}}"));

        Assert.Equal("acc-1", jwt.AccountId);
        // "tof" of "-30" becomes minus 30 seconds.
        Assert.Equal(TimeSpan.FromSeconds(-30), jwt.TimeOffset);
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(future).DateTime, jwt.Expiration);
        Assert.True(jwt.Flags[SessionFlag.RoleAdmin]);
        Assert.False(jwt.Flags[SessionFlag.DisciplineBanGlobal]);
        Assert.True(jwt.Flags["DMS"]);
        Assert.False(jwt.Flags["XYZ"]);
        Assert.False(jwt.Flags[SessionFlag.RoleQa]);
        Assert.Equal(new[] { SessionFlag.DisciplineMuteSoft }, jwt.Flags.Disciplines.ToArray());
        // Of the listed flags, only RAD appears in the header data.
        Assert.Equal("RAD", jwt.UserFlagsHeaderData);
        // With no "dat" claim, Flags is null rather than empty.
        Assert.Null(new StudioJwt(Jwt("{\"sub\":\"a\"}")).Flags);
    }

    [Fact]
    public void AlterationListsChangedClaimsAndFlagsOnly()
    {
        // Between the two tokens: "sub" is unchanged, "sn" changes, "tof" appears, and "dat" swaps
        // DBG for RQA while RAD stays.
        var before = new StudioJwt(Jwt("{\"sub\":\"a\",\"sn\":\"Old\",\"dat\":\"RAD,DBG\"}"));
        var after = new StudioJwt(Jwt("{\"sub\":\"a\",\"tof\":\"5\",\"sn\":\"New\",\"dat\":\"RAD,RQA\"}"));

        var claims = Alteration<string, string>.CollectAlteredClaims(before, after).ToDictionary(a => a.Name);
        Assert.Equal(new[] { "dat", "sn", "tof" }, claims.Keys.OrderBy(k => k));
        Assert.Equal("Old", claims["sn"].FormerValue);
        // A claim absent before has a null former value.
        Assert.Null(claims["tof"].FormerValue);

        var flags = Alteration<SessionFlag, bool>.CollectAlteredFlags(before, after).ToDictionary(a => a.Name, a => a.NewValue);
        // Only DBG (now false) and RQA (now true) count; RAD is unchanged and left out.
        Assert.Equal(2, flags.Count);
        Assert.False(flags[SessionFlag.DisciplineBanGlobal]);
        Assert.True(flags[SessionFlag.RoleQa]);
        // A token with no flags at all yields no flag alterations.
        Assert.Empty(Alteration<SessionFlag, bool>.CollectAlteredFlags(new StudioJwt(Jwt("{}")), after));
    }

    private static StompFrame Parse(string text)
    {
        var buffer = new ReusableBuffer(256);
        var bytes = Encoding.UTF8.GetBytes(text);
        buffer.Stream.Write(bytes, 0, bytes.Length);
        // Rewind is needed so the parser reads from the start of the bytes just written.
        buffer.Rewind();
        return StompParser.ParseFrame(buffer);
    }

    [Fact]
    public async System.Threading.Tasks.Task StompParserReadsMessageReceiptAndConnectedFrames()
    {
        // The first line ends in CR LF, and "other:x:y" shows that a header value may contain a
        // colon.
        var message = Parse("MESSAGE\r\npay:PingPayload\ncontent-type:application/json\nreceipt:7\nother:x:y\n\n{}\0");
        Assert.Equal(("MESSAGE", "PingPayload", "application/json", "7"), (message.Command, message.Payload, message.ContentType, message.Receipt));
        // The "receipt" header fills Receipt; only "receipt-id" fills ReceiptId, as the next frame
        // shows.
        Assert.Null(message.ReceiptId);

        var receipt = Parse("RECEIPT\nreceipt-id:42\n\n\0");
        Assert.Equal(42, receipt.ReceiptId);

        var connected = Parse("CONNECTED\nx-instance:node-1\nversion:1.2\n\n\0");
        Assert.Equal("node-1", connected.InstanceId);

        // An unknown command and a header line without a colon both throw.
        Assert.Throws<InvalidOperationException>(() => Parse("HELLO\n\n\0"));
        Assert.Throws<InvalidOperationException>(() => Parse("MESSAGE\nno-colon\n\n\0"));
        // A frame with no NUL terminator must still finish, by returning or throwing, within 5 s
        // instead of hanging.
        var unterminated = System.Threading.Tasks.Task.Run(() => Parse("RECEIPT\nreceipt:7"));
        Assert.Same(unterminated, await System.Threading.Tasks.Task.WhenAny(unterminated, System.Threading.Tasks.Task.Delay(5000)));
    }

    [Fact]
    public void JwtDecodeRestoresPaddingAndRejectsImpossibleLengths()
    {
        // "YWI" has length 3, so one '=' is restored; "YQ" needs two and "YWJj" none.
        Assert.Equal("ab", JwtUtil.Decode("YWI"));
        Assert.Equal("a", JwtUtil.Decode("YQ"));
        Assert.Equal("abc", JwtUtil.Decode("YWJj"));
        Assert.Equal("\u00ff\u00fe", JwtUtil.Decode("w7_Dvg"));
        // Length 5 leaves a remainder of 1 when divided by 4, which no base64 input can have, so
        // it throws.
        Assert.Throws<FormatException>(() => JwtUtil.Decode("YWJjZ"));
    }
}
