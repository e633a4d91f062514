using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;

namespace Solmevel.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for BusyIndicator.xaml
    /// </summary>
	public partial class BusyIndicator : UserControl
	{
		#region Public Properties

		/// <summary>
		/// Default text is read from the resource file once, when the property is registered, and
		/// shared by every instance that leaves Message unset.
		/// </summary>
		public static readonly DependencyProperty MessageProperty
			= DependencyProperty.Register("Message", typeof(string), typeof(BusyIndicator),
					new PropertyMetadata(Solmevel.Presentation.Controls.Properties.Resources.WaitMessage));

		/// <summary>
		/// A null value means no known progress and switches the bar to indeterminate; a byte maps
		/// directly onto the bar's 0 to 100 range.
		/// </summary>
		public static readonly DependencyProperty ProgressProperty
			= DependencyProperty.Register("Progress", typeof(byte?), typeof(BusyIndicator),
					new PropertyMetadata(null, OnProgressPropertyChanged));

		/// <summary>
		/// Setting this to true calls Show and setting it to false calls Hide, so binding and
		/// direct calls share the same show counter.
		/// </summary>
		public static readonly DependencyProperty VisibleProperty
			= DependencyProperty.Register("Visible", typeof(bool), typeof(BusyIndicator),
					new PropertyMetadata(false, OnVisiblePropertyChanged));

		private static void OnVisiblePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs arg)
		{
			var control = (BusyIndicator)o;
			var isVisible = (bool)arg.NewValue;

			if (isVisible)
			{
				control.Show();
			}
			else
			{
				control.Hide();
			}
		}

		/// <summary>
		/// Values above 100 are still assigned; the bar's Maximum of 100 bounds what is drawn.
		/// </summary>
		public static void OnProgressPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs arg)
		{
			var control = (BusyIndicator)o;

			if (arg.NewValue == null)
			{
				control.uxProgress.IsIndeterminate = true;
			}
			else
			{
				control.uxProgress.IsIndeterminate = false;
				byte value = (byte)arg.NewValue;
				control.uxProgress.Value = value;
			}
		}

		/// <summary>
		/// Number of Show calls not yet matched by a Hide; the overlay only hides when this returns
		/// to zero.
		/// </summary>
		private int prvShowCount = 0;
		private bool prvIsHiding;
		private bool prvIsShowing;
		private Storyboard prvHideStoryboard;
		private Storyboard prvShowStoryboard;
		private Window prvParent;
		/// <summary>
		/// Element that held focus in the parent window before showing, given focus back after the
		/// overlay collapses.
		/// </summary>
		private UIElement prvFocused;
		private Action<Dictionary<string, object>> prvHideAction;
		/// <summary>
		/// Values added by Hide(key, value) across nested calls, passed to the hide action; cleared
		/// only by OnHiding(action).
		/// </summary>
		private readonly Dictionary<string, object> prvHideResults = new Dictionary<string, object>();
		/// <summary>
		/// Occurs when the currently showing <see cref="BusyIndicator"/> is starting to hide
		/// </summary>
		public event EventHandler Hiding;

		#endregion

		#region Constructor
		public BusyIndicator()
		{
			this.InitializeComponent();

			prvHideStoryboard = (Storyboard)this.Resources["HideAction"];
			prvShowStoryboard = (Storyboard)this.Resources["ShowAction"];
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Shows this <see cref="BusyIndicator"/>
		/// </summary>
		public void Show()
		{
			// Nested Show calls only raise the counter, so a second caller does not restart the
			// fade or overwrite the saved focus.
			prvShowCount++;
			// Show only once
			if (prvShowCount == 1)
			{
				// Stopping the fade-out here leaves the overlay visible, and the focus saved by
				// the earlier Show is kept.
				if (prvIsHiding) // in case Show is called while the control is already showing and is now hiding, cancel the hiding action
				{
					prvIsHiding = false;
					prvHideStoryboard.Stop(this);
				}
				else // if it's not hiding, show normally
				{
					// A new busy period starts with no hiding results.
					prvHideResults.Clear();
					if (prvParent == null)
						SetParentWindow(this);
					if (prvParent != null)
						prvFocused = FocusManager.GetFocusedElement(prvParent) as UIElement;
					base.Visibility = System.Windows.Visibility.Visible;
					prvIsShowing = true;
					prvShowStoryboard.Begin(this);
					// Deferred to Render priority so focus is moved after the overlay has become
					// visible; this keeps keyboard input off the controls underneath.
					this.Dispatcher.BeginInvoke((Action)(() => uxProgress.Focus()), System.Windows.Threading.DispatcherPriority.Render);
				}
			}
		}

		/// <summary>
		/// Throws while any Show is outstanding, so results and action cannot be swapped in the
		/// middle of a busy period.
		/// </summary>
		public void OnHiding(Action<Dictionary<string, object>> action)
		{
			if (prvShowCount > 0)
			{
				throw new InvalidOperationException("OnHiding must be called before any Show call");
			}
			prvHideResults.Clear();
			prvHideAction = action;
		}

		protected virtual void OnHiding()
		{
			if (prvHideAction != null)
				prvHideAction(prvHideResults);
			if (Hiding != null)
				Hiding(this, EventArgs.Empty);
		}

		/// <summary>
		/// Walks to the root of the visual tree; the parent stays null when the root is not a
		/// Window, for example before the control is loaded.
		/// </summary>
		private void SetParentWindow(DependencyObject obj)
		{
			DependencyObject relatedObject = VisualTreeHelper.GetParent(obj);
			if (relatedObject == null)
			{
				prvParent = obj as Window;
			}
			else
			{
				SetParentWindow(relatedObject);
			}
		}

		/// <summary>
		/// Hides this <see cref="BusyIndicator"/>
		/// </summary>
		public void Hide()
		{
			Hide(null, null);
		}

		/// <summary>
		/// Hides the <see cref="BusyIndicator"/>
		/// add the value to the hiding results with the given key
		/// </summary>
		public void Hide(string key, object value)
		{
			// Hide only after all Show operations has been finished
			if (prvShowCount > 0)
			{
				// A repeated key makes Dictionary.Add throw, so each key may be supplied only once
				// per busy period; Show clears the results when a new period starts.
				if (key != null)
					prvHideResults.Add(key, value);
				// Extra Hide calls while the count is zero are ignored, so the count never goes
				// negative.
				prvShowCount--;
				if (prvShowCount == 0)
				{
					// While the fade-in is still running, the overlay collapses at once with no
					// fade-out.
					if (prvIsShowing) // in case Hide is called while the control is already hiding and is now showing, cancel the showing action
					//	or in case it is showing for the first time, callapse the control completly
					{
						prvIsShowing = false;
						prvShowStoryboard.Stop();
						base.Visibility = System.Windows.Visibility.Collapsed;
						OnHiding();
						if (prvFocused != null)
						{
							this.Dispatcher.BeginInvoke((Action)(() => prvFocused.Focus()));
						}
					}
					else // if it's not showing, hide normally
					{
						prvIsHiding = true;
						prvHideStoryboard.Begin(this, true);
					}
				}
			}
		}

		#endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets whether this <see cref="BusyIndicator"/> is visible
		/// while using binding
		/// </summary>
		public bool Visible
		{
			get { return (bool)base.GetValue(VisibleProperty); }
			set { base.SetValue(VisibleProperty, value); }
		}

		/// <summary>
		/// Shared by both storyboards; only the hide path collapses the control, raises hiding and
		/// restores focus.
		/// </summary>
		private void Storyboard_Completed(object sender, EventArgs e)
		{
			if (prvIsHiding)
			{
				base.Visibility = System.Windows.Visibility.Collapsed;
				prvIsHiding = false;
				this.OnHiding();
				if (prvFocused != null)
				{
					this.Dispatcher.BeginInvoke((Action)(() => prvFocused.Focus()));
				}
			}
			if (prvIsShowing)
			{
				prvIsShowing = false;
			}
		}

		/// <summary>
		/// Gets the Visibility of the control
		/// </summary>
		public new Visibility Visibility
		{
			get
			{
				return base.Visibility;
			}
		}
		/// <summary>
		/// Gets or sets the message to show under the progress bar
		/// </summary>
		public string Message
		{
			get { return (string)base.GetValue(MessageProperty); }
			set { base.SetValue(MessageProperty, value); }
		}

		/// <summary>
		/// Gets or sets the current progress value
		/// </summary>
		public byte? Progress
		{
			get { return (byte?)base.GetValue(ProgressProperty); }
			set { base.SetValue(ProgressProperty, value); }
		}
		#endregion
	}
}
