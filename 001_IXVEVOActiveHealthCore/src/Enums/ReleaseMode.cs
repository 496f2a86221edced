/*
 * Lists the release channels. UNASSIGNED is returned whenever a stored string matches none of the
 * other names.
 */
namespace IXVEVO.ActiveHealth.Core.Enums
{
	public enum ReleaseMode
	{
        RELEASE_COMMIT, RELEASE_ROLLBACK, PRERELEASE, UNASSIGNED
	}
}
