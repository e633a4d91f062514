/*
 * Picks the password window's mode and focuses the matching box. The mode is change when the
 * caller asks for it, otherwise first-time setup when no password is stored, and otherwise
 * authentication.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;

#endregion

namespace Minolin.Talrilia.Fingerprint
{
	/// <summary>
	/// Interaction logic for PasswordWindow.xaml
	/// </summary>
	public partial class PasswordWindow : Window
	{
		PasswordWindowType prvType;

		/// <summary>
		/// The parameterless form opens in first-time or authenticate mode, depending on whether a
		/// password is stored.
		/// </summary>
		public PasswordWindow() : this(false) { }

		public PasswordWindow(bool changePassword)
		{
			InitializeComponent();

			if (changePassword)
			{
				prvType = PasswordWindowType.ChangePassword;
			}
			else
			{
				if (Program.InternalData.Password == null)
				{
					prvType = PasswordWindowType.FirstTime;
				}
				else
				{
					prvType = PasswordWindowType.Authenticate;
				}
			}

			this.DataContext = new PasswordViewModel(this, prvType);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Only first-time setup focuses the new-password box; both other modes start on the
			// password box.
			if (prvType == PasswordWindowType.FirstTime)
			{
				uxNewPasswordBox.Focus();
			}
			else
			{
				uxPasswordBox.Focus();
			}
			
		}
	}
}
