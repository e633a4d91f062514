/*
 * Drives the password dialog in one of three modes: signing in, changing the password, or creating
 * one on first run. The constructor fixes the mode, the title and which boxes are visible. OK then
 * reads the boxes straight from the window and compares hashes against
 * Program.InternalData.Password. A failed check sets StatusMessage; on success OK saves any new
 * hash, opens the main window where needed and closes the dialog.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Solmevel.Presentation;
using Minolin.Talrilia.Face.Properties;

namespace Minolin.Talrilia.Face
{
   public class PasswordViewModel:PresentationEntity
   {
      #region Constructors: Public
      /// <summary>
      /// The shown boxes match what OK reads in each mode: Authenticate uses only the current box,
      /// FirstTime only the new and repeat boxes, and ChangePassword all three.
      /// </summary>
      public PasswordViewModel(PasswordWindow passwordWindow,PasswordWindowType type)
      {
         prvPasswordWindow=passwordWindow;

         switch (type)
         {
            case PasswordWindowType.Authenticate:
               Title=Resources.Authenticate;
               CurrentPasswordVisibility=Visibility.Visible;
               NewPasswordVisibility=Visibility.Collapsed;
               RepeatPasswordVisibility=Visibility.Collapsed;
               break;

            case PasswordWindowType.ChangePassword:
               Title=Resources.ChangePassword;
               CurrentPasswordVisibility=Visibility.Visible;
               NewPasswordVisibility=Visibility.Visible;
               RepeatPasswordVisibility=Visibility.Visible;
               break;

            case PasswordWindowType.FirstTime:
               Title=Resources.CreatePassword;
               CurrentPasswordVisibility=Visibility.Collapsed;
               NewPasswordVisibility=Visibility.Visible;
               RepeatPasswordVisibility=Visibility.Visible;
               break;
         }
         prvType=type;
      }
      #endregion

      #region Public Properties

      public string Title
      {
         get {return GetValue<string>();}
         set {SetValue(value);}
      }
      public string StatusMessage
      {
         get {return GetValue<string>();}
         set {SetValue(value);}
      }
      public Visibility CurrentPasswordVisibility
      {
         get {return GetValue<Visibility>();}
         set {SetValue(value);}
      }
      public Visibility NewPasswordVisibility
      {
         get {return GetValue<Visibility>();}
         set {SetValue(value);}
      }
      public Visibility RepeatPasswordVisibility
      {
         get {return GetValue<Visibility>();}
         set {SetValue(value);}
      }
      #endregion
      #region Private Methodes

      /// <summary>
      /// Each mode stops at the first failing check, with exactly one StatusMessage. ok becomes
      /// true only after every check passes, and in the two modes that write a password, only after
      /// SaveData.
      /// </summary>
      private void OK()
      {
         var ok=false;

         switch (prvType)
         {
            case PasswordWindowType.Authenticate:
               if(prvPasswordWindow.uxPasswordBox.Password=="")
               {
                  StatusMessage=Resources.InvalidPassword;
               }
               else
               {
                  // The typed text is hashed the same way as when it was stored, so the two Base64
                  // strings must match exactly.
                  if (Program.InternalData.Password==Hash(prvPasswordWindow.uxPasswordBox.Password))
                  {
                     ok=true;
                  }
                  else
                  {
                     StatusMessage=Resources.ApplicationIncorrectPassword;
                  }
               }
               break;

            case PasswordWindowType.ChangePassword:
               if(prvPasswordWindow.uxPasswordBox.Password=="")
               {
                  StatusMessage=Resources.InvalidPassword;
               }
               else
               {
                  // The current password is verified before the new boxes are looked at, so a
                  // wrong current password is reported even if the new boxes are also bad.
                  if (Program.InternalData.Password==Hash(prvPasswordWindow.uxPasswordBox.Password))
                  {
                     if(prvPasswordWindow.uxNewPasswordBox.Password=="")
                     {
                        StatusMessage=Resources.InvalidNewPassword;
                     }
                     else
                     {
                        if(prvPasswordWindow.uxNewPasswordBox.Password==prvPasswordWindow.uxRepeatPasswordBox.Password)
                        {
                           // Only the new box is hashed, since the repeat box has just been
                           // checked equal; the old hash is overwritten in memory and then
                           // persisted.
                           Program.InternalData.Password=Hash(prvPasswordWindow.uxNewPasswordBox.Password);
                           Program.InternalData.SaveData();
                           ok=true;
                        }
                        else
                        {
                           StatusMessage=Resources.NonSimilarPasswords;
                        }
                     }
                  }
                  else
                  {
                     StatusMessage=Resources.IncorrectCurrentPassword;
                  }
               }
               break;

            case PasswordWindowType.FirstTime:
               if(prvPasswordWindow.uxNewPasswordBox.Password=="")
               {
                  StatusMessage=Resources.InvalidNewPassword;
               }
               else
               {
                  if(prvPasswordWindow.uxNewPasswordBox.Password==prvPasswordWindow.uxRepeatPasswordBox.Password)
                  {
                     Program.InternalData.Password=Hash(prvPasswordWindow.uxNewPasswordBox.Password);
                     Program.InternalData.SaveData();
                     ok=true;
                  }
                  else
                  {
                     StatusMessage=Resources.NonSimilarPasswords;
                  }
               }
               break;
         }
         if (ok)
         {
            // A password change just closes the dialog. The other modes create and show MainWindow
            // before the dialog closes, so a window is already open when this one goes away.
            if(prvType!=PasswordWindowType.ChangePassword)
            {
               Program.App.MainWindow=new MainWindow();
               Program.App.MainWindow.Show();
            }
            prvPasswordWindow.Close();
         }
      }
      private void Cancel()
      {
         prvPasswordWindow.Close();
      }
      /// <summary>
      /// Example: the text becomes UTF-8 bytes, SHA-1 yields 20 bytes, and Base64 turns those into
      /// a 28-character string ending in '='. The same password always gives the same string, which
      /// is what lets OK compare with ==.
      /// </summary>
      private string Hash(string password)
      {
         var passwordInBytes=Encoding.UTF8.GetBytes(password);
         var sha=new SHA1Managed();
         var hashedPassword=Convert.ToBase64String(sha.ComputeHash(passwordInBytes));

         return hashedPassword;
      }

      #endregion

      #region Private Properties

      private readonly PasswordWindow prvPasswordWindow;
      private readonly PasswordWindowType prvType;
      #endregion
   }
}
