/*
 * View model holding the password window's mode, so XAML bindings can switch fields and title on
 * it.
 */
using Solmevel;

namespace Minolin.Face.App
{
    public class PasswordViewModel : DataEntity
    {
        public PasswordWindowType Type
        {
            get { return GetValue<PasswordWindowType>("Type"); }
            set { SetValue<PasswordWindowType>("Type", value); }
        }

        public PasswordViewModel(PasswordWindowType type)
        {
            Type = type;
        }
    }
}
