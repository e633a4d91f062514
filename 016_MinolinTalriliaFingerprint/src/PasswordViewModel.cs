/*
 * Drives a password dialog in one of three modes: checking the stored password, changing it, or
 * creating it on first run. The constructor chooses the title and which password boxes are shown
 * from the mode, and keeps the mode for OK, which reads the boxes straight from the window.
 * Passwords are compared and stored as Base64 SHA-1 hashes of their UTF-8 bytes in
 * Program.InternalData, and a successful change or creation saves that data at once. On any
 * failure only StatusMessage changes and the dialog stays open.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Minolin.Talrilia.Fingerprint.Properties;
using Solmevel;
using Solmevel.Presentation;

namespace Minolin.Talrilia.Fingerprint
{
	public class PasswordViewModel : PresentationEntity
	{
		/// <summary>
		/// A type value matching no case leaves the title and visibilities unset, while prvType
		/// still takes it, so OK then never closes the dialog.
		/// </summary>
		public PasswordViewModel(PasswordWindow passwordWindow,PasswordWindowType type)
		{
			this.prvPasswordWindow = passwordWindow;
			switch (type)
			{
				case PasswordWindowType.Authenticate:
					this.Title = Resources.Authenticate;
					this.CurrentPasswordVisibility = Visibility.Visible;
					this.NewPasswordVisibility = Visibility.Collapsed;
					this.RepeatPasswordVisibility = Visibility.Collapsed;
					break;
				case PasswordWindowType.ChangePassword:
					this.Title = Resources.ChangePassword;
					this.CurrentPasswordVisibility = Visibility.Visible;
					this.NewPasswordVisibility = Visibility.Visible;
					this.RepeatPasswordVisibility = Visibility.Visible;
					break;
				case PasswordWindowType.FirstTime:
					this.Title = Resources.CreatePassword;
					this.CurrentPasswordVisibility = Visibility.Collapsed;
					this.NewPasswordVisibility = Visibility.Visible;
					this.RepeatPasswordVisibility = Visibility.Visible;
					break;
			}
			this.prvType = type;
		}

		/// <summary>
		/// This and the four properties below keep their values through the base class's GetValue
		/// and SetValue rather than in fields.
		/// </summary>
		public string Title
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		public string StatusMessage
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		public Visibility CurrentPasswordVisibility
		{
			get { return GetValue<Visibility>(); }
			set { SetValue(value); }
		}

		public Visibility NewPasswordVisibility
		{
			get { return GetValue<Visibility>(); }
			set { SetValue(value); }
		}

		public Visibility RepeatPasswordVisibility
		{
			get { return GetValue<Visibility>(); }
			set { SetValue(value); }
		}

		/// <summary>
		/// Empty entries are caught before any hashing, so an empty password is never compared or
		/// stored. In ChangePassword the current password must match before the new ones are looked
		/// at; e.g. a correct current password with new "a" and repeat "b" gives
		/// NonSimilarPasswords, and nothing is saved.
		/// </summary>
		private void OK()
		{
			var exit = false;
			switch (this.prvType)
			{
				case PasswordWindowType.Authenticate:
					if (this.prvPasswordWindow.uxPasswordBox.Password == "")
					{
						this.StatusMessage = Resources.InvalidPassword;
					}
					else
					{
						if (Program.InternalData.Password == Hash(this.prvPasswordWindow.uxPasswordBox.Password))
						{
							exit = true;
						}
						else
						{
							this.StatusMessage = Resources.ApplicationIncorrectPassword;
						}
					}
					break;
				case PasswordWindowType.ChangePassword:
					if (this.prvPasswordWindow.uxPasswordBox.Password == "")
					{
						this.StatusMessage = Resources.InvalidPassword;
					}
					else
					{
						if (Program.InternalData.Password == Hash(this.prvPasswordWindow.uxPasswordBox.Password))
						{
							if (this.prvPasswordWindow.uxNewPasswordBox.Password == "")
							{
								this.StatusMessage = Resources.InvalidNewPassword;
							}
							else
							{
								if (this.prvPasswordWindow.uxNewPasswordBox.Password ==
								    this.prvPasswordWindow.uxRepeatPasswordBox.Password)
								{
									Program.InternalData.Password = Hash(this.prvPasswordWindow.uxNewPasswordBox.Password);
									Program.InternalData.SaveData();
									exit = true;
								}
								else
								{
									this.StatusMessage = Resources.NonSimilarPasswords;
								}
							}
						}
						else
						{
							this.StatusMessage = Resources.IncorrectCurrentPassword;
						}
					}
					break;
				case PasswordWindowType.FirstTime:
					if (this.prvPasswordWindow.uxNewPasswordBox.Password == "")
					{
						this.StatusMessage = Resources.InvalidNewPassword;
					}
					else
					{
						if (this.prvPasswordWindow.uxNewPasswordBox.Password ==
						    this.prvPasswordWindow.uxRepeatPasswordBox.Password)
						{
							Program.InternalData.Password = Hash(this.prvPasswordWindow.uxNewPasswordBox.Password);
							Program.InternalData.SaveData();
							exit = true;
						}
						else
						{
							this.StatusMessage = Resources.NonSimilarPasswords;
						}
					}
					break;
			}
			if (exit)
			{
				// Authenticate and FirstTime create the main window and make it the application's
				// MainWindow before this dialog closes; ChangePassword only closes the dialog.
				if (this.prvType != PasswordWindowType.ChangePassword)
				{
					var main = new MainWindow();
					Program.App.MainWindow = main;
					main.Show();
				}
				this.prvPasswordWindow.Close();
			}
		}

		/// <summary>
		/// Closes without opening the main window.
		/// </summary>
		private void Cancel()
		{
			this.prvPasswordWindow.Close();
		}

		/// <summary>
		/// The same input always gives the same string, so comparing strings compares passwords; a
		/// 20-byte SHA-1 digest always becomes 28 Base64 characters.
		/// </summary>
		private string Hash(string password)
		{
			var data = UTF8Encoding.UTF8.GetBytes(password);
			var hash = new SHA1Managed();
			return Convert.ToBase64String(hash.ComputeHash(data));
		}

		private PasswordWindow prvPasswordWindow;
		private PasswordWindowType prvType;
	}
}
