using System.Drawing;
using System.Windows;

namespace Solmevel.Presentation.Controls
{
    /// <summary>
    /// MessageBoxEx class
    /// </summary>
    public static class MessageBoxEx
    {
        #region Show

        /// <summary>
        /// Displays a message box that has a message and that returns a result.
        /// </summary>
        ///<param name="message">the message to show</param>
        public static MessageBoxExResult Show(string message)
        {
            var exWindow = new MessageBoxWpf(message);
            exWindow.ShowDialog();
            return exWindow.Result;

        }

        /// <summary>
        /// Displays a message box that has a message, title bar caption; and that returns a result.
        /// </summary>
        /// <param name="message">the message to show</param>
        /// <param name="title">the title to show</param>
        public static MessageBoxExResult Show(string message, string title)
        {
            var exWindow = new MessageBoxWpf(message, title);
            exWindow.ShowDialog();
            return exWindow.Result;
        }


        /// <summary>
        /// Displays a message box that has a message, title bar caption, and button; and that returns a result.
        /// </summary>
        /// <param name="message">the message to show</param>
        /// <param name="title">the title to show</param>
        /// <param name="messageBoxButton">the buttons of message</param>

        public static MessageBoxExResult Show(string message, string title, MessageBoxExButtons messageBoxButton)
        {
            var exWindow = new MessageBoxWpf(message, title, messageBoxButton);
            exWindow.ShowDialog();
            return exWindow.Result;
        }

        /// <summary>
        /// Displays a message box that has a message, title bar caption, button; and that returns a result.
        /// </summary>
        /// <param name="message">the message to show</param>
        /// <param name="title">the title to show</param>
        /// <param name="messageBoxButton">the buttons of message</param>
        /// <param name="messageBoxIcon">the icon of message</param>
        public static MessageBoxExResult Show(string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon)
        {
            var exWindow = new MessageBoxWpf(message, title, messageBoxButton, messageBoxIcon);
            exWindow.ShowDialog();
            return exWindow.Result;
        }

        /// <summary>
        /// Displays a message box that has a message, title bar caption, button, owner ; and that returns a result.
        /// </summary>
        /// <param name="owner">owner window</param>
        /// <param name="message">the message to show</param>
        /// <param name="title">the title to show</param>
        /// <param name="messageBoxButton">the buttons of message</param>
        /// <param name="messageBoxIcon">the icon of message</param>
        public static MessageBoxExResult Show(string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon, Window owner)
        {
            // The owner is assigned only when it has a presentation source; a window that was
            // never shown cannot own a dialog, so in that case the box opens without an owner.
            var exWindow = new MessageBoxWpf(message, title, messageBoxButton, messageBoxIcon);
            if (owner != null)
            {
                PresentationSource source = PresentationSource.FromVisual(owner);
                if (source != null)
                {
                    exWindow.Owner = owner;
                    exWindow.ShowDialog();
                    return exWindow.Result;
                }
                else
                {
                    exWindow.ShowDialog();
                    return exWindow.Result;
                }
            }
            else
            {
                exWindow.ShowDialog();
                return exWindow.Result;
            }


        }

        /// <summary>
        /// Displays a message box that has a message, title bar caption, button,FlowDirection; and that returns a result.
        /// </summary>
        /// <param name="message">the message to show</param>
        /// <param name="title">the title to show</param>
        /// <param name="messageBoxButton">the buttons of message</param>
        /// <param name="messageBoxIcon">the icon of message</param>
        public static MessageBoxExResult Show(string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon,
            FlowDirection flowDirection)
        {
            var exWindow = new MessageBoxWpf(message, title, messageBoxButton, messageBoxIcon, flowDirection);
            exWindow.ShowDialog();
            return exWindow.Result;
        }

        #endregion

        #region ext method
        /// <summary>
        /// The extra method of DependencyObject 
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this DependencyObject owner, string message)
        {
            // Window.GetWindow resolves the window that hosts any element, so the Window overload
            // decides whether the box gets an owner.
            return ShowMessageBox(Window.GetWindow(owner), message);
        }
        /// <summary>
        /// The extra method of DependencyObject
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this DependencyObject owner, string message, string title)
        {
            return ShowMessageBox(Window.GetWindow(owner), message, title);
        }
        /// <summary>
        /// The extra method of DependencyObject
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this DependencyObject owner, string message, string title, MessageBoxExButtons messageBoxButton)
        {
          
            return ShowMessageBox(Window.GetWindow(owner), message, title, messageBoxButton);
        }
        /// <summary>
        /// The extra method of DependencyObject
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this DependencyObject owner, string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon)
        {
            return ShowMessageBox(Window.GetWindow(owner), message, title, messageBoxButton, messageBoxIcon);

        }
        /// <summary>
        /// The extra method of DependencyObject
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this DependencyObject owner, string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon
            , Window Parent)
        {
            // The Parent argument is passed through, but the Window overload it reaches sets the
            // owner from the first argument.
            return ShowMessageBox(Window.GetWindow(owner), message, title, messageBoxButton, messageBoxIcon, Parent);

        }
        /// <summary>
        /// The extra method of DependencyObject
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this DependencyObject owner, string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon
            , FlowDirection flowDirection)
        {
           

            return ShowMessageBox(Window.GetWindow(owner), message, title, messageBoxButton, messageBoxIcon, flowDirection);

        }
        /// <summary>
        /// The extra method of Window
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this Window owner, string message)
        {
           
            // Every Window overload follows the same rule: no owner gives a dialog without an
            // owner, and a shown owner becomes the dialog's owner.
            var exWindow = new MessageBoxWpf(message);
            if (owner != null)
            {
                PresentationSource source = PresentationSource.FromVisual(owner);
                if (source != null)
                {
                    exWindow.Owner = owner;
                }
            }
            exWindow.ShowDialog();
            return exWindow.Result;
        }
        /// <summary>
        /// The extra method of Window
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this Window owner, string message, string title)
        {
            var exWindow = new MessageBoxWpf(message, title);
            if (owner != null)
            {
                PresentationSource source = PresentationSource.FromVisual(owner);
                if (source != null)
                {
                    exWindow.Owner = owner;
                }
            }
            exWindow.ShowDialog();
            return exWindow.Result;
        }
        /// <summary>
        /// The extra method of Window
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this Window owner, string message, string title, MessageBoxExButtons messageBoxButton)
        {
            var exWindow = new MessageBoxWpf(message, title, messageBoxButton);
            if (owner != null)
            {
                PresentationSource source = PresentationSource.FromVisual(owner);
                if (source != null)
                {
                    exWindow.Owner = owner;
                }
            }
            exWindow.ShowDialog();
            return exWindow.Result;
        }
        /// <summary>
        /// The extra method of Window
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this Window owner, string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon)
        {
            var exWindow = new MessageBoxWpf(message, title, messageBoxButton, messageBoxIcon);
            if (owner != null)
            {
                PresentationSource source = PresentationSource.FromVisual(owner);
                if (source != null)
                {
                    exWindow.Owner = owner;
                }
            }
            exWindow.ShowDialog();
            return exWindow.Result;

        }
        /// <summary>
        /// The extra method of Window
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this Window owner, string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon
            , Window Parent)
        {

            var exWindow = new MessageBoxWpf(message, title, messageBoxButton, messageBoxIcon);
            if (owner != null)
            {
                PresentationSource source = PresentationSource.FromVisual(owner);
                if (source != null)
                {
                    exWindow.Owner = owner;
                }
            }
            exWindow.ShowDialog();
            return exWindow.Result;

        }
        /// <summary>
        /// The extra method of Window
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this Window owner, string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon
            , FlowDirection flowDirection)
        {
            var exWindow = new MessageBoxWpf(message, title, messageBoxButton, messageBoxIcon, flowDirection);
            if (owner != null)
            {
                PresentationSource source = PresentationSource.FromVisual(owner);
                if (source != null)
                {
                    exWindow.Owner = owner;
                }
            }
            exWindow.ShowDialog();
            return exWindow.Result;

        }
        #endregion

        #region Settings Properties

        /// <summary>
        /// Set whether the image of asterrisk
        /// </summary>
        public static Bitmap ImageAsterrisk
        {

            // These image setters change shared static state in MessageBoxWpf, so they affect
            // every message box opened later in the process.
            set { MessageBoxWpf.SetImage(MessageBoxExIcon.Asterisk, value); }
        }

        /// <summary>
        /// Set whether the image of error
        /// </summary>
        public static Bitmap ImageError
        {

            set { MessageBoxWpf.SetImage(MessageBoxExIcon.Error, value); }
        }

        /// <summary>
        /// Set whether the image of exclamation
        /// </summary>
        public static Bitmap ImageExclamation
        {

            set { MessageBoxWpf.SetImage(MessageBoxExIcon.Exclamation, value); }
        }

        /// <summary>
        /// Set whether the image of hand
        /// </summary>
        public static Bitmap ImageHand
        {
            set { MessageBoxWpf.SetImage(MessageBoxExIcon.Hand, value); }
        }

        /// <summary>
        /// Set whether the image of information
        /// </summary>
        public static Bitmap ImageInformation
        {

            set { MessageBoxWpf.SetImage(MessageBoxExIcon.Information, value); }
        }

        /// <summary>
        /// Set whether the image of none
        /// </summary>
        public static Bitmap ImageNone
        {

            set { MessageBoxWpf.SetImage(MessageBoxExIcon.None, value); }
        }

        /// <summary>
        /// Set whether the image of question
        /// </summary>
        public static Bitmap ImageQuestion
        {

            set { MessageBoxWpf.SetImage(MessageBoxExIcon.Question, value); }
        }

        /// <summary>
        /// Set whether the image of stop
        /// </summary>
        public static Bitmap ImageStop
        {

            set { MessageBoxWpf.SetImage(MessageBoxExIcon.Stop, value); }
        }

        /// <summary>
        /// Set whether the image of warning
        /// </summary>
        public static Bitmap ImageWarning
        {

            set { MessageBoxWpf.SetImage(MessageBoxExIcon.Warning, value); }
        }


        /// <summary>
        /// Set whether the icon of message window
        /// </summary>
        public static Bitmap IconWindow
        {

            // Sets the window icon shared by all message boxes opened after this call.
            set { MessageBoxWpf.SetIcon(value); }
        }



        /// <summary>
        /// Set the text of abort button
        /// </summary>
        public static string Abort
        {
            // Caption setters insert the key the first time and overwrite it afterwards, so
            // setting a caption twice never throws a duplicate-key error.
            set
            {
                if (MessageBoxWpf.ButtonsText.ContainsKey("Abort"))
                {
                    MessageBoxWpf.ButtonsText["Abort"] = value;
                }
                else
                {
                    MessageBoxWpf.ButtonsText.Add("Abort", value);
                }
            }
        }

        /// <summary>
        /// Set the text of retry button
        /// 
        /// </summary>
        public static string Retry
        {
            set
            {
                if (MessageBoxWpf.ButtonsText.ContainsKey("Retry"))
                {
                    MessageBoxWpf.ButtonsText["Retry"] = value;
                }
                else
                {
                    MessageBoxWpf.ButtonsText.Add("Retry", value);
                }
            }
        }
        /// <summary>
        /// Set the text of ignore button
        /// </summary>
        public static string Ignore
        {





            set
            {
                if (MessageBoxWpf.ButtonsText.ContainsKey("Ignore"))
                {
                    MessageBoxWpf.ButtonsText["Ignore"] = value;
                }
                else
                {
                    MessageBoxWpf.ButtonsText.Add("Ignore", value);
                }
            }
        }
        /// <summary>
        /// Set the text of OK button
        /// </summary>
        public static string OK
        {





            set
            {
                if (MessageBoxWpf.ButtonsText.ContainsKey("OK"))
                {
                    MessageBoxWpf.ButtonsText["OK"] = value;
                }
                else
                {
                    MessageBoxWpf.ButtonsText.Add("OK", value);
                }
            }
        }
        /// <summary>
        /// Set the text of cancel button
        /// </summary>
        public static string Cancel
        {
            set
            {
                if (MessageBoxWpf.ButtonsText.ContainsKey("Cancel"))
                {
                    MessageBoxWpf.ButtonsText["Cancel"] = value;
                }
                else
                {
                    MessageBoxWpf.ButtonsText.Add("Cancel", value);
                }
            }
        }
        /// <summary>
        /// Set the text of yes button
        /// </summary>
        public static string Yes
        {





            set
            {
                if (MessageBoxWpf.ButtonsText.ContainsKey("Yes"))
                {
                    MessageBoxWpf.ButtonsText["Yes"] = value;
                }
                else
                {
                    MessageBoxWpf.ButtonsText.Add("Yes", value);
                }
            }
        }
        /// <summary>
        /// Set the text of No button
        /// </summary>
        public static string No
        {





            set
            {
                if (MessageBoxWpf.ButtonsText.ContainsKey("No"))
                {
                    MessageBoxWpf.ButtonsText["No"] = value;
                }
                else
                {
                    MessageBoxWpf.ButtonsText.Add("No", value);
                }
            }
        }





        /// <summary>
        /// Set the FlowDirection of this window
        /// </summary>
        public static FlowDirection FlowDirection
        {
            // A static default used by later boxes; the overloads that take a FlowDirection pass
            // their own value to the window constructor.
            set { MessageBoxWpf.FlowDirectionWin = value; }
        }


        #endregion
    }

}
