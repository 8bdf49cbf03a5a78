// Stand-in for the list of revoked licences (PLAN.md §5.2). The list is not part of the project; no key gets past
// the key check anyway, so nothing is listed.
internal static class LicenseBlacklist
{
	internal static bool IsBlacklisted(string licenseName, string licenseCode)
	{
		return false;
	}
}
