/*
 * A dialog that checks the stored password, changes it, or sets a new one, depending on the
 * PasswordWindowType passed in. The OK handler compares input against
 * Common.Setting.Instance.Password. For a change or a new password, it stores the new value and
 * calls SaveData, then sets DialogResult to true, which closes the dialog. Any failed check leaves
 * the window open and puts a message in the status bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Minolin.Timax.DeviceManager.Server.Common;

namespace Minolin.Timax.DeviceManager.Server.UI
{
    /// <summary>
    /// Interaction logic for Password.xaml
    /// </summary>
    public partial class Password : Window
    {
        /// <summary>
        /// Kept so that the click and load handlers can branch on the mode chosen at construction.
        /// </summary>
        PasswordWindowType prvType;

        public Password(PasswordWindowType type)
        {
            this.prvType = type;
            InitializeComponent();
            
            // Makes the mode available to XAML bindings through PasswordViewModel.Type.
            this.DataContext = new PasswordViewModel(type);
            // Every mode except ChangePassword is shown in the taskbar.
            if (type != PasswordWindowType.ChangePassword)
            {
                ShowInTaskbar = true; 
            }
        }

        private void uxOkButton_Click(object sender, RoutedEventArgs e)
        {
            if (prvType == PasswordWindowType.Authenticate)
            {
                if (uxCurrentPassword.Password == Common.Setting.Instance.Password)
                {
                    DialogResult = true;
                }
                else
                {
                    uxStatusBarLabel.Text = Properties.Resources.IncorrectPassword;
                    // A wrong password clears the box so the user must retype it; the dialog stays
                    // open.
                    uxCurrentPassword.Password = "";
                }
            }
            else if (prvType == PasswordWindowType.ChangePassword)
            {
                // The checks run in order: current password, then a non-empty new password, then a
                // matching repeat. The first check that fails sets its message and stops the
                // sequence.
                if (uxCurrentPassword.Password != Common.Setting.Instance.Password)
                {
                    uxStatusBarLabel.Text = Properties.Resources.IncorrectPassword;
                    uxCurrentPassword.Password = "";
                }
                else if (String.IsNullOrEmpty(uxNewPassword.Password))
                {
                    uxStatusBarLabel.Text = Properties.Resources.PleaseEnterNewPassword;
                }
                else if (uxNewPassword.Password != uxRepeatPassword.Password)
                {
                    uxStatusBarLabel.Text = Properties.Resources.EnterPasswordAndRepeatPassword;
                }
                else
                {
                    Common.Setting.Instance.Password = uxNewPassword.Password;
                    // Saved before DialogResult is set, so the new password is persisted before
                    // the dialog closes.
                    Common.Setting.Instance.SaveData();
                    DialogResult = true;
                }
            }
            else
            {
                // Every other mode, such as FirstTime, skips the current-password check and
                // applies only the new and repeat checks.
                if (String.IsNullOrEmpty(uxNewPassword.Password))
                {
                    uxStatusBarLabel.Text = Properties.Resources.PleaseEnterNewPassword;
                }
                else if (uxNewPassword.Password != uxRepeatPassword.Password)
                {
                    uxStatusBarLabel.Text = Properties.Resources.EnterPasswordAndRepeatPassword;
                }
                else
                {
                    Common.Setting.Instance.Password = uxNewPassword.Password;
                    Common.Setting.Instance.SaveData();
                    DialogResult = true;
                }
            }
        }

        private void uxExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // In FirstTime mode the OK handler never reads the current-password box, so focus goes
            // to the new-password box.
            if (prvType == PasswordWindowType.FirstTime)
            {
                uxNewPassword.Focus();
            }
            else
            {
                uxCurrentPassword.Focus();
            }
        }
    }
}
