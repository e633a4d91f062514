/*
 * Row base type carrying the two flags that DataGridSpecialEntity watches: InternallyIsSelected
 * and IsSelected.
 */
namespace Solmevel.Presentation
{
   public abstract class DataGridSpecialSubItemEntity : PresentationEntity
    {

        public bool InternallyIsSelected { get { return GetValue<bool>();} set { SetValue(value); } }

        public bool IsSelected { get { return GetValue<bool>(); } set { SetValue(value); } }
    }
}
