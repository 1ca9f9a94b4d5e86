// Stand-in for Android.Widget of the Android host (toasts, text views, edit texts, buttons, image
// views, list views): only the members the app head calls. Widgets keep their text, colours and
// settings; a toast shown is written to standard error and kept in Toast.Shown.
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

		public Toast(Context context) { Context = context; }

		public Context Context { get; }
		public string Text { get; private set; }
		public ToastLength Duration { get; set; }
		public GravityFlags Gravity { get; private set; }
		public View View { get; set; }

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			var toast = new Toast(context) { Text = text, Duration = duration };
			var view = new LinearLayout(context);
			view.AddView(new TextView(context) { Id = 16908299, Text = text });
			toast.View = view;
			return toast;
		}

		public void SetText(string s) { Text = s; View?.FindViewById<TextView>(16908299)?.SetText(s, TextView.BufferType.Normal); }
		public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) => Gravity = gravity;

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
		public Orientation Orientation { get; set; }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
	}

	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public class TextView : View
	{
		string text = "";
		IInputFilter[] filters = new IInputFilter[0];

		public TextView(Context context) : base(context) { }

		public string Text { get => text; set => SetText(value, BufferType.Normal); }
		public float TextSize { get; set; } = 14;
		public Color CurrentTextColor { get; private set; } = Color.Black;
		public Color CurrentHintTextColor { get; private set; } = Color.Gray;
		public Color LinkTextColor { get; private set; } = Color.Blue;
		public string Hint { get; set; }
		public InputTypes InputType { get; set; } = InputTypes.ClassText;
		public GravityFlags Gravity { get; set; }
		public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
		public bool SingleLine { get; private set; }
		public int MaxLines { get; set; } = int.MaxValue;
		internal Android.Text.Util.MatchOptions AutoLinks { get; set; }
		public IInputFilter[] GetFilters() => filters;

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

		public void SetTextColor(Color color) => CurrentTextColor = color;
		public void SetHintTextColor(Color color) => CurrentHintTextColor = color;
		public void SetLinkTextColor(Color color) => LinkTextColor = color;
		public void SetFilters(IInputFilter[] value) { filters = value ?? new IInputFilter[0]; SetText(text, BufferType.Normal); }
		public void SetSingleLine() => SetSingleLine(true);
		public void SetSingleLine(bool singleLine) { SingleLine = singleLine; MaxLines = singleLine ? 1 : int.MaxValue; }
		public void SetMaxLines(int maxLines) => MaxLines = maxLines;
		public void SetWidth(int pixels) => Width = pixels;
		public void SetHeight(int pixels) => Height = pixels;
		public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = size;
		public void SetTypeface(Typeface tf, TypefaceStyle style) { }

		public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
		public string Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Background = new ColorDrawable(Color.Transparent); }

		public int SelectionStart { get; private set; }
		public int SelectionEnd { get; private set; }

		public void SetSelection(int index) { SelectionStart = SelectionEnd = Math.Clamp(index, 0, Text.Length); }
		public void SetSelection(int start, int stop) { SelectionStart = Math.Clamp(start, 0, Text.Length); SelectionEnd = Math.Clamp(stop, 0, Text.Length); }
		public void SelectAll() => SetSelection(0, Text.Length);
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }

		public Drawable Drawable { get; private set; }
		public ScaleType ImageScaleType { get; private set; } = ScaleType.FitCenter;
		public Android.Content.Res.ColorStateList ImageTintList { get; set; }

		public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
		public void SetImageResource(int resId) => Drawable = new Drawable();
		public void SetScaleType(ScaleType scaleType) => ImageScaleType = scaleType;

		public sealed class ScaleType : Java.Lang.Object
		{
			readonly string name;
			ScaleType(string name) { this.name = name; }
			public static readonly ScaleType Center = new ScaleType("CENTER");
			public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
			public static readonly ScaleType CenterInside = new ScaleType("CENTER_INSIDE");
			public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
			public static readonly ScaleType FitXy = new ScaleType("FIT_XY");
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

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		/// <summary>What a host calls for a click on the row at position.</summary>
		public void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(this, GetChildAt(position - FirstVisiblePosition), position, position));

		public bool PerformItemLongClick(int position)
		{
			var args = new ItemLongClickEventArgs(true, this, GetChildAt(position - FirstVisiblePosition), position, position);
			ItemLongClick?.Invoke(this, args);
			return args.Handled;
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
			public bool Handled { get; set; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public class ListView : AdapterView
	{
		public ListView(Context context) : base(context) { }

		public int SelectionTop { get; private set; }

		/// <summary>Scrolls so that the row at position is first, its top at y.</summary>
		public void SetSelectionFromTop(int position, int y)
		{
			FirstVisiblePosition = Math.Max(0, position);
			SelectionTop = y;
		}

		public void SetSelection(int position) => SetSelectionFromTop(position, 0);
	}

	/// <summary>Keyboard name only (the soft keyboard layout type a file imports).</summary>
	public class Keyboard : Java.Lang.Object
	{
	}
}
