/*
 * Drives the password dialog in three modes: authenticate, change password and first-time
 * creation. The constructor uses the mode to pick the title and which of the three password boxes
 * are visible. OK reads the boxes straight from the window and compares a SHA-1/Base64 hash of the
 * typed text with Program.InternalData.Password. On success it either stores and saves a new hash
 * or just accepts, then closes the window. On failure it leaves the window open and puts a
 * resource message into StatusMessage. Bound values live in PresentationEntity storage through
 * GetValue/SetValue, keyed by name.
 */
using Solmevel;
using Solmevel.Presentation;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace Minolin.Talrilia.DFace
{
    public class PasswordViewModel : PresentationEntity
    {
        #region Private Fields
        /// <summary>
        /// The owning window; OK reads its password boxes directly and Cancel and OK close it.
        /// </summary>
        private PasswordWindow prvPasswordWindow;
        /// <summary>
        /// Mode fixed at construction; it selects both the visible boxes and the branch of checks
        /// in OK.
        /// </summary>
        private PasswordWindowType prvType;
        #endregion

        #region Constructor
        /// <summary>
        /// The switch has no default branch, so a mode outside the three leaves Title and the
        /// visibilities unset.
        /// </summary>
        public PasswordViewModel(PasswordWindow passwordWindow, PasswordWindowType type)
        {
            prvPasswordWindow = passwordWindow;

            // Initialize visibilities
            switch (type)
            {
                case PasswordWindowType.Authenticate:
                    {
                        this.Title = Properties.Resources.Authenticate;

                        // Authenticate needs only the current password, so the new and repeat
                        // boxes are collapsed.
                        this.CurrentPasswordVisibility = Visibility.Visible;
                        this.NewPasswordVisibility = Visibility.Collapsed;
                        this.RepeatPasswordVisibility = Visibility.Collapsed;
                        break;
                    }

                case PasswordWindowType.ChangePassword:
                    {
                        this.Title = Properties.Resources.ChangePassword;

                        this.CurrentPasswordVisibility = Visibility.Visible;
                        this.NewPasswordVisibility = Visibility.Visible;
                        this.RepeatPasswordVisibility = Visibility.Visible;
                        break;
                    }

                case PasswordWindowType.FirstTime:
                    {
                        this.Title = Properties.Resources.CreatePassword;

                        // First-time creation has no stored password to check, so the current
                        // password box is hidden.
                        this.CurrentPasswordVisibility = Visibility.Collapsed;
                        this.NewPasswordVisibility = Visibility.Visible;
                        this.RepeatPasswordVisibility = Visibility.Visible;
                        break;
                    }
            }

            // Remember type
            prvType = type;
        }
        #endregion

        #region Properties
        public string Title
        {
            get
            {
                // Getter and setter must use the same key string, or the value written is never
                // read back.
                return GetValue<string>("Title");
            }
            set
            {
                SetValue("Title", value);
            }
        }

        /// <summary>
        /// Set by OK to a resource text explaining why the entry was refused; nothing here clears
        /// it.
        /// </summary>
        public string StatusMessage
        {
            get
            {
                return GetValue<string>("StatusMessage");
            }
            set
            {
                SetValue("StatusMessage", value);
            }
        }

        public Visibility CurrentPasswordVisibility
        {
            get
            {
                return GetValue<Visibility>("CurrentPasswordVisibility");
            }
            set
            {
                SetValue("CurrentPasswordVisibility", value);
            }
        }

        public Visibility NewPasswordVisibility
        {
            get
            {
                return GetValue<Visibility>("NewPasswordVisibility");
            }
            set
            {
                SetValue("NewPasswordVisibility", value);
            }
        }

        public Visibility RepeatPasswordVisibility
        {
            get
            {
                return GetValue<Visibility>("RepeatPasswordVisibility");
            }
            set
            {
                SetValue("RepeatPasswordVisibility", value);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Validates the entry for the current mode and collects success in close, so that opening
        /// the main window and closing this one happen in one place after the switch.
        /// </summary>
        private void OK()
        {
            bool close = false;
            switch (prvType)
            {
                case PasswordWindowType.Authenticate:
                    {
                        // An empty entry is rejected before hashing, so it shows InvalidPassword
                        // rather than ApplicationIncorrectPassword.
                        if (prvPasswordWindow.uxPasswordBox.Password == "")
                        {
                            StatusMessage = Properties.Resources.InvalidPassword;
                        }
                        else
                        {
                            // Works only because the stored value was produced by the same Hash;
                            // equal passwords give equal Base64 strings.
                            if (Program.InternalData.Password == Hash(prvPasswordWindow.uxPasswordBox.Password))
                            {
                                close = true;
                            }
                            else
                            {
                                StatusMessage = Properties.Resources.ApplicationIncorrectPassword;
                            }
                        }
                        break;
                    }

                case PasswordWindowType.ChangePassword:
                    {
                        if (prvPasswordWindow.uxPasswordBox.Password == "")
                        {
                            StatusMessage = Properties.Resources.InvalidPassword;
                        }
                        else
                        {
                            // Checks run in a fixed order: the current password must be non-empty
                            // and match, then the new one must be non-empty, then new and repeat
                            // must be equal. For example, current correct, new "abc", repeat "abd"
                            // ends in NonSimilarPasswords and nothing is saved.
                            if (Program.InternalData.Password == Hash(prvPasswordWindow.uxPasswordBox.Password))
                            {
                                if (prvPasswordWindow.uxNewPasswordBox.Password == "")
                                {
                                    StatusMessage = Properties.Resources.InvalidNewPassword;
                                }
                                else
                                {
                                    if (prvPasswordWindow.uxNewPasswordBox.Password == prvPasswordWindow.uxRepeatPasswordBox.Password)
                                    {
                                        // The new hash is assigned before SaveData so that the
                                        // saved data already holds it.
                                        Program.InternalData.Password = Hash(prvPasswordWindow.uxNewPasswordBox.Password);
                                        Program.InternalData.SaveData();
                                        close = true;
                                    }
                                    else
                                    {
                                        StatusMessage = Properties.Resources.NonSimilarPasswords;
                                    }
                                }
                            }
                            else
                            {
                                StatusMessage = Properties.Resources.IncorrectCurrentPassword;
                            }
                        }
                        break;
                    }

                case PasswordWindowType.FirstTime:
                    {
                        // Only the new and repeat boxes are checked here, because the current box
                        // is hidden in this mode.
                        if (prvPasswordWindow.uxNewPasswordBox.Password == "")
                        {
                            StatusMessage = Properties.Resources.InvalidNewPassword;
                        }
                        else
                        {
                            if (prvPasswordWindow.uxNewPasswordBox.Password == prvPasswordWindow.uxRepeatPasswordBox.Password)
                            {
                                Program.InternalData.Password = Hash(prvPasswordWindow.uxNewPasswordBox.Password);
                                Program.InternalData.SaveData();
                                close = true;
                            }
                            else
                            {
                                StatusMessage = Properties.Resources.NonSimilarPasswords;
                            }
                        }
                        break;
                    }
            }

            if (close)
            {
                // Authenticate and FirstTime open and show a new main window before this one
                // closes; ChangePassword only closes its own window.
                if (prvType != PasswordWindowType.ChangePassword)
                {
                    Program.App.MainWindow = new MainWindow();
                    Program.App.MainWindow.Show();
                }

                prvPasswordWindow.Close();
            }
        }

        /// <summary>
        /// Closes without touching the stored password; in Authenticate and FirstTime modes no main
        /// window is created.
        /// </summary>
        private void Cancel()
        {
            prvPasswordWindow.Close();
        }

        /// <summary>
        /// UTF-8 bytes go through SHA-1 into a 20-byte digest, returned as a 28-character Base64
        /// string. The same input always yields the same string, and the comparisons in OK depend
        /// on that.
        /// </summary>
        private string Hash(string password)
        {
            byte[] bytes = UTF8Encoding.UTF8.GetBytes(password);
            SHA1Managed sha1 = new SHA1Managed(); 
            byte[] hash = sha1.ComputeHash(bytes);
            return Convert.ToBase64String(hash);
        }
        #endregion
    }
}
