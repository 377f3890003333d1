/*
 * Lists session flags grouped by name prefix: account attributes, disciplinary bans and mutes, and
 * roles, numbered implicitly from zero.
 */
namespace ClientNetworking
{
	public enum SessionFlag
	{
		AttributeChild,
		AttributeFormerAuth,
		AttributeServerDisconnect,
		DisciplineBanGlobal,
		DisciplineBanVersus,
		DisciplineMuteHard,
		DisciplineMuteSoft,
		RoleAdmin,
		RoleContentOverride,
		RoleDeveloper,
		RoleMarketing,
		RolePlayer,
		RoleQa,
		RoleSupport,
		RoleTimeTraveler,
		RoleUnlocked,
	}
}
