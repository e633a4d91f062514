/*
 * Code-behind of the password dialog. It decides the mode and hands itself to a PasswordViewModel,
 * which reads its password boxes and closes it. Passing true forces ChangePassword; otherwise a
 * null stored password means FirstTime and any stored value means Authenticate.
 */
using System.Windows;

namespace Minolin.Talrilia.DFace
{
    public partial class PasswordWindow : Window
    {
        #region Private Fields
        private PasswordWindowType prvType;
        #endregion

        #region Constructor
        public PasswordWindow() : this(false)
        {
        }

        public PasswordWindow(bool changePassword)
        {
            // The boxes exist only after InitializeComponent, and the view model created below
            // reads them later.
            InitializeComponent();

            // Detect Type
            if (changePassword)
            {
                this.prvType = PasswordWindowType.ChangePassword;
            }
            else
            {
                if (Program.InternalData.Password == null)
                {
                    this.prvType = PasswordWindowType.FirstTime;
                }
                else
                {
                    this.prvType = PasswordWindowType.Authenticate;
                }
            }

            // Create View Model
            this.DataContext = new PasswordViewModel(this, prvType);
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// FirstTime hides the current password box, so focus goes to the new password box instead.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.prvType == PasswordWindowType.FirstTime)
            {
                uxNewPasswordBox.Focus();
            }
            else
            {
                uxPasswordBox.Focus();
            }
        }
        #endregion
    }
}
