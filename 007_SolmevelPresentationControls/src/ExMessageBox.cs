/*
 * Wraps the MessageBoxWpf dialog in static calls. Every Show and ShowMessageBox overload builds a
 * new dialog from the given message, title, buttons, icon or flow direction, runs it modally with
 * ShowDialog and returns its Result after it closes. The DependencyObject extension overloads find
 * the enclosing Window and pass everything on to the Window overload of the same shape. That
 * overload decides whether the dialog gets an Owner, is shown without one, or is not shown at all.
 * The set-only properties at the end write into static members of MessageBoxWpf (images per icon,
 * window icon, button captions, flow direction), so these settings are shared by every caller in
 * the process rather than passed to each dialog.
 */
using System.Drawing;
using System.Windows;

namespace Solmevel.Presentation.Controls
{
    /// <summary>
    /// Static entry points that build a MessageBoxWpf, show it modally and return its Result. The
    /// Show overloads never skip the dialog. The ShowMessageBox overloads return MessageBoxExResult.None
    /// without showing anything when a non-null owner has no presentation source.
    /// </summary>
    public static class ExMessageBoxWpf
    {
        #region Methods

        #region Public

        #region Show
        #region --> string message
        /// <summary>
        /// ShowDialog returns only after the dialog closes, so reading Result afterwards yields the
        /// button the user picked. No owner is set, so the box is not tied to any window.
        /// </summary>
        public static MessageBoxExResult Show(string message)
        {
            MessageBoxWpf w = new MessageBoxWpf(message);
            w.ShowDialog();

            return w.Result;
        }

        #endregion --> string message

        #region --> string message,string title

        /// <summary>
        /// Same flow as the message-only overload, with the title also passed to the constructor.
        /// </summary>
        public static MessageBoxExResult Show(string message, string title)
        {
            MessageBoxWpf w = new MessageBoxWpf(message, title);
            w.ShowDialog();

            return w.Result;
        }

        #endregion --> string message,string title

        #region --> string message ,string title ,MessageBoxButton messageBoxButton 

        /// <summary>
        /// The button set chosen here decides which MessageBoxExResult values the user can produce.
        /// </summary>
        public static MessageBoxExResult Show(string message, string title, MessageBoxExButtons messageBoxButton)
        {
            MessageBoxWpf w = new MessageBoxWpf(message, title, messageBoxButton);
            w.ShowDialog();

            return w.Result;
        }

        #endregion --> string message ,string title ,MessageBoxButton messageBoxButton 

        #region --> string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon

        /// <summary>
        /// The icon value is passed to the constructor, and the image shown for it can be replaced
        /// through the Image properties below.
        /// </summary>
        public static MessageBoxExResult Show(string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon)
        {
            MessageBoxWpf w = new MessageBoxWpf(message, title, messageBoxButton, messageBoxIcon);
            w.ShowDialog();

            return w.Result;
        }

        #endregion --> string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon

        #region --> string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon ,Window owner

        /// <summary>
        /// Unlike the ShowMessageBox overloads, this one always shows the dialog. An owner that has
        /// not been shown yet, or is already closed, only loses the Owner assignment, and the box
        /// still opens unowned.
        /// </summary>
        public static MessageBoxExResult Show(string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon, Window owner)
        {
            MessageBoxWpf w = new MessageBoxWpf(message, title, messageBoxButton, messageBoxIcon);

            if (owner != null)
            {
                // FromVisual returns null when the window is not attached to a presentation
                // source. WPF rejects an Owner window that has never been shown, so the null check
                // guards the assignment.
                PresentationSource source = PresentationSource.FromVisual(owner);
                if (source != null)
                {
                    w.Owner = owner;
                }
                w.ShowDialog();
                return w.Result;
            }
            else
            {
                w.ShowDialog();
                return w.Result;
            }
        }

        #endregion --> string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon ,Window owner

        #region --> string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon ,Window owner ,FlowDirection flowDirection

        /// <summary>
        /// Passes flowDirection to the constructor, for example RightToLeft, and shows the dialog
        /// without an owner. This overload takes no Window argument.
        /// </summary>
        public static MessageBoxExResult Show(string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon, FlowDirection flowDirection)
        {
            MessageBoxWpf w = new MessageBoxWpf(message, title, messageBoxButton, messageBoxIcon, flowDirection);

            w.ShowDialog();

            return w.Result;
        }

        #endregion --> string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon ,Window owner ,FlowDirection flowDirection
        #endregion Show

        #region ShowMessageBox

        #region --> this DependencyObject owner ,string message
        /// <summary>
        /// نمایش پیغام به همراه 
        /// </summary>
        /// <param name="owner">مشخص کردن مالک پیغام </param>
        /// <param name="message">پیغامی که باید نمایش داده شود</param>
        public static MessageBoxExResult ShowMessageBox(this DependencyObject owner, string message)
        {
            // Window.GetWindow returns the Window that hosts owner. Because its static type is
            // Window, the call binds to the Window overload below and not back to this one. If
            // owner is not inside any window, GetWindow yields null and the dialog is shown
            // unowned.
            return ShowMessageBox(Window.GetWindow(owner), message);
        }
        #endregion --> this DependencyObject owner ,string message

        #region --> this DependencyObject owner ,string message ,string title

        public static MessageBoxExResult ShowMessageBox(this DependencyObject owner, string message, string title)
        {
            // Resolves the host window as in the message-only extension, then adds the title.
            return ShowMessageBox(Window.GetWindow(owner), message, title);
        }

        #endregion --> this DependencyObject owner ,string message ,string title

        #region --> this DependencyObject owner ,string message ,string title ,MessageBoxButton messageBoxButton

        public static MessageBoxExResult ShowMessageBox(this DependencyObject owner, string message, string title, MessageBoxExButtons messageBoxButton)
        {
            // Forwards to the Window overload, which keeps the same three outcomes: owned, unowned
            // or skipped.
            return ShowMessageBox(Window.GetWindow(owner), message, title, messageBoxButton);
        }

        #endregion --> this DependencyObject owner ,string message ,string title ,MessageBoxButton messageBoxButton

        #region --> this DependencyObject owner ,string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon

        public static MessageBoxExResult ShowMessageBox(this DependencyObject owner, string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon)
        {
            // Same resolution through GetWindow, with buttons and icon passed unchanged.
            return ShowMessageBox(Window.GetWindow(owner), message, title, messageBoxButton, messageBoxIcon);
        }

        #endregion --> this DependencyObject owner ,string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon

        #region --> this DependencyObject owner ,string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon ,Window Parent

        public static MessageBoxExResult ShowMessageBox(this DependencyObject owner, string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon, Window Parent)
        {
            // Forwards every argument, Parent included, to the Window overload with the same
            // parameter list.
            return ShowMessageBox(Window.GetWindow(owner), message, title, messageBoxButton, messageBoxIcon, Parent);
        }

        #endregion --> this DependencyObject owner ,string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon ,Window Parent

        #region --> this DependencyObject owner ,string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon ,FlowDirection flowDirection

        public static MessageBoxExResult ShowMessageBox(this DependencyObject owner, string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon, FlowDirection flowDirection)
        {
            // Forwards flowDirection so the Window overload can pass it to the dialog's
            // constructor.
            return ShowMessageBox(Window.GetWindow(owner), message, title, messageBoxButton, messageBoxIcon, flowDirection);
        }

        #endregion --> this DependencyObject owner ,string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon ,FlowDirection flowDirection

        #region --> this Window owner ,string message

        /// <summary>
        /// There are three outcomes. With a null owner, the dialog is shown unowned. With an owner
        /// that has a presentation source, the dialog is shown owned by it. With an owner that has
        /// no source, the method returns None. For example, calling this from a window's
        /// constructor before Show falls into the third case.
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this Window owner, string message)
        {
            // The dialog is constructed before the owner is checked, so it is built even on the
            // path where it is never shown.
            MessageBoxWpf w = new MessageBoxWpf(message);

            if (owner != null)
            {
                // A null source means the window is not currently displayed, and this overload
                // treats that as a reason not to show the dialog at all.
                PresentationSource p = PresentationSource.FromVisual(owner);

                if (p != null)
                {
                    // Owner is assigned before ShowDialog, so the dialog opens tied to this window
                    // and not as a separate top-level window.
                    w.Owner = owner;

                    w.ShowDialog();

                    return w.Result;
                }
            }
            else
            {
                // A null owner is a deliberate way to show the box unowned. It is not treated like
                // an owner that has no source.
                w.ShowDialog();

                return w.Result;
            }
            // Reached only when an owner window was given but has no PresentationSource, meaning
            // it has not been shown or is already closed. No dialog is shown in that case, and the
            // caller gets MessageBoxExResult.None without the user being asked.
            return MessageBoxExResult.None;
        }

        #endregion --> this Window owner ,string message

        #region --> this Window owner ,string message ,string title

        /// <summary>
        /// Same three-way decision as the message-only Window overload, with the title also passed
        /// to the constructor.
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this Window owner, string message, string title)
        {
            MessageBoxWpf w = new MessageBoxWpf(message, title);

            if (owner != null)
            {
                PresentationSource p = PresentationSource.FromVisual(owner);

                if (p != null)
                {
                    // Owner is set only after FromVisual confirmed the window is displayed.
                    w.Owner = owner;

                    w.ShowDialog();

                    return w.Result;
                }
            }
            else
            {
                w.ShowDialog();

                return w.Result;
            }
            // Reached in the same case as in the message-only overload, so a caller comparing
            // against OK or Yes sees None as a refusal.
            return MessageBoxExResult.None;
        }

        #endregion --> this Window owner ,string message ,string title

        #region --> this Window owner ,string message ,string title ,MessageBoxButton messageBoxButton

        /// <summary>
        /// The caller gets None both when the user closes the dialog without a button and when the
        /// dialog is skipped. These two cases cannot be told apart from the return value.
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this Window owner, string message, string title, MessageBoxExButtons messageBoxButton)
        {
            MessageBoxWpf w = new MessageBoxWpf(message, title, messageBoxButton);

            if (owner != null)
            {
                PresentationSource p = PresentationSource.FromVisual(owner);

                if (p != null)
                {
                    // Owner assignment comes first, then the blocking ShowDialog call.
                    w.Owner = owner;

                    w.ShowDialog();

                    return w.Result;
                }
            }
            else
            {
                w.ShowDialog();

                return w.Result;
            }
            return MessageBoxExResult.None;
        }

        #endregion --> this Window owner ,string message ,string title ,MessageBoxButton messageBoxButton

        #region --> this Window owner ,string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon

        /// <summary>
        /// Builds the dialog with buttons and icon, then applies the same owner rules as the
        /// overloads above.
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this Window owner, string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon)
        {
            MessageBoxWpf w = new MessageBoxWpf(message, title, messageBoxButton, messageBoxIcon);

            if (owner != null)
            {
                PresentationSource p = PresentationSource.FromVisual(owner);

                if (p != null)
                {
                    w.Owner = owner;

                    w.ShowDialog();

                    return w.Result;
                }
            }
            else
            {
                w.ShowDialog();

                return w.Result;
            }
            // Owner given but not displayed, so no dialog is shown and the method returns None.
            return MessageBoxExResult.None;
        }

        #endregion --> this Window owner ,string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon

        #region --> this Window owner ,string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon ,Window Parent

        /// <summary>
        /// Ownership is decided only by owner, exactly as in the overloads above.
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this Window owner, string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon, Window Parent)
        {
            MessageBoxWpf w = new MessageBoxWpf(message, title, messageBoxButton, messageBoxIcon);

            if (owner != null)
            {
                PresentationSource p = PresentationSource.FromVisual(owner);

                if (p != null)
                {
                    // The dialog is tied to owner, not to Parent.
                    w.Owner = owner;

                    w.ShowDialog();

                    return w.Result;
                }
            }
            else
            {
                w.ShowDialog();

                return w.Result;
            }
            return MessageBoxExResult.None;
        }

        #endregion --> this Window owner ,string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon ,Window Parent

        #region --> this Window owner ,string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon ,FlowDirection flowDirection

        /// <summary>
        /// Combines the owner rules above with a per-call flow direction passed to the constructor.
        /// </summary>
        public static MessageBoxExResult ShowMessageBox(this Window owner, string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon, FlowDirection flowDirection)
        {
            MessageBoxWpf w = new MessageBoxWpf(message, title, messageBoxButton, messageBoxIcon, flowDirection);

            if (owner != null)
            {
                PresentationSource p = PresentationSource.FromVisual(owner);
                // The same source check as the other Window overloads applies, so a right-to-left
                // dialog for a hidden owner is skipped too.
                if (p != null)
                {
                    w.Owner = owner;

                    w.ShowDialog();

                    return w.Result;
                }
            }
            else
            {
                w.ShowDialog();

                return w.Result;
            }
            // The dialog was built with flowDirection but never shown, so the method returns None.
            return MessageBoxExResult.None;
        }

        #endregion --> this Window owner ,string message ,string title ,MessageBoxButton messageBoxButton ,MessageBoxImage messageBoxIcon ,FlowDirection flowDirection

        #endregion ShowMessageBox

        #region Images

        /// <summary>
        /// Each setter passes its bitmap to MessageBoxWpf.SetImage under its own MessageBoxExIcon
        /// key. The properties are set-only, so an image cannot be read back through this class.
        /// </summary>
        public static Bitmap ImageAsterrisk { set { MessageBoxWpf.SetImage(MessageBoxExIcon.Asterisk, value); } }
        public static Bitmap ImageError { set { MessageBoxWpf.SetImage(MessageBoxExIcon.Error, value); } }
        public static Bitmap ImageExclamation { set { MessageBoxWpf.SetImage(MessageBoxExIcon.Exclamation, value); } }
        /// <summary>
        /// Hand, Stop and Error are distinct keys here, so each can be given a different picture.
        /// </summary>
        public static Bitmap ImageHand { set { MessageBoxWpf.SetImage(MessageBoxExIcon.Hand, value); } }
        public static Bitmap ImageInformation { set { MessageBoxWpf.SetImage(MessageBoxExIcon.Information, value); } }
        /// <summary>
        /// Even MessageBoxExIcon.None has its own image slot.
        /// </summary>
        public static Bitmap ImageNone { set { MessageBoxWpf.SetImage(MessageBoxExIcon.None, value); } }
        public static Bitmap ImageQuestion { set { MessageBoxWpf.SetImage(MessageBoxExIcon.Question, value); } }
        public static Bitmap ImageStop { set { MessageBoxWpf.SetImage(MessageBoxExIcon.Stop, value); } }
        public static Bitmap ImageWarning { set { MessageBoxWpf.SetImage(MessageBoxExIcon.Warning, value); } }

        #endregion Images

        #region IconWindow
        /// <summary>
        /// افزودن عکس به interface
        /// </summary>
        public static Bitmap IconWindow { set { MessageBoxWpf.SetIcon(value); } }


        #endregion IconWindow

        #region Text

        /// <summary>
        /// Stores the caption under the key "Abort" in the static MessageBoxWpf.ButtonsText table,
        /// which every caller shares.
        /// </summary>
        public static string Abort
        {
            set
            {
                // Checking ContainsKey first makes the setter insert-or-replace. Assigning "Abort"
                // twice leaves one entry with the latest text instead of calling Add on an
                // existing key.
                if (MessageBoxWpf.ButtonsText.ContainsKey("Abort"))
                { MessageBoxWpf.ButtonsText["Abort"] = value; }
                else
                { MessageBoxWpf.ButtonsText.Add("Abort", value); }
            }
        }

        /// <summary>
        /// Same insert-or-replace pattern for the key "Retry".
        /// </summary>
        public static string Retry
        {
            set
            {
                if (MessageBoxWpf.ButtonsText.ContainsKey("Retry"))
                { MessageBoxWpf.ButtonsText["Retry"] = value; }
                else
                { MessageBoxWpf.ButtonsText.Add("Retry", value); }
            }
        }

        /// <summary>
        /// Same insert-or-replace pattern for the key "Ignore".
        /// </summary>
        public static string Ignore
        {
            set
            {
                if (MessageBoxWpf.ButtonsText.ContainsKey("Ignore"))
                { MessageBoxWpf.ButtonsText["Ignore"] = value; }
                else
                { MessageBoxWpf.ButtonsText.Add("Ignore", value); }
            }
        }

        /// <summary>
        /// Key "OK". Each caption key in this region uses the name of the matching
        /// MessageBoxExResult member.
        /// </summary>
        public static string OK
        {
            set
            {
                if (MessageBoxWpf.ButtonsText.ContainsKey("OK"))
                { MessageBoxWpf.ButtonsText["OK"] = value; }
                else
                { MessageBoxWpf.ButtonsText.Add("OK", value); }
            }
        }

        /// <summary>
        /// Same insert-or-replace pattern for the key "Cancel".
        /// </summary>
        public static string Cancel
        {
            set
            {
                if (MessageBoxWpf.ButtonsText.ContainsKey("Cancel"))
                { MessageBoxWpf.ButtonsText["Cancel"] = value; }
                else
                { MessageBoxWpf.ButtonsText.Add("Cancel", value); }
            }
        }

        /// <summary>
        /// Same insert-or-replace pattern for the key "Yes".
        /// </summary>
        public static string Yes
        {
            set
            {
                if (MessageBoxWpf.ButtonsText.ContainsKey("Yes"))
                { MessageBoxWpf.ButtonsText["Yes"] = value; }
                else
                { MessageBoxWpf.ButtonsText.Add("Yes", value); }
            }
        }

        /// <summary>
        /// Same insert-or-replace pattern for the key "No".
        /// </summary>
        public static string No
        {
            set
            {
                if (MessageBoxWpf.ButtonsText.ContainsKey("No"))
                { MessageBoxWpf.ButtonsText["No"] = value; }
                else
                { MessageBoxWpf.ButtonsText.Add("No", value); }
            }
        }

        #endregion Text

        #region FlowDirection

        /// <summary>
        /// Writes the static MessageBoxWpf.FlowDirectionWin, shared by all callers. The overloads
        /// that take a FlowDirection pass theirs to the constructor instead.
        /// </summary>
        public static FlowDirection FlowDirection { set { MessageBoxWpf.FlowDirectionWin = value; } }

        #endregion FlowDirection

        #endregion Public

        #endregion Methods
    }

    /// <summary>
    /// Button sets the dialog can offer, with fixed numbers. These do not match WPF's
    /// MessageBoxButton, where OK is 0, so convert between the two by name and not by cast.
    /// </summary>
    public enum MessageBoxExButtons
    {
        None = 0,
        AbortRetryIgnore = 1,
        OK = 2,
        OKCancel = 3,
        RetryCancel = 4,
        YesNo = 5,
        YesNoCancel = 6
    }

    /// <summary>
    /// Icon kinds with explicit numbers, each used as a key by the Image setters above.
    /// </summary>
    public enum MessageBoxExIcon
    {
        None = 0,
        Asterisk = 1,
        Error = 2,
        Exclamation = 3,
        Hand = 4,
        Information = 5,
        Question = 6,
        Stop = 7,
        Warning = 8
    }

    /// <summary>
    /// The button the user pressed; each member is the name a button carries in its Tag. None is
    /// 0: no button was pressed, or no dialog was shown.
    /// </summary>
    public enum MessageBoxExResult
    {
        None = 0,
        /// <summary>
        /// The explicit numbers are what a cast to int gives. Changing them changes any stored or
        /// compared integer result.
        /// </summary>
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7
    }
}
