/*
 * Event data pairing the item that raised a command with the command parameters kept by the base
 * class.
 */
namespace Solmevel.Presentation
{
    public class ItemCommandExecuteEventArgs : ExecuteCommandEventArgs
    {
        public PresentationEntity Item { get; private set; }

        public ItemCommandExecuteEventArgs(PresentationEntity item , object parameters):base(parameters)
        {
            Item = item;
        }
    }
}
