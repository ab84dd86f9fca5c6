/*
 * String constants naming the message headers for user name, password, SID, roles and
 * authentication state.
 */
namespace RemotingExample.Security
{
	public class ChannelSinkHeaders
	{
		public const string USER_NAME_HEADER = "UserNameHeader";				
		public const string PASSWORD_HEADER	= "PasswordHeader";

		public const string SID_HEADER = "SID_Header";
		public const string ROLES_HEADER = "RolesHeader";
		public const string AUTH_STATE_HEADER = "AuthStateHeader";
	}
}
