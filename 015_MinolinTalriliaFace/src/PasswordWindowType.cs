/*
 * Declares a three-value enumeration of password window kinds: Authenticate, ChangePassword and
 * FirstTime.
 */
namespace Minolin.Talrilia.Face
{
    public enum PasswordWindowType
    {
        Authenticate, ChangePassword, FirstTime
    }
}
