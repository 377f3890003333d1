/*
 * Checks FlatbuffersCodec against the generated contract classes in both directions. Requests
 * serialized by the codec are read back with the contract accessors, and replies built with
 * FlatBufferBuilder and the contract Create methods are decoded into model objects. Decode turns a
 * finished builder into the ReusableBuffer form the codec reads from.
 */
using System.Collections.Generic;
using System.Linq;
using ClientNetworking.Codecs;
using ClientNetworking.Models;
using ClientNetworking.Models.Config;
using ClientNetworking.Models.Inventory;
using ClientNetworking.Models.Matchmaking;
using ClientNetworking.Util;
using Google.FlatBuffers;
using Xunit;
using Contracts = com.daldedor.studio.contracts;

public class FlatbuffersCodecTests
{
    private readonly FlatbuffersCodec _codec = new FlatbuffersCodec();

    /// <summary>
    /// SizedByteArray copies only the finished bytes; Rewind follows the write so the codec starts
    /// reading at the written data.
    /// </summary>
    private T Decode<T>(FlatBufferBuilder builder) where T : class
    {
        var bytes = builder.SizedByteArray();
        var buffer = new ReusableBuffer(bytes.Length);
        buffer.Stream.Write(bytes, 0, bytes.Length);
        buffer.Rewind();
        return _codec.Deserialize<T>(buffer);
    }

    [Fact]
    public void RequestWithNestedTableAndByteArraysIsReadBackByTheContracts()
    {
        var invitation = new DirectMatchInvitation("acc-a", "mm-1", 1234, "1.0.0", -60, new byte[] { 1, 2 }, new byte[] { 9 });
        // The request nests an invitation table and carries three byte arrays; ContentSegment is
        // copied into an array because ByteBuffer is built over one.
        var encoded = _codec.Serialize(new AcceptDirectMatch(77, invitation, new byte[] { 5, 6, 7 }));

        var table = Contracts.client_matchmaker.AcceptDirectMatch.GetRootAsAcceptDirectMatch(new ByteBuffer(encoded.ContentSegment.ToArray()));
        Assert.Equal(77, table.Txid);
        Assert.Equal(new byte[] { 5, 6, 7 }, table.GetContextArray());
        var read = table.Invitation.Value;
        // Every scalar and string of the nested table must come through, including the negative
        // time offset of -60.
        Assert.Equal(("acc-a", "mm-1", 1234L, "1.0.0", -60L), (read.SourceAccountId, read.MmToken, read.IssuedAt, read.ClientVersion, read.TimeOffsetSeconds));
        Assert.Equal(new byte[] { 1, 2 }, read.GetSharedContextArray());
        Assert.Equal(new byte[] { 9 }, read.GetSignatureArray());

        // Items is a vector of structs; index 1 checks that the second item keeps hi 4, lo 5 and
        // count 6.
        var update = _codec.Serialize(new UpdateCollectionRequest("c-1", "Deck", new List<CountedItem> { new CountedItem(1, 2, 3), new CountedItem(4, 5, 6) }, "meta"));
        var collection = Contracts.client_inventory.UpdateCollectionRequest.GetRootAsUpdateCollectionRequest(new ByteBuffer(update.ContentSegment.ToArray()));
        Assert.Equal(("c-1", "Deck", "meta", 2), (collection.CollectionId, collection.Name, collection.Metadata, collection.ItemsLength));
        Assert.Equal((4L, 5L, 6), (collection.Items(1).Value.Hi, collection.Items(1).Value.Lo, collection.Items(1).Value.Count));
    }

    [Fact]
    public void RepliesBuiltWithTheContractsDecodeIntoModels()
    {
        var b = new FlatBufferBuilder(256);
        // FlatBuffers needs child strings, tables and vectors written before the table that refers
        // to them, so the vectors are created first and Finish comes last.
        var items = Contracts.client_inventory.GetInventoryResponse.CreateItemsVector(b, new[]
        {
            Contracts.client_models.PlayerItem.CreatePlayerItem(b, 1, 2, 3),
            Contracts.client_models.PlayerItem.CreatePlayerItem(b, 7, 8, 9),
        });
        var currencies = Contracts.client_inventory.GetInventoryResponse.CreateCurrenciesVector(b, new[]
        {
            Contracts.client_commerce.CurrencyStackInfo.CreateCurrencyStackInfo(b, b.CreateString("gold"), 50),
        });
        b.Finish(Contracts.client_inventory.GetInventoryResponse.CreateGetInventoryResponse(b, items, 12, currencies).Value);
        var inventory = Decode<GetInventoryResponse>(b);
        Assert.Equal(12, inventory.version);
        Assert.Equal(new[] { (1L, 2L, 3), (7L, 8L, 9) }, inventory.items.Select(i => (i.hi, i.lo, i.count)));
        Assert.Equal(("gold", 50L), (inventory.currencies.Single().name, inventory.currencies.Single().quantity));

        b = new FlatBufferBuilder(128);
        var ids = Contracts.client_config.ListClientVersionsResponse.CreateClientVersionIdsVector(b, new[] { b.CreateString("1.0"), b.CreateString("1.1") });
        // The alias string pairs must decode into a dictionary keyed by the first string of each
        // pair.
        var aliases = Contracts.client_config.ListClientVersionsResponse.CreateAliasesVector(b, new[]
        {
            Contracts.client_base.StringPair.CreateStringPair(b, b.CreateString("latest"), b.CreateString("1.1")),
            Contracts.client_base.StringPair.CreateStringPair(b, b.CreateString("stable"), b.CreateString("1.0")),
        });
        b.Finish(Contracts.client_config.ListClientVersionsResponse.CreateListClientVersionsResponse(b, ids, aliases).Value);
        var versions = Decode<ListClientVersionsResponse>(b);
        Assert.Equal(new[] { "1.0", "1.1" }, versions.ClientVersionIds);
        Assert.Equal(new Dictionary<string, string> { ["latest"] = "1.1", ["stable"] = "1.0" }, versions.VersionAliases);

        b = new FlatBufferBuilder(64);
        // FirstError exposes the code and message of the first entry in the errors vector.
        var errors = Contracts.client_errors.ErrorResponse.CreateErrorsVector(b, new[]
        {
            Contracts.client_errors.ServiceError.CreateServiceError(b, 12002, b.CreateString("version conflict")),
        });
        b.Finish(Contracts.client_errors.ErrorResponse.CreateErrorResponse(b, errors).Value);
        var error = Decode<ErrorResponse>(b);
        Assert.Equal((12002, "version conflict"), (error.FirstError.code, error.FirstError.message));
    }
}
