/*
 * Runs a window that edits a start or end title in place. The caller's TitleData changes directly
 * as the user edits, while a deep copy taken at construction is kept in OldTitleData. Appearance
 * is edited through a TextProperty and a ColorProperty built into the appearance panel. Their
 * changes, and each accepted duration, go through OnPropertyModified, which writes the properties
 * back, realigns the title text box and calls the caller's change delegate. The three duration
 * boxes share validation rules and use repeat buttons whose speed and step grow the longer one is
 * held. Cancelled stays true unless OK closed the window.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WelriRa.Property;
using WelriRa.Settings;

namespace WelriRa
{
	/// <summary>
	/// Interaction logic for TitleDialog.xaml
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
		Justification = "oldTitleData is disposed of in Dispose()")]
	public partial class TitleDialog: Window, IDisposable
	{	// Delegates
		/// <summary>
		/// Callback called after changes are applied to titleData.
		/// </summary>
		public delegate void TitleChangedDelegate();

		// Constants
		private const double MAX_DURATION	= 6000.0;
		/// <summary>
		/// Each spin click moves a duration by 0.5 seconds times spinMultiplier, and MAX_DURATION,
		/// 6000, is the upper limit for all three boxes.
		/// </summary>
		private const double SPIN_CHANGE_AMOUNT	= 0.5;

		// Instance variables
		private bool disposed;

		/// <summary>
		/// Ensures window settings are restored only on the first activation, not each time focus
		/// returns.
		/// </summary>
		private bool	activatedAtLeastOnce;
		/// <summary>
		/// Starts true, so closing through Cancel, the title bar or any path other than OK reports
		/// the dialog as cancelled.
		/// </summary>
		private	bool	wasCancelled	= true;

		private TitleChangedDelegate	titleChangedDelegate;
		/// <summary>
		/// Snapshot taken at construction; titleData is the live object the dialog edits.
		/// </summary>
		private TitleData				oldTitleData;
		private TitleData				titleData;

		private TextProperty			textProperty;
		private ColorProperty			backgroundColorProperty;

		/// <summary>
		/// Spin state shared by all three duration button pairs and reset on each mouse-down.
		/// </summary>
		private int			spinMultiplier	= 1;
		private int			speedUpCount;
		private DateTime	spinTimerIntervalChangeTime;


		// *************************************************************************
		//  Constructor: TitleDialog()	
		// *************************************************************************
		public TitleDialog(TitleData titleData, bool isStartTitle, TitleChangedDelegate titleChangedDelegate)
		{
			// The named controls used below exist only after InitializeComponent.
			InitializeComponent();

			// A start title keeps the window's existing title; only an end title is retitled "Edit
			// End Credits".
			if (!isStartTitle)
			{
				Title	= "Edit End Credits";
			}

			this.titleChangedDelegate	= titleChangedDelegate;

			// Deep copy made through the copy constructor, owned by this dialog and disposed in
			// Dispose; titleData stays the caller's and is edited live.
			this.oldTitleData	= new TitleData(titleData);
			this.titleData		= titleData;

			// Aligns the title text box to the current settings before any edit.
			UpdateTitleTextAlignment();

			// Set the DataContext for all the enabled/disabled bindings
			this.DataContext	= this;

			// Initialize the properties
			Property.Property.PropertyChangedDelegate propertyChangedDelegate	= new Property.Property.PropertyChangedDelegate(OnPropertyModified);

			// The names match TitleData's TextSettings and BackgroundColor properties;
			// InitializeFrom reads from titleData, and ApplyTo in OnPropertyModified writes back.
			textProperty				= new TextProperty("TextSettings", "Text");
			textProperty.InitializeFrom(titleData);
			textProperty.AddUIControls(appearancePanel, propertyChangedDelegate);

			backgroundColorProperty	= new ColorProperty("BackgroundColor", "Background");
			backgroundColorProperty.InitializeFrom(titleData);
			backgroundColorProperty.AddUIControls(appearancePanel, propertyChangedDelegate);

			// Set durations
			durationTextBox.Text			= titleData.DurationSecs.ToString();
			// The boxes are filled after both properties exist, since the duration handlers end in
			// OnPropertyModified, which uses them.
			fadeInDurationTextBox.Text		= titleData.FadeInDurationSecs.ToString();
			fadeOutDurationTextBox.Text		= titleData.FadeOutDurationSecs.ToString();
		}


		// *************************************************************************
		//  Destructor: ~TitleDialog()	
		// *************************************************************************
		~TitleDialog()
		{
			Dispose(false);
		}


		// *************************************************************************
		//  Method: Dispose()
		// *************************************************************************
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		// *************************************************************************
		//  Method: Dispose()
		// *************************************************************************
		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Only the snapshot is disposed; titleData belongs to the caller.
					if (oldTitleData != null)
					{
						oldTitleData.Dispose();
					}
				}
				disposed	= true;
			}
		}


		// *************************************************************************
		//  Method: OnActivated()
		// *************************************************************************
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			// Restore window position/size
			if (!activatedAtLeastOnce)
			{
				activatedAtLeastOnce	= true;
				// Restores the stored position and size once, the counterpart of the store in
				// OnClosing.
				ApplicationSettings.Singleton.TitleWindowSettings.RestoreWindowSettings(this);
			}
		}


		// *************************************************************************
		//  Method: OnClosing()
		// *************************************************************************
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			// Saves position and size on every close, whether through OK or Cancel.
			ApplicationSettings.Singleton.TitleWindowSettings.StoreWindowSettings(this);
		}


		// *************************************************************************
		//  Method: OnPropertyModified()
		// *************************************************************************
		private void OnPropertyModified()
		{
			// Both properties are written back on every change, whichever one changed.
			textProperty.ApplyTo(titleData);
			backgroundColorProperty.ApplyTo(titleData);

			// Realigns the title text box in case the alignment changed.
			UpdateTitleTextAlignment();

			if (titleChangedDelegate != null)
			{
				titleChangedDelegate();
			}
		}


		// *************************************************************************
		//  Method: OnOK()
		// *************************************************************************
		private void OnOK(object target, RoutedEventArgs e)
		{
			// The only place that clears wasCancelled; the edits were already applied live, so OK
			// only records the outcome.
			wasCancelled	= false;
			Close();
		}


		// *************************************************************************
		//  Method: OnCancel()
		// *************************************************************************
		private void OnCancel(object target, RoutedEventArgs e)
		{
			// Leaves wasCancelled true; titleData keeps any edits made, and OldTitleData holds the
			// values from before them.
			Close();
		}


		// *************************************************************************
		//  Method: OnMouseDownDurationChangeButton()
		// *************************************************************************
		private void OnMouseDownDurationChangeButton(object sender, MouseEventArgs e)
		{	// Reset the spin speed
			((RepeatButton) sender).Interval	= 250;
			// Each press starts slow: a 250 ms repeat interval, a multiplier of 1, and the timer
			// clock reset so the first speed-up waits at least a second.
			speedUpCount						= 0;
			spinMultiplier						= 1;
			spinTimerIntervalChangeTime			= DateTime.Now;
		}


		// *************************************************************************
		//  Method: ConditionallySpeedUpTimer()
		// *************************************************************************
		private void ConditionallySpeedUpTimer(object sender)
		{	// Only speed up if we've already stayed in the same speed for a second
			DateTime	now	= DateTime.Now;
			// Tests the Seconds component of the elapsed TimeSpan, so speed-ups come about once a
			// second while the button keeps repeating.
			if ((now - spinTimerIntervalChangeTime).Seconds >= 1)
			{	// Speed it up
				speedUpCount++;
				RepeatButton	button	= (RepeatButton) sender;
				// The interval shrinks to 30 percent, truncated and never below 1 ms: 250, then
				// 75, 22, 6, and then 1, where it stays.
				button.Interval			= (int) Math.Max(1.0, button.Interval*0.3);

				// Every two times, speed up the value change speed
				if (speedUpCount%2 == 0)
				{
					// Doubles on the second, fourth and each later even speed-up, so the step goes
					// 0.5, 0.5, 1, 1, 2 seconds across successive speed-ups.
					spinMultiplier	*= 2;
				}

				// Mark the time that this interval change occurred
				spinTimerIntervalChangeTime	= now;
			}
		}


		// *************************************************************************
		//  Method: OnDurationChanged()
		// *************************************************************************
		private void OnDurationChanged(object sender, TextChangedEventArgs e)
		{
			// Only text that parses to a value from 0 through MAX_DURATION is accepted; anything
			// else puts back the last good value from titleData.
			double	newValue	= 0.0;

			if (double.TryParse(durationTextBox.Text, out newValue) &&
				(newValue >= 0.0) && (newValue <= MAX_DURATION))
			{	// New value is ok
				titleData.DurationSecs	= newValue;
			}
			else
			{	// Restore original value
				// Rewriting the text raises this handler again with the good value, which passes
				// and is stored.
				durationTextBox.Text	= titleData.DurationSecs.ToString();
				e.Handled				= true;
			}
			// Runs even after a rejected value, so the caller is notified either way.
			OnPropertyModified();
		}


		// *************************************************************************
		//  Method: OnClickDurationDec()
		// *************************************************************************
		private void OnClickDurationDec(object sender, RoutedEventArgs e)
		{
			// double.Parse relies on the box holding a number, which OnDurationChanged keeps true
			// by restoring rejected text.
			double	oldValue	= double.Parse(durationTextBox.Text);
			double	newValue	= oldValue - SPIN_CHANGE_AMOUNT*spinMultiplier;

			// If the button is still in a valid state, perform the operation
			if ((newValue >= 0) || (oldValue != 0.0))
			{	// Don't allow the value to go below zero
				if (newValue < 0.0)
				{
					newValue	= 0.0;
				}

				// Only the box changes here; the value reaches titleData through the text-changed
				// handler, which validates it.
				durationTextBox.Text	= newValue.ToString();
				ConditionallySpeedUpTimer(sender);
			}
		}


		// *************************************************************************
		//  Method: OnClickDurationInc()
		// *************************************************************************
		private void OnClickDurationInc(object sender, RoutedEventArgs e)
		{
			double	oldValue	= double.Parse(durationTextBox.Text);
			double	newValue	= oldValue + SPIN_CHANGE_AMOUNT*spinMultiplier;

			// If the button is still in a valid state, perform the operation
			if ((newValue <= MAX_DURATION) || (oldValue != MAX_DURATION))
			{	// Don't allow the value to go above the maximum
				if (newValue > MAX_DURATION)
				{
					newValue	= MAX_DURATION;
				}

				durationTextBox.Text	= newValue.ToString();
				ConditionallySpeedUpTimer(sender);
			}
		}


		// *************************************************************************
		//  Method: OnFadeInDurationChanged()
		// *************************************************************************
		private void OnFadeInDurationChanged(object sender, TextChangedEventArgs e)
		{
			// Same parse, range and restore rules as OnDurationChanged, applied to the fade-in
			// box.
			double	newValue	= 0.0;

			if (double.TryParse(fadeInDurationTextBox.Text, out newValue) &&
				(newValue >= 0.0) && (newValue <= MAX_DURATION))
			{	// New value is ok
				titleData.FadeInDurationSecs	= newValue;
			}
			else
			{	// Restore original value
				fadeInDurationTextBox.Text	= titleData.FadeInDurationSecs.ToString();
				e.Handled					= true;
			}
			OnPropertyModified();
		}


		// *************************************************************************
		//  Method: OnClickFadeInDurationDec()
		// *************************************************************************
		private void OnClickFadeInDurationDec(object sender, RoutedEventArgs e)
		{
			// Same clamp-to-zero stepping as OnClickDurationDec, applied to the fade-in box.
			double	oldValue	= double.Parse(fadeInDurationTextBox.Text);
			double	newValue	= oldValue - SPIN_CHANGE_AMOUNT*spinMultiplier;

			// If the button is still in a valid state, perform the operation
			if ((newValue >= 0) || (oldValue != 0.0))
			{	// Don't allow the value to go below zero
				if (newValue < 0.0)
				{
					newValue	= 0.0;
				}

				fadeInDurationTextBox.Text	= newValue.ToString();
				ConditionallySpeedUpTimer(sender);
			}
		}


		// *************************************************************************
		//  Method: OnClickFadeInDurationInc()
		// *************************************************************************
		private void OnClickFadeInDurationInc(object sender, RoutedEventArgs e)
		{
			// Same clamp-to-maximum stepping as OnClickDurationInc, applied to the fade-in box.
			double	oldValue	= double.Parse(fadeInDurationTextBox.Text);
			double	newValue	= oldValue + SPIN_CHANGE_AMOUNT*spinMultiplier;

			// If the button is still in a valid state, perform the operation
			if ((newValue <= MAX_DURATION) || (oldValue != MAX_DURATION))
			{	// Don't allow the value to go above the maximum
				if (newValue > MAX_DURATION)
				{
					newValue	= MAX_DURATION;
				}

				fadeInDurationTextBox.Text	= newValue.ToString();
				ConditionallySpeedUpTimer(sender);
			}
		}


		// *************************************************************************
		//  Method: OnFadeOutDurationChanged()
		// *************************************************************************
		private void OnFadeOutDurationChanged(object sender, TextChangedEventArgs e)
		{
			// Same parse, range and restore rules as OnDurationChanged, applied to the fade-out
			// box.
			double	newValue	= 0.0;

			if (double.TryParse(fadeOutDurationTextBox.Text, out newValue) &&
				(newValue >= 0.0) && (newValue <= MAX_DURATION))
			{	// New value is ok
				titleData.FadeOutDurationSecs	= newValue;
			}
			else
			{	// Restore original value
				fadeOutDurationTextBox.Text	= titleData.FadeOutDurationSecs.ToString();
				e.Handled					= true;
			}
			OnPropertyModified();
		}


		// *************************************************************************
		//  Method: OnClickFadeOutDurationDec()
		// *************************************************************************
		private void OnClickFadeOutDurationDec(object sender, RoutedEventArgs e)
		{
			// Same clamp-to-zero stepping as OnClickDurationDec, applied to the fade-out box.
			double	oldValue	= double.Parse(fadeOutDurationTextBox.Text);
			double	newValue	= oldValue - SPIN_CHANGE_AMOUNT*spinMultiplier;

			// If the button is still in a valid state, perform the operation
			if ((newValue >= 0) || (oldValue != 0.0))
			{	// Don't allow the value to go below zero
				if (newValue < 0.0)
				{
					newValue	= 0.0;
				}

				fadeOutDurationTextBox.Text	= newValue.ToString();
				ConditionallySpeedUpTimer(sender);
			}
		}


		// *************************************************************************
		//  Method: OnClickFadeOutDurationInc()
		// *************************************************************************
		private void OnClickFadeOutDurationInc(object sender, RoutedEventArgs e)
		{
			// Same clamp-to-maximum stepping as OnClickDurationInc, applied to the fade-out box.
			double	oldValue	= double.Parse(fadeOutDurationTextBox.Text);
			double	newValue	= oldValue + SPIN_CHANGE_AMOUNT*spinMultiplier;

			// If the button is still in a valid state, perform the operation
			if ((newValue <= MAX_DURATION) || (oldValue != MAX_DURATION))
			{	// Don't allow the value to go above the maximum
				if (newValue > MAX_DURATION)
				{
					newValue	= MAX_DURATION;
				}

				fadeOutDurationTextBox.Text	= newValue.ToString();
				ConditionallySpeedUpTimer(sender);
			}
		}


		// *************************************************************************
		//  Method: UpdateTitleTextAlignment()
		// *************************************************************************
		private void UpdateTitleTextAlignment()
		{	// Update horizontal alignment
			// Maps GDI+ StringAlignment to WPF content alignment so the text box shows the text
			// where the title aligns it: Near becomes Left, Center stays Center, and Far becomes
			// Right.
			switch (titleData.TextSettings.Align)
			{
			case StringAlignment.Near:
				titleTextBox.HorizontalContentAlignment	= HorizontalAlignment.Left;
				break;
			case StringAlignment.Center:
				titleTextBox.HorizontalContentAlignment	= HorizontalAlignment.Center;
				break;
			case StringAlignment.Far:
				titleTextBox.HorizontalContentAlignment	= HorizontalAlignment.Right;
				break;
			}

			// Update vertical alignment
			switch (titleData.TextSettings.VAlign)
			{
			// Vertically, Near maps to Top and Far to Bottom.
			case StringAlignment.Near:
				titleTextBox.VerticalContentAlignment	= VerticalAlignment.Top;
				break;
			case StringAlignment.Center:
				titleTextBox.VerticalContentAlignment	= VerticalAlignment.Center;
				break;
			case StringAlignment.Far:
				titleTextBox.VerticalContentAlignment	= VerticalAlignment.Bottom;
				break;
			}
		}


		// *************************************************************************
		//  Property: OldTitleData
		// *************************************************************************
		public TitleData OldTitleData
		{
			get
			{
				return oldTitleData;
			}
		}


		// *************************************************************************
		//  Property: TitleData
		// *************************************************************************
		public TitleData TitleData
		{
			get
			{
				return titleData;
			}
		}


		// *************************************************************************
		//  Property: Cancelled
		// *************************************************************************
		public bool Cancelled
		{
			get
			{
				// True unless OK was pressed, and also true while the dialog is still open.
				return wasCancelled;
			}
		}


		// *************************************************************************
		//  Property: Enabled
		// *************************************************************************
		public bool Enabled
		{
			// This and the properties after it wrap titleData for bindings through DataContext.
			// Each setter writes through and then calls titleChangedDelegate directly, so the
			// delegate passed to the constructor must not be null when these setters run.
			get
			{
				return titleData.Enabled;
			}
			set
			{
				titleData.Enabled	= value;
				titleChangedDelegate();
			}
		}


		// *************************************************************************
		//  Property: Text
		// *************************************************************************
		public string Text
		{
			get
			{
				return titleData.Text;
			}
			set
			{
				titleData.Text	= value;
				titleChangedDelegate();
			}
		}


		// *************************************************************************
		//  Property: DurationSecs
		// *************************************************************************
		public double DurationSecs
		{
			get
			{
				return titleData.DurationSecs;
			}
			set
			{
				// Unlike the duration box handler, this setter applies no range check from 0 to
				// MAX_DURATION.
				titleData.DurationSecs	= value;
				titleChangedDelegate();
			}
		}


		// *************************************************************************
		//  Property: FadeIn
		// *************************************************************************
		public bool FadeIn
		{
			get
			{
				return titleData.FadeIn;
			}
			set
			{
				titleData.FadeIn	= value;
				titleChangedDelegate();
			}
		}


		// *************************************************************************
		//  Property: FadeInDurationSecs
		// *************************************************************************
		public double FadeInDurationSecs
		{
			get
			{
				return titleData.FadeInDurationSecs;
			}
			set
			{
				titleData.FadeInDurationSecs	= value;
				titleChangedDelegate();
			}
		}


		// *************************************************************************
		//  Property: FadeOut
		// *************************************************************************
		public bool FadeOut
		{
			get
			{
				return titleData.FadeOut;
			}
			set
			{
				titleData.FadeOut	= value;
				titleChangedDelegate();
			}
		}


		// *************************************************************************
		//  Property: FadeOutDurationSecs
		// *************************************************************************
		public double FadeOutDurationSecs
		{
			get
			{
				return titleData.FadeOutDurationSecs;
			}
			set
			{
				titleData.FadeOutDurationSecs	= value;
				titleChangedDelegate();
			}
		}
	}
}
