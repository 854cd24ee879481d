/*
 * Holds static server access defaults, invite-only entry and a muted-visitor build level, plus
 * their identifier strings.
 */
using UnityEngine;

public class NetworkServerPermissions
{

	public NetworkServerPermissions()
	{
	}

	public static string ACCESS_PERMISSION_ID_STRING = "Access Permission";
	public static string BUILD_ACCESS_LEVEL_ID_STRING = "Access Build Level";

	public static eBuildPermission BuildAccessLevel = eBuildPermission.MutedVisitor;
	public static eAccessPermission AccessPermission = eAccessPermission.InviteOnly;
}
