/*
 * The role of a user account, saved as a byte; 0 is unset.
 */
namespace QuateVia.user
{
	public enum UserType : byte
	{
		PARENT = 1,
	}
}
