/*
 * Builds a WPF message-box window that sizes itself around its message text, shows a row of
 * buttons and an optional icon, and records in Result which button closed it. Every message
 * constructor first runs the parameterless one, which loads the XAML and picks the resource
 * manager, then sets the flow direction, title, text, buttons and icon. Static members are shared
 * by all instances: label overrides, the default flow direction, the window icon and one cached
 * image per icon kind. GetImage fills that cache lazily, and SetImage and SetIcon can replace
 * entries ahead of time. A button click turns the button's Tag into a MessageBoxExResult value and
 * closes the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ImageSource = System.Windows.Media.ImageSource;

namespace Solmevel.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for MessageBoxWpf.xaml
    /// </summary>
    public partial class MessageBoxWpf
    {
        /// <summary>
        /// Maps a button name such as "OK" or "Cancel" to the label to show. When a name has no
        /// entry, PutButton falls back to the resource string of that name.
        /// </summary>
        public static Dictionary<string, string> ButtonsText = new Dictionary<string, string>();
        /// <summary>
        /// Applied by every message constructor. The five-argument constructor then overwrites it
        /// with its own argument.
        /// </summary>
        public static FlowDirection FlowDirectionWin = FlowDirection.RightToLeft;
        /// <summary>
        /// One cached image per icon kind, shared by all windows. Each is filled on first use by
        /// GetImage, or ahead of time by SetImage.
        /// </summary>
        private static ImageSource ImageAsterrisk;
        private static ImageSource ImageError;
        private static ImageSource ImageExclamation;
        private static ImageSource ImageHand;
        private static ImageSource ImageInformation;
        private static ImageSource ImageQuestion;
        private static ImageSource ImageStop;
        private static ImageSource ImageWarning;
        /// <summary>
        /// Read only in the parameterless constructor, so SetIcon must run before a window is built
        /// for that window to get the icon.
        /// </summary>
        private static ImageSource IconWindow;
        /// <summary>
        /// Allocated once per window, sized to the button count of the first PutButton call.
        /// </summary>
        private Button[] prvButtons;
        /// <summary>
        /// Set only by the button click handler. It keeps its default value if the window closes
        /// without a button click.
        /// </summary>
        public MessageBoxExResult Result;
        /// <summary>
        /// Supplies both the icon bitmaps and the button labels. A caller may assign it before the
        /// first window is built.
        /// </summary>
        public static System.Resources.ResourceManager ResouceManager;

        public MessageBoxWpf()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            // Replaced only when unset, so a manager assigned by the caller is kept for this and
            // later windows.
            if (ResouceManager == null)
            {
                ResouceManager = Properties.Resources.ResourceManager;
            }
            // Left unchanged when SetIcon was never called with a bitmap, so the window keeps the
            // icon it already has.
            if (IconWindow != null)
            {
                Icon = IconWindow;
            }
        }

        public MessageBoxWpf(string message)
            : this()
        {
            FlowDirection = FlowDirectionWin;
            SetText(message);
            PutButton(MessageBoxExButtons.OK);
        }

        public MessageBoxWpf(string message, string title)
            : this()
        {
            FlowDirection = FlowDirectionWin;
            Title = title;
            SetText(message);
            PutButton(MessageBoxExButtons.OK);
        }

        public MessageBoxWpf(string message, string title, MessageBoxExButtons messageBoxButton)
            : this()
        {
            FlowDirection = FlowDirectionWin;
            Title = title;
            SetText(message);
            PutButton(messageBoxButton);
        }

        public MessageBoxWpf(string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon)
            : this()
        {
            FlowDirection = FlowDirectionWin;
            Title = title;
            SetText(message);
            PutButton(messageBoxButton);
            // MessageBoxExIcon.None yields null, which leaves the icon area empty.
            uxIconMessage.Source = GetImage(messageBoxIcon);
        }

        public MessageBoxWpf(string message, string title, MessageBoxExButtons messageBoxButton, MessageBoxExIcon messageBoxIcon, FlowDirection flowDirection )
            : this()
        {
            FlowDirection = FlowDirectionWin;
            Title = title;
            SetText(message);
            PutButton(messageBoxButton);
            uxIconMessage.Source = GetImage(messageBoxIcon);
            // Runs after the default was applied at the top, so the flowDirection argument is the
            // one that takes effect.
            FlowDirection = flowDirection;
        }

        /// <summary>
        /// Returns the cached image if one exists. Otherwise it loads the bitmap by resource name,
        /// converts it to a WPF image and caches it. None, or a resource that GetObject does not
        /// find, gives null, and nothing is cached, so the next call tries the lookup again.
        /// </summary>
        private ImageSource GetImage(MessageBoxExIcon imagetype)
        {
            ImageSource image = null;
            Bitmap imageIcon = null;
            switch (imagetype)
            {
                case MessageBoxExIcon.None:
                    break;
                case MessageBoxExIcon.Asterisk:
                    if (ImageAsterrisk != null)
                    {
                        return ImageAsterrisk;
                    }
                    imageIcon = (Bitmap)ResouceManager.GetObject("Asterrisk");
                    break;
                case MessageBoxExIcon.Error:
                    if (ImageError != null)
                    {
                        return ImageError;
                    }
                    imageIcon = (Bitmap)ResouceManager.GetObject("Error");
                    break;
                case MessageBoxExIcon.Exclamation:
                    if (ImageExclamation != null)
                    {
                        return ImageExclamation;
                    }
                    imageIcon = (Bitmap)ResouceManager.GetObject("Exclamation");
                    break;
                case MessageBoxExIcon.Hand:
                    if (ImageHand != null)
                    {
                        return ImageHand;
                    }
                    imageIcon = (Bitmap)ResouceManager.GetObject("Hand");
                    break;
                case MessageBoxExIcon.Information:
                    if (ImageInformation != null)
                    {
                        return ImageInformation;
                    }
                    imageIcon = (Bitmap)ResouceManager.GetObject("Information");
                    break;
                case MessageBoxExIcon.Question:
                    if (ImageQuestion != null)
                    {
                        return ImageQuestion;
                    }
                    imageIcon = (Bitmap)ResouceManager.GetObject("Question");
                    break;
                case MessageBoxExIcon.Stop:
                    if (ImageStop != null)
                    {
                        return ImageStop;
                    }
                    imageIcon = (Bitmap)ResouceManager.GetObject("Stop");
                    break;
                case MessageBoxExIcon.Warning:
                    if (ImageWarning != null)
                    {
                        return ImageWarning;
                    }

                    imageIcon = (Bitmap)ResouceManager.GetObject("Warning");
                    break;
                default:
                    // Any value outside the listed kinds throws rather than returning null.
                    throw new ArgumentOutOfRangeException();
            }


            if (imageIcon != null)
            {
                // Turns the GDI bitmap handle into a WPF BitmapSource covering the whole bitmap,
                // with no palette and default size options.
                image = Imaging.CreateBitmapSourceFromHBitmap(
                    imageIcon.GetHbitmap(),
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                // Stores the result under the same kind, so later calls return it at the first
                // check of the switch above.
                switch (imagetype)
                {
                    case MessageBoxExIcon.Asterisk:
                        ImageAsterrisk = image;
                        break;
                    case MessageBoxExIcon.Error:
                        ImageError = image;
                        break;
                    case MessageBoxExIcon.Exclamation:
                        ImageExclamation = image;
                        break;
                    case MessageBoxExIcon.Hand:
                        ImageHand = image;
                        break;
                    case MessageBoxExIcon.Information:
                        ImageInformation = image;
                        break;
                    case MessageBoxExIcon.Question:
                        ImageQuestion = image;
                        break;
                    case MessageBoxExIcon.Stop:
                        ImageStop = image;
                        break;
                    case MessageBoxExIcon.Warning:
                        ImageWarning = image;
                        break;
                }
            }
            return image;
        }

        /// <summary>
        /// Replaces the cached image for one icon kind, for windows built afterwards. A null
        /// bitmap, or the None kind, changes nothing, so a cached image cannot be cleared this way.
        /// </summary>
        public static void SetImage(MessageBoxExIcon imagetype, Bitmap image)
        {
            ImageSource imagesourec = null;
            if (image != null)
            {
                imagesourec = Imaging.CreateBitmapSourceFromHBitmap(
                    image.GetHbitmap(),
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                switch (imagetype)
                {
                    case MessageBoxExIcon.None:
                        break;
                    case MessageBoxExIcon.Asterisk:
                        ImageAsterrisk = imagesourec;
                        break;
                    case MessageBoxExIcon.Error:
                        ImageError = imagesourec;
                        break;
                    case MessageBoxExIcon.Exclamation:
                        ImageExclamation = imagesourec;

                        break;
                    case MessageBoxExIcon.Hand:
                        ImageHand = imagesourec;
                        break;
                    case MessageBoxExIcon.Information:
                        ImageInformation = imagesourec;
                        break;
                    case MessageBoxExIcon.Question:
                        ImageQuestion = imagesourec;
                        break;
                    case MessageBoxExIcon.Stop:
                        ImageStop = imagesourec;
                        break;
                    case MessageBoxExIcon.Warning:
                        ImageWarning = imagesourec;
                        break;
                }
            }
        }

        /// <summary>
        /// A null bitmap leaves any earlier window icon in place.
        /// </summary>
        public static void SetIcon(Bitmap image)
        {
            if (image != null)
            {
                IconWindow = Imaging.CreateBitmapSourceFromHBitmap(
                    image.GetHbitmap(),
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
        }

        /// <summary>
        /// Each pair holds a button name and whether that button is the default, the one pressed by
        /// Enter. The name serves as the Tag parsed into Result and as the key for the label. For
        /// example, OKCancel gives OK then Cancel, with Cancel as the default.
        /// </summary>
        private void PutButton(MessageBoxExButtons buttentype)
        {
            // Removes any buttons already in the panel before the new set is added.
            uxPanelButton.Children.Clear();

            List<Tuple<string, bool>> lstButton = new List<Tuple<string, bool>>();

            switch (buttentype)
            {
                case MessageBoxExButtons.None:
                    break;
                case MessageBoxExButtons.AbortRetryIgnore:
                    lstButton.Add(new Tuple<string, bool>("Abort", true));
                    lstButton.Add(new Tuple<string, bool>("Retry", false));
                    lstButton.Add(new Tuple<string, bool>("Ignore", false));
                    break;
                case MessageBoxExButtons.OK:
                    lstButton.Add(new Tuple<string, bool>("OK", true));
                    break;
                case MessageBoxExButtons.OKCancel:
                    lstButton.Add(new Tuple<string, bool>("OK", false));
                    lstButton.Add(new Tuple<string, bool>("Cancel", true));
                    break;
                case MessageBoxExButtons.RetryCancel:
                    lstButton.Add(new Tuple<string, bool>("Retry", false));
                    lstButton.Add(new Tuple<string, bool>("Cancel", true));
                    break;
                case MessageBoxExButtons.YesNo:
                    lstButton.Add(new Tuple<string, bool>("Yes", false));
                    lstButton.Add(new Tuple<string, bool>("No", true));
                    break;
                case MessageBoxExButtons.YesNoCancel:
                    lstButton.Add(new Tuple<string, bool>("Yes", false));
                    lstButton.Add(new Tuple<string, bool>("No", false));
                    lstButton.Add(new Tuple<string, bool>("Cancel", true));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Reused when it already exists. Its length comes from the first call.
            if (prvButtons == null)
            {
                prvButtons = new Button[lstButton.Count];
            }

            // Buttons are added in list order, each 75 by 23 with a margin of 3.
            for (int i = 0; i < lstButton.Count; i++)
            {
                prvButtons[i] = new Button();
                prvButtons[i].Click += ExMessageBoxWpf_Click;
                prvButtons[i].Width = 75;
                prvButtons[i].Height = 23;
                prvButtons[i].Margin = new Thickness(3);
                uxPanelButton.Children.Add(prvButtons[i]);
                prvButtons[i].Tag = lstButton[i].Item1;
                prvButtons[i].IsDefault = lstButton[i].Item2;

                // A label set in ButtonsText wins over the resource string for the same name.
                if (ButtonsText.ContainsKey(lstButton[i].Item1))
                {
                    prvButtons[i].Content = ButtonsText[lstButton[i].Item1];
                }
                else
                {
                    prvButtons[i].Content = ResouceManager.GetString(lstButton[i].Item1);
                }
            }
        }

        private void ExMessageBoxWpf_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Enum.Parse needs the Tag to match a MessageBoxExResult member name exactly, or it
            // throws.
            Result = (MessageBoxExResult)Enum.Parse(typeof(MessageBoxExResult), (string)button.Tag);
            Close();
        }

        /// <summary>
        /// Measures the text against a fixed width budget and then grows the window to fit it. For
        /// example, if borders and icon column add up to 100, the text may use 600; a measured
        /// width of 250 is raised to 300, so the window becomes at least 400 wide.
        /// </summary>
        private void SetText(string text)
        {
            // The amount subtracted from 700 is the window frame on both sides, plus the icon
            // column, plus 40 of padding. The same amount is added back further down.
            double maxwidthControl = 700 - ((SystemParameters.ThickHorizontalBorderHeight + SystemParameters.BorderWidth) * 2 + this.gridmessage.ColumnDefinitions[0].Width.Value + 40);
            var size = new System.Windows.Size(maxwidthControl, Double.MaxValue);
            uxMessageTextBlock.Text = text;
            uxMessageTextBlock.Measure(size);
            // DesiredSize holds the wrapped size of the text within that width, at whatever height
            // it needs.
            size = uxMessageTextBlock.DesiredSize;
            // A floor of 300 keeps short messages from producing a narrow window.
            if (size.Width < 300)
            {
                size.Width = 300;
            }

            double minwidthwindow = size.Width + ((SystemParameters.ThickHorizontalBorderHeight + SystemParameters.BorderWidth) * 2 + this.gridmessage.ColumnDefinitions[0].Width.Value + 40);
            // The window only ever grows here, never shrinks.
            if (Width < minwidthwindow)
            {
                Width = Math.Round(minwidthwindow);
            }

            // Adds the third grid row, 20 of padding, and the top and bottom frame plus the
            // caption to the text height. For example, text 60 high, a row of 40 and a frame of 30
            // give 150.
            double minheightwindow = size.Height + gridmessage.RowDefinitions[2].Height.Value + 20 + ((SystemParameters.ThickVerticalBorderWidth + SystemParameters.BorderWidth) * 2 + SystemParameters.CaptionWidth);
            // Height is capped at 500 however tall the text is. In that case the alignment of the
            // icon and text is left as it was.
            if (minheightwindow > 500)
            {
                Height = 500;
            }
            else if (Height < minheightwindow)
            {
                // When the window must grow, the icon and text are pinned to the top and the text
                // gets a top margin of 10.
                Height = Math.Round(minheightwindow);
                uxIconMessage.VerticalAlignment = VerticalAlignment.Top;
                uxMessageTextBlock.VerticalAlignment = VerticalAlignment.Top;
                uxMessageTextBlock.Margin= new Thickness(5,10,10,0);

            }
            else
            {
                // When the current height already fits, the icon and text are centred vertically.
                uxIconMessage.VerticalAlignment = VerticalAlignment.Center;
                uxMessageTextBlock.VerticalAlignment = VerticalAlignment.Center;
            }
        }
    }
}
