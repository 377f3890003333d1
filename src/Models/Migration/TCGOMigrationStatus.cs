/*
 * Migration progress states, implicitly numbered 0 through 4 in declaration order.
 */
namespace ClientNetworking.Models.Migration
{
	public enum TCGOMigrationStatus
	{
		NO_MIGRATION,
		NOT_MIGRATED,
		MIGRATION_STARTED,
		MIGRATED,
		FAILURE,
	}
}
