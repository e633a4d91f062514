/*
 * Password dialog with three modes chosen by PasswordWindowType: checking the entered password
 * against GlobalData.Settings.Password, changing it, and setting one for the first time. The mode
 * is stored before the XAML loads and is also handed to PasswordViewModel, so bindings through
 * TypeToVisibilityConverter and TypeToTitleConverter can show the right fields and title. Success
 * ends the dialog by setting DialogResult to true. Failure leaves it open with a message in the
 * status bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Solmevel.Presentation.Markup;

namespace Minolin.Face.App
{
    /// <summary>
    /// Interaction logic for Password.xaml
    /// </summary>
    public partial class Password : Window
    {
        #region Constructors

        /// <summary>
        /// Every mode other than ChangePassword also appears in the taskbar.
        /// </summary>
        public Password(PasswordWindowType type)
        {
            prvType = type;
            InitializeComponent();

            DataContext = new PasswordViewModel(type);
            if (type != PasswordWindowType.ChangePassword)
                ShowInTaskbar = true;
        }
        #endregion
        #region Fields
        private PasswordWindowType prvType;
        #endregion
        #region Private Methods

        /// <summary>
        /// Authenticate and ChangePassword both require the current password to match the stored
        /// one, and any other type skips that check. A new password must be non-empty and equal to
        /// its repeat; it is then saved through SaveData before DialogResult closes the window.
        /// </summary>
        private void uxOkButton_Click(object sender, RoutedEventArgs e)
        {
            if (prvType == PasswordWindowType.Authenticate)
            {
                if (uxCurrentPassword.Password == GlobalData.Settings.Password)
                {
                    DialogResult = true;
                }
                else
                {
                    uxStatusBarLabel.Text = "رمز وارد شده صحیح نمی باشد.";
                    // A wrong password clears the box so the next attempt starts empty.
                    uxCurrentPassword.Password = "";
                }
            }
            else if (prvType == PasswordWindowType.ChangePassword)
            {
                if (uxCurrentPassword.Password != GlobalData.Settings.Password)
                {
                    
                    uxStatusBarLabel.Text = "رمز کنونی وارد شده صحیح نمی باشد.";
                    uxCurrentPassword.Password = "";
                }
                else if (string.IsNullOrEmpty(uxNewPassword.Password))
                {
                    uxStatusBarLabel.Text = "لطفا رمز جدید را وارد کنید.";
                }
                else if (uxNewPassword.Password != uxRepeatPassword.Password)
                {
                    uxStatusBarLabel.Text = "رمز جدید و تکرار آن یکی نیست.";
                }
                else
                {
                    GlobalData.Settings.Password = uxNewPassword.Password;
                    GlobalData.Settings.SaveData();
                    DialogResult = true;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(uxNewPassword.Password))
                {
                    uxStatusBarLabel.Text = "لطفا رمز جدید را وارد کنید.";
                }
                else if (uxNewPassword.Password != uxRepeatPassword.Password)
                {
                    uxStatusBarLabel.Text = "رمز جدید و تکرار آن یکی نیست.";
                }
                else
                {
                    GlobalData.Settings.Password = uxNewPassword.Password;
                    GlobalData.Settings.SaveData();
                    DialogResult = true;
                }

            }
        }

        private void uxExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Focuses the new-password box in first-time mode, which has no current password to
        /// confirm, and the current-password box otherwise.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (prvType == PasswordWindowType.FirstTime)
                uxNewPassword.Focus();
            else
                uxCurrentPassword.Focus();
        }
        #endregion
    }

    /// <summary>
    /// Collapses an element when the window type equals the converter parameter and shows it
    /// otherwise; type FirstTime with parameter FirstTime gives Collapsed. The converter works one
    /// way only, and converting back throws NotSupportedException.
    /// </summary>
    public class TypeToVisibilityConverter : MarkupValueConverterBase<PasswordWindowType, Visibility, PasswordWindowType>
    {
        public TypeToVisibilityConverter()
            : base()
        { }

        protected override PasswordWindowType ConvertBackOverride(Visibility value, PasswordWindowType parameters)
        {
            throw new NotSupportedException();
        }

        protected override Visibility ConvertOverride(PasswordWindowType value, PasswordWindowType parameters)
        {
            if (value == parameters)
                return Visibility.Collapsed;
            return Visibility.Visible;
        }
    }

    public class TypeToTitleConverter : MarkupValueConverterBase<PasswordWindowType, string>
    {
        public TypeToTitleConverter()
            : base()
        { }

        protected override PasswordWindowType ConvertBackOverride(string value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Authenticate and ChangePassword get their own titles, and every other type falls through
        /// to the last string.
        /// </summary>
        protected override string ConvertOverride(PasswordWindowType value)
        {
            if (value == PasswordWindowType.Authenticate)
                return "رمز ورود";
            else if (value == PasswordWindowType.ChangePassword)
                return "تغییر رمز";
            return "تعیین رمز ورود";
        }
    }
}
