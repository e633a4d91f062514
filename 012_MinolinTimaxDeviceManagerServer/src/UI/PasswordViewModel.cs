/*
 * Converters that adapt the password dialog to its mode, plus the view model that exposes that
 * mode. TypeToVisibilityConverter hides an element when the bound mode equals the converter
 * parameter. TypeToTitleConverter picks the window title from resources. Neither converter
 * supports ConvertBack.
 */
using System;
using System.Windows;
using Solmevel;
using Minolin.Timax.DeviceManager.Server.Common;

namespace Minolin.Timax.DeviceManager.Server.UI
{
    public class TypeToVisibilityConverter :
        Solmevel.Presentation.Markup.MarkupValueConverterBase<PasswordWindowType, Visibility, PasswordWindowType>
    {
        protected override PasswordWindowType ConvertBackOverride(Visibility value, PasswordWindowType parameters)
        {
            throw new NotSupportedException();
        }

        protected override Visibility ConvertOverride(PasswordWindowType value, PasswordWindowType parameters)
        {
            // For example, with the bound mode FirstTime, a parameter of FirstTime gives Collapsed
            // and a parameter of ChangePassword gives Visible.
            if (value == parameters)
            {
                return Visibility.Collapsed;
            }
            else
                return Visibility.Visible;
        }
    }


    public class TypeToTitleConverter : 
        Solmevel.Presentation.Markup.MarkupValueConverterBase<PasswordWindowType, String>
    {
        protected override PasswordWindowType ConvertBackOverride(string value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Authenticate and ChangePassword each get their own title. Every other mode falls through
        /// to the SetPassword title.
        /// </summary>
        protected override string ConvertOverride(PasswordWindowType value)
        {
            if (value == PasswordWindowType.Authenticate)
            {
                return Properties.Resources.Password;
            }
            else if (value == PasswordWindowType.ChangePassword)
            {
                return Properties.Resources.ChangePassword;
            }
            else
                return Properties.Resources.SetPassword;
        }
    }

    public class PasswordViewModel : DataEntity
    {
        public PasswordViewModel(PasswordWindowType type)
        {
            // Stored through DataEntity under the key "Type".
            Type = type;
        }
        public PasswordWindowType Type
        {
            get { return GetValue<PasswordWindowType>("Type"); }
            set { SetValue("Type", value); }
        }

        
    }
}
