/*
 * Event arguments that carry one error message string, given when they are constructed.
 */
namespace Solmevel.Presentation.Controls 
{
    public class ErrorMessageEventArgs : System.EventArgs
    {
        public ErrorMessageEventArgs(string message)
        {
            Message = message;
        }

        /// <summary>
        /// The setter is private, so only this class can assign the message.
        /// </summary>
        public string Message { get; private set; } 
    }
}
