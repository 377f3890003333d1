/*
 * Migration statuses stored in a signed byte with explicit values 0 through 4.
 */
namespace com.daldedor.studio.contracts.client_migration
{
	public enum PlayerDataMigrationStatus : sbyte
	{
		NO_MIGRATION = 0,
		NOT_MIGRATED = 1,
		MIGRATION_STARTED = 2,
		MIGRATED = 3,
		MIGRATION_FAILURE = 4,
	}
}
