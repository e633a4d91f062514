/*
 * Runs a password dialog in one of three modes chosen at construction: checking a stored
 * TMPPassword, changing it, or setting it for the first time. Each mode installs a
 * GenericSaveCommand whose can-execute check validates the typed fields and sets PasswordWarning.
 * As a side effect that check builds prvNewPassword, which the execute step relies on before
 * closing with DialogResult true. New hashes reuse the algorithm and iteration count of the
 * password passed in.
 */
using System;
using Solmevel.Security.Cryptography;
using Solmevel.Presentation.Controls;
using System.Windows;
using Solmevel.Data.SqlClient;
using System.Data.SqlClient;
using System.Linq;

namespace Minolin.Talrilia.Face
{
    /// <summary>
    /// Selects which Initialize method the constructor runs, and so which pair of save handlers is
    /// installed.
    /// </summary>
    public enum PasswordWindowType
    {
        Authenticate,
        ChangePassword,
        FirstTime
    }
    partial class PasswordWindow : IDialogWindow
    {
        PasswordWindowType prvPasswordType;
        TMPPassword prvCurrentPassword;
        TMPPassword prvNewPassword;

        /// <summary>
        /// An enum value outside the three cases matches no branch and leaves SaveCommand unset.
        /// </summary>
        public PasswordWindow(PasswordWindowType passType, TMPPassword currentPassword)
        {
            InitializeComponent();

            prvPasswordType = passType;
            switch (passType)
            {
                case PasswordWindowType.Authenticate:
                    InitializeAuthenticate(currentPassword);
                    break;
                case PasswordWindowType.ChangePassword:
                    InitializeChangePassword(currentPassword);
                    break;
                case PasswordWindowType.FirstTime:
                    InitializeFirstTime(currentPassword);
                    break;
            }
        }

        /// <summary>
        /// Splits the connection string on both ';' and '=' with empty entries removed, so keys and
        /// values alternate. "Server=s;User ID=u;Password=p" gives [Server, s, User ID, u,
        /// Password, p], and the password value sits at its key index + 1. Keys are matched
        /// case-insensitively, and Server, User ID and Password (or DS, UID, PWD) must all be
        /// present. Only when the typed current password equals that value are the new and confirm
        /// boxes filled with it.
        /// </summary>
        private void TMPSamplePassFillButton_Click(object sender, RoutedEventArgs e)
        {
            string[] conStrings = Program.InternalData.ConnectionString.Split(new char[] { ';', '=' }, StringSplitOptions.RemoveEmptyEntries);
            int serverKeyIndex = conStrings.ToList().FindIndex(n => StringComparer.OrdinalIgnoreCase.Equals(n, "Server") || StringComparer.OrdinalIgnoreCase.Equals(n, "DS"));
            int userIDKeyIndex = conStrings.ToList().FindIndex(n => StringComparer.OrdinalIgnoreCase.Equals(n, "User ID") || StringComparer.OrdinalIgnoreCase.Equals(n, "UID"));
            int passwordKeyIndex = conStrings.ToList().FindIndex(n => StringComparer.OrdinalIgnoreCase.Equals(n, "Password") || StringComparer.OrdinalIgnoreCase.Equals(n, "PWD"));

            if (serverKeyIndex != -1 && userIDKeyIndex != -1 && passwordKeyIndex != -1 && TMPCurrentPasswordBox.Password == conStrings[passwordKeyIndex + 1])
            {
                TMPNewPasswordBox.Password = conStrings[passwordKeyIndex + 1];
                TMPConfirmPasswordBox.Password = conStrings[passwordKeyIndex + 1];
            }
        }

        //----------Authenticate----------
        private void InitializeAuthenticate(TMPPassword currentPassword)
        {
            this.Title = "Authenticate";

            prvCurrentPassword = currentPassword;

            this.CurrentPassword = "";

            this.SaveCommand = new GenericSaveCommand(OnAuthenticateCommand, CanAuthenticateCommand);
        }
        /// <summary>
        /// Runs only after CanAuthenticateCommand returned true, which left prvNewPassword holding
        /// the hash of the typed text. Copying its fields into the object passed to the constructor
        /// updates the caller's instance in place.
        /// </summary>
        private void OnAuthenticateCommand() //save
        {
            this.PasswordWarning = null;

            this.prvCurrentPassword.Salt = this.prvNewPassword.Salt;
            this.prvCurrentPassword.SaltedHash = this.prvNewPassword.SaltedHash;
            this.prvCurrentPassword.Iterations = this.prvNewPassword.Iterations;
            this.prvCurrentPassword.Algorithm = this.prvNewPassword.Algorithm;

            this.DialogResult = true;
        }
        /// <summary>
        /// Rehashes the typed text with the stored algorithm and iteration count and compares the
        /// SaltedHash values. Blank or whitespace input fails without hashing.
        /// </summary>
        private bool CanAuthenticateCommand()
        {
            if (String.IsNullOrWhiteSpace(this.CurrentPassword)) //empty is not password
                return false;

            this.prvNewPassword = new TMPPassword(this.CurrentPassword, this.prvCurrentPassword.Algorithm, this.prvCurrentPassword.Iterations);

            return this.prvNewPassword.SaltedHash == this.prvCurrentPassword.SaltedHash;
        }

        //----------Change Password----------
        private void InitializeChangePassword(TMPPassword currentPassword)
        {
            this.Title = "Change Password";

            prvCurrentPassword = currentPassword;

            this.CurrentPassword = "";
            this.IsCurrentPasswordVisible = true;

            this.SaveCommand = new GenericSaveCommand(OnChangePasswordCommand, CanChangePasswordCommand);
        }
        /// <summary>
        /// Replaces the window's reference with the password built by the last successful
        /// CanChangePasswordCommand.
        /// </summary>
        private void OnChangePasswordCommand() //save
        {
            prvCurrentPassword = prvNewPassword;

            this.DialogResult = true;
        }
        /// <summary>
        /// Checks run in this order: the current password must hash to the stored SaltedHash, new
        /// and confirm must be equal, and with IsStrongPassword set the new one must have at least
        /// MinLength characters. Each failure clears prvNewPassword. The mismatch warning appears
        /// only once Confirm holds non-blank text.
        /// </summary>
        private bool CanChangePasswordCommand()
        {
            if (String.IsNullOrWhiteSpace(this.CurrentPassword))
                return false;

            TMPPassword currentPassword = new TMPPassword(this.CurrentPassword, this.prvCurrentPassword.Algorithm, this.prvCurrentPassword.Iterations);
            if (currentPassword.SaltedHash != prvCurrentPassword.SaltedHash)
            {
                prvNewPassword = null; //set salt and saltedhash to null
                this.PasswordWarning = "Current Password is not matched";
                return false;
            }

            if (this.NewPassword != this.ConfirmPassword) //compare with confirmpassword
            {
                prvNewPassword = null; //set salt and saltedhash to null

                if (!String.IsNullOrWhiteSpace(this.ConfirmPassword))
                    this.PasswordWarning = "Passwords don't match";
                else
                    this.PasswordWarning = null;

                return false;
            }
            if (this.IsStrongPassword && this.NewPassword.Length < Program.InternalData.MinLength) //minlength
            {
                prvNewPassword = null; //set salt and saltedhash to null

                this.PasswordWarning = "Password is too small, be " + Program.InternalData.MinLength.ToString() + " charecters or longer";

                return false;
            }

            // Built only after every check passed, so the save handler always receives a validated
            // password.
            this.prvNewPassword = new TMPPassword(this.NewPassword, this.prvCurrentPassword.Algorithm, this.prvCurrentPassword.Iterations);

            this.PasswordWarning = null;
            return true;
        }
        //----------First Time----------
        private void InitializeFirstTime(TMPPassword currentPassword)
        {
            this.Title = "First Time";

            // In this mode only the algorithm and iteration count of currentPassword are used; no
            // current password is asked for.
            prvCurrentPassword = currentPassword;

            this.SaveCommand = new GenericSaveCommand(OnSetPasswordCommand, CanSetPasswordCommand);
        }
        private void OnSetPasswordCommand() //save
        {
            prvCurrentPassword = prvNewPassword;

            this.DialogResult = true;
        }
        /// <summary>
        /// Rejects an empty new password before comparing it with Confirm, then applies the same
        /// length rule and builds the new hash.
        /// </summary>
        private bool CanSetPasswordCommand()
        {
            if (String.IsNullOrEmpty(this.NewPassword) || this.NewPassword != this.ConfirmPassword) //compare with confirmpassword
            {
                if (!String.IsNullOrWhiteSpace(this.ConfirmPassword))
                    this.PasswordWarning = "Passwords don't match";
                else
                    this.PasswordWarning = null;

                return false;
            }

            if (this.IsStrongPassword && this.NewPassword.Length < Program.InternalData.MinLength)
            {
                prvNewPassword = null;

                this.PasswordWarning = "Password is too small, be 8 charecters or longer";

                return false;
            }

            this.prvNewPassword = new TMPPassword(this.NewPassword, this.prvCurrentPassword.Algorithm, this.prvCurrentPassword.Iterations);

            this.PasswordWarning = null;
            return true;
        }

    }
}
