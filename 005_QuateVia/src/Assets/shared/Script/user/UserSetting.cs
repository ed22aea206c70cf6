/*
 * Lists per-user settings; only one, numbered 1, exists.
 */
namespace Assets.shared.Script.user
{
    public enum UserSetting
    {
        AskForPasswordInPlayerManager = 1,
    }
}
