/*
 * Markup extension yielding true when the static Accesses list, shared by every instance, contains
 * AccessID; a null list or no match yields false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;

namespace Solmevel.Presentation.Markup
{
    public class AccessControl : MarkupBase
    {
        public static List<int> Accesses;

        public int AccessID { get; set; }

        protected override object ProvideValueOverride()
        {
            if (Accesses == null )
                return false;
            return Accesses.Any(n => n == AccessID);
        }

    
    }
}
