/*
 * Names the three modes a password window can run in.
 */
using System.Windows;
using System.Windows.Controls;

namespace Minolin.Timax.DeviceManager.Server.UI
{
    public enum PasswordWindowType
    {
        Authenticate,
        ChangePassword,
        FirstTime
    }
}
