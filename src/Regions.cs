/*
 * Holds AWS region identifiers as string constants in the lowercase, hyphenated form AWS uses,
 * such as us-east-1 for US East (N. Virginia).
 */
namespace ClientNetworking
{
	/// <summary>
	/// List of aws regions names
	/// </summary>
	public static class Regions
	{
		public const string UsEast1 = "us-east-1";
		public const string UsWest2 = "us-west-2";
		public const string EuWest1 = "eu-west-1";
		public const string EuCentral1 = "eu-central-1";
		public const string ApNortheast1 = "ap-northeast-1";
		public const string ApSoutheast2 = "ap-southeast-2";
	}
}
