/*
 * Encodes a TCGO data migration request and decodes the two migration responses: one reporting
 * status and one listing what was granted. Status decoding maps the wire enum onto the model enum
 * case by case and throws on any value it does not list. The grant lists are built by indexing
 * into the response vectors and copying each element's fields into new model objects. Invoice ids
 * go through the shared Decoding helper.
 */
using System;
using System.Collections.Generic;
using Google.FlatBuffers;
using ClientNetworking.Models.Migration;

namespace ClientNetworking.Flatbuffers
{
    internal static class Migration
    {
        internal static void EncodeMigrationRequest(FlatBufferBuilder builder, TCGOMigrationRequest request)
        {
            // dryRun is the only field and is a scalar, so the table is created and finished with
            // nothing written beforehand.
            var tcgoMigrationOffset = com.daldedor.studio.contracts.client_migration.MigrateTCGODataRequest.CreateMigrateTCGODataRequest(builder, request.dryRun);

            builder.Finish(tcgoMigrationOffset.Value);
        }

        internal static TCGOMigrationStatusResponse DecodeTCGOMigrationStatusResponse(ByteBuffer bytes)
        {
            var migrationStatusResponse = com.daldedor.studio.contracts.client_migration.GetTCGOMigrationStatusResponse.GetRootAsGetTCGOMigrationStatusResponse(bytes);

            TCGOMigrationStatus migrationStatus;
            // Each wire status maps to the model value of the same name, except MIGRATION_FAILURE,
            // which becomes FAILURE.
            switch (migrationStatusResponse.Status)
            {
                case com.daldedor.studio.contracts.client_migration.PlayerDataMigrationStatus.NO_MIGRATION:
                    migrationStatus = TCGOMigrationStatus.NO_MIGRATION;
                    break;
                case com.daldedor.studio.contracts.client_migration.PlayerDataMigrationStatus.NOT_MIGRATED:
                    migrationStatus = TCGOMigrationStatus.NOT_MIGRATED;
                    break;
                case com.daldedor.studio.contracts.client_migration.PlayerDataMigrationStatus.MIGRATION_STARTED:
                    migrationStatus = TCGOMigrationStatus.MIGRATION_STARTED;
                    break;
                case com.daldedor.studio.contracts.client_migration.PlayerDataMigrationStatus.MIGRATED:
                    migrationStatus = TCGOMigrationStatus.MIGRATED;
                    break;
                case com.daldedor.studio.contracts.client_migration.PlayerDataMigrationStatus.MIGRATION_FAILURE:
                    migrationStatus = TCGOMigrationStatus.FAILURE;
                    break;

                default:
                    // A status not listed above ends decoding with an exception instead of a
                    // default. A value with no enum name formats as its number.
                    throw new Exception(string.Format("Unknown migration status: {0}", migrationStatusResponse.Status));
            }

            var response = new TCGOMigrationStatusResponse();
            response.status = migrationStatus;
            // Invoice ids are read through the shared string-list helper, the same way as in
            // DecodeTCGOMigrationResponse.
            response.migrationInvoiceIds = Decoding.ConvertStringList(
                migrationStatusResponse.MigrationInvoiceIdsLength,
                migrationStatusResponse.MigrationInvoiceIds
            );

            return response;
        }

        internal static TCGOMigrationResponse DecodeTCGOMigrationResponse(ByteBuffer bytes)
        {
            var migrationResponse = com.daldedor.studio.contracts.client_migration.MigrateTCGODataResponse.GetRootAsMigrateTCGODataResponse(bytes);

            var response = new TCGOMigrationResponse();
            response.migrationVersion = migrationResponse.MigrationVersion;

            // The list is given a capacity equal to the vector length, so a response with zero
            // items yields an empty list rather than null.
            response.itemsMigrated = new List<TCGOMigrationGrantedItem>(migrationResponse.ItemsMigratedLength);
            for (var i = 0; i < migrationResponse.ItemsMigratedLength; i++)
            {
                var item = new TCGOMigrationGrantedItem();
                // ItemsMigrated(i) returns a nullable accessor, and Value unwraps it before its
                // fields are read.
                var itemBytes = migrationResponse.ItemsMigrated(i).Value;

                item.itemId = itemBytes.ItemId;
                item.quantity = itemBytes.Quantity;

                response.itemsMigrated.Add(item);
            }

            // Currency grants follow the same index-and-copy pattern as the items loop above.
            response.currencyGranted = new List<TCGOMigrationGrantedCurrency>(migrationResponse.CurrencyGrantedLength);
            for (var i = 0; i < migrationResponse.CurrencyGrantedLength; i++)
            {
                var currency = new TCGOMigrationGrantedCurrency();
                var currencyBytes = migrationResponse.CurrencyGranted(i).Value;

                currency.currencyName = currencyBytes.CurrencyName;
                currency.quantity = currencyBytes.Quantity;

                response.currencyGranted.Add(currency);
            }

            // itemsNotMigrated is assigned as it comes from the accessor, with no conversion.
            response.itemsNotMigrated = migrationResponse.ItemsNotMigrated;

            response.migrationInvoiceIds = Decoding.ConvertStringList(
                migrationResponse.MigrationInvoiceIdsLength,
                migrationResponse.MigrationInvoiceIds
            );

            return response;
        }
    }
}
