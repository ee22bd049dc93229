/*
 * Builds a labeled text entry whose public bindable properties are forwarded to the child controls
 * hintLabel, titleLabel and valueEntry. Each property-changed callback casts the bindable back to
 * EntryCustom and copies the new value onto one child. When the entry's text changes, the handler
 * shows either the hint (empty text) or the title (any text), then stores the text in
 * ValueProperty so a two-way binding sees what the user typed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxneLio.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EntryCustom : ContentView
	{

		public static readonly BindableProperty HintProperty =
			  BindableProperty.Create("Hint", typeof(string), typeof(EntryCustom), default(string), BindingMode.OneWay, propertyChanged: OnHintChanged);

		/// <summary>
		/// Runs whenever Hint is set; the hint label is visible only while the entry is empty.
		/// </summary>
		static void OnHintChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var ec = (EntryCustom)bindable;
			ec.hintLabel.Text = (string)newValue;
		}

		public string Hint
		{
			get { return (string)GetValue(HintProperty); }
			set { SetValue(HintProperty, value); }
		}


		public static readonly BindableProperty TitleProperty =
			  BindableProperty.Create("Title", typeof(string), typeof(EntryCustom), default(string), BindingMode.OneWay, propertyChanged: OnTitleChanged);

		static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var ec = (EntryCustom)bindable;
			ec.titleLabel.Text = (string)newValue;
		}
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		/// <summary>
		/// TwoWay so text typed into valueEntry flows back to the bound source through the
		/// TextChanged handler below.
		/// </summary>
		public static readonly BindableProperty ValueProperty =
			  BindableProperty.Create("Value", typeof(string), typeof(EntryCustom), default(string), BindingMode.TwoWay, propertyChanged: OnValueChanged);

		static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var ec = (EntryCustom)bindable;
			ec.valueEntry.Text = (string)newValue;
		}

		public string Value
		{
			// Reads the entry's current text rather than GetValue(ValueProperty), so it returns
			// what is on screen.
			get { return this.valueEntry.Text; }
			set { SetValue(ValueProperty, value); }
		}


		public static readonly BindableProperty KeyboardTypeProperty =
			  BindableProperty.Create("KeyboardType", typeof(Keyboard), typeof(EntryCustom), default(Keyboard), BindingMode.OneWay, propertyChanged: OnKeyboardTypeChanged);

		static void OnKeyboardTypeChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var ec = (EntryCustom)bindable;
			ec.valueEntry.Keyboard = (Keyboard)newValue;
		}

		public Keyboard KeyboardType
		{
			get { return (Keyboard)GetValue(KeyboardTypeProperty); }
			set { SetValue(KeyboardTypeProperty, value); }
		}

		public static readonly BindableProperty IsPasswordProperty =
			  BindableProperty.Create("IsPassword", typeof(bool), typeof(EntryCustom), false, BindingMode.OneWay, propertyChanged: OnIsPasswordChanged);

		static void OnIsPasswordChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var ec = (EntryCustom)bindable;
			ec.valueEntry.IsPassword = (bool)newValue;
		}

		public bool IsPassword
		{
			get { return (bool)GetValue(IsPasswordProperty); }
			set { SetValue(IsPasswordProperty, value); }

		}

		public EntryCustom()
		{
			// Creates the child controls that every property callback writes to.
			InitializeComponent();
		}

		void valueEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Null and "" both count as empty, e.g. "" gives titleLabel opacity 0 and hintLabel
			// opacity 1.
			if (string.IsNullOrEmpty(e.NewTextValue))
			{
				titleLabel.Opacity = 0;
				hintLabel.Opacity = 1;
			}
			else
			{
				titleLabel.Opacity = 1;
				hintLabel.Opacity = 0;
			}
			// Pushes typed text into ValueProperty, which also runs OnValueChanged.
			SetValue(ValueProperty, e.NewTextValue);
		}

	}
}
