/*
 * The panels of the login screen; UI events name them by number.
 */
namespace QuateVia.login
{
	public enum LoginScreens
	{
		RegisterUser = 0,
		LoginUser = 1,
		ForgotPassword = 2,
		eula = 3,
		intro = 4,
	}
}
