/*
 * Shows the password window in one of three modes: change password when asked, first time when no
 * password is stored, otherwise authenticate. The mode is passed to PasswordViewModel and decides
 * which box gets focus when the window loads.
 */
using System.Windows;
using System.Windows.Markup;
using Solmevel.Presentation;

namespace Minolin.Talrilia.Face
{
    public partial class PasswordWindow : Window
    {
        public PasswordWindow() : this(false)
        { }
        public PasswordWindow(bool changePassword)
        {
            InitializeComponent();
            if (changePassword)
                prvType = PasswordWindowType.ChangePassword;
            else
            {
                if (Program.InternalData.Password == null)
                    prvType = PasswordWindowType.FirstTime;
                else
                    prvType = PasswordWindowType.Authenticate;
            }
            this.DataContext = new PasswordViewModel(this, prvType);
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(prvType == PasswordWindowType.FirstTime)
                uxNewPasswordBox.Focus();
            else
                uxPasswordBox.Focus();
        }

        private PasswordWindowType prvType;
    }
}
