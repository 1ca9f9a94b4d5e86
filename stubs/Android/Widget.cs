// Stand-in for Android.Widget of the Android host (toasts, text views, edit texts, buttons, image
// views, list views): only the members the app head calls. Widgets keep their text; a toast shown
// is written to standard error and kept in Toast.Shown.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast : Java.Lang.Object
	{
		/// <summary>The texts of the toasts shown, oldest first.</summary>
		public static readonly List<string> Shown = new List<string>();

		public Toast(Context context) { }

		public string Text { get; private set; }
		public ToastLength Duration { get; set; }
		public View View { get; set; }

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			var toast = new Toast(context) { Text = text, Duration = duration };
			var view = new LinearLayout(context);
			view.AddView(new TextView(context) { Id = 16908299, Text = text });
			toast.View = view;
			return toast;
		}

		/// <summary>
		/// Gravity and offsets are ignored.
		/// </summary>
		public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }

		public void Show()
		{
			lock (Shown) Shown.Add(Text);
			if (View != null)
				View.AttachedToWindow = true;
			Console.Error.WriteLine("Toast: " + Text);
			var ms = Duration == ToastLength.Long ? 3500 : 2000;
			System.Threading.Tasks.Task.Delay(ms).ContinueWith(_ => { if (View != null) View.AttachedToWindow = false; });
		}

		public void Cancel() { if (View != null) View.AttachedToWindow = false; }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
	}

	public class TextView : View
	{
		string text = "";
		IInputFilter[] filters = new IInputFilter[0];

		public TextView(Context context) : base(context) { }

		public string Text { get => text; set => SetText(value, BufferType.Normal); }
		public float TextSize { get; set; } = 14;
		public Color LinkTextColor { get; private set; } = Color.Blue;
		public string Hint { get; set; }
		public InputTypes InputType { get; set; } = InputTypes.ClassText;
		public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
		internal Android.Text.Util.MatchOptions AutoLinks { get; set; }

		public event EventHandler<TextChangedEventArgs> TextChanged;

		/// <summary>The text, cut by the filters (as InputFilter.LengthFilter cuts it).</summary>
		public void SetText(string value, BufferType type)
		{
			value ??= "";
			foreach (var f in filters)
				value = f.Filter(value);
			var before = text;
			text = value;
			if (before != value)
				TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, before.Length, value.Length));
		}

		/// <summary>
		/// The colour is ignored, unlike Android, where it changes the text colour.
		/// </summary>
		public void SetTextColor(Color color) { }
		public void SetHintTextColor(Color color) { }
		public void SetLinkTextColor(Color color) => LinkTextColor = color;
		public void SetFilters(IInputFilter[] value) { filters = value ?? new IInputFilter[0]; SetText(text, BufferType.Normal); }
		public void SetSingleLine() => SetSingleLine(true);
		/// <summary>
		/// Ignored: text keeps any line breaks and the input type is not changed, unlike Android.
		/// </summary>
		public void SetSingleLine(bool singleLine) { }
		public void SetWidth(int pixels) => Width = pixels;

		public enum BufferType { Normal = 0, Editable = 2 }
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string text, int start, int before, int after) { }
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Background = new ColorDrawable(Color.Transparent); }

		/// <summary>
		/// The index is ignored and no cursor is kept, unlike Android, which moves the cursor and
		/// throws for an index beyond the text.
		/// </summary>
		public void SetSelection(int index) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }

		public Drawable Drawable { get; private set; }
		public Android.Content.Res.ColorStateList ImageTintList { get; set; }

		public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
		/// <summary>
		/// The scale type is ignored.
		/// </summary>
		public void SetScaleType(ScaleType scaleType) { }

		public sealed class ScaleType : Java.Lang.Object
		{
			readonly string name;
			ScaleType(string name) { this.name = name; }
			public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
			public override string ToString() => name;
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }

		public int FirstVisiblePosition { get; protected set; }

		/// <summary>
		/// Nothing in this stub raises ItemLongClick, so its handlers never run.
		/// </summary>
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		public class ItemLongClickEventArgs : EventArgs
		{
		}
	}

	public class ListView : AdapterView
	{
		public ListView(Context context) : base(context) { }

		/// <summary>Scrolls so that the row at position is first, its top at y.</summary>
		public void SetSelectionFromTop(int position, int y)
		{
			// The y offset is ignored, and with no adapter the position is not capped at the item
			// count, only raised to 0 when negative.
			FirstVisiblePosition = Math.Max(0, position);
		}
	}

	/// <summary>Keyboard name only (the soft keyboard layout type a file imports).</summary>
	public class Keyboard : Java.Lang.Object
	{
	}
}
