/*
 * Names three password window modes, numbered 0, 1 and 2 by default.
 */
namespace Minolin.Face.App
{
    public enum PasswordWindowType
    {
        Authenticate,
        ChangePassword,
        FirstTime
    }
}
