/*
 * Picks the dialog's mode and hands it, with the window itself, to a PasswordViewModel set as
 * DataContext. An explicit change request wins; otherwise a null stored password means first-time
 * setup, and anything else means sign-in.
 */
using System.Windows;

namespace Minolin.Talrilia.Face
{
   public partial class PasswordWindow:Window
   {
      #region Private Properties

      private PasswordWindowType prvType;
      #endregion




      #region Constructors: Public
      public PasswordWindow():this(false)
      {
      }
      public PasswordWindow(bool changePassword)
      {
         InitializeComponent();
         if (changePassword)
         {
            prvType=PasswordWindowType.ChangePassword;
         }
         else
         {
            if(Program.InternalData.Password==null)
            {
               prvType=PasswordWindowType.FirstTime;
            }
            else
            {
               prvType=PasswordWindowType.Authenticate;
            }
         }
         DataContext=new PasswordViewModel(this,prvType);
      }
      #endregion



      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         // FirstTime hides the current-password box, so focus goes to the new-password box
         // instead.
         if(prvType==PasswordWindowType.FirstTime)   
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
