// Stand-in for Android.Views of the Android host (key and touch events, views, windows, the layout
// inflater, the input method manager): only the members the app head calls. Views keep their
// values and call their listeners when a host clicks or focuses them; nothing is drawn.
// The layout inflater builds the app's dialog layouts from the table below (the layout XML files
// are not in the repository), naming each view by the id the code looks it up with.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Layouts = _Microsoft.Android.Resource.Designer.ResourceConstant.Layout;
using Ids = _Microsoft.Android.Resource.Designer.ResourceConstant.Id;

namespace Android.Views
{
	public enum Keycode
	{
		Back = 4, Call = 5, Endcall = 6,
		Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
		Star = 17, Pound = 18, DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, DpadCenter = 23,
		VolumeUp = 24, VolumeDown = 25, Enter = 66, Headsethook = 79, Menu = 82,
		MediaPlay = 126, MediaPause = 127, VolumeMute = 164, Refresh = 285,
	}

	public enum KeyEventActions { Down = 0, Up = 1 }

	[Flags]
	public enum KeyEventFlags { Canceled = 0x20, Tracking = 0x200, StartTracking = 0x40000000 }

	/// <summary>A key press or release, as the handset's keys send them.</summary>
	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code) : this(System.Environment.TickCount64, System.Environment.TickCount64, action, code, 0) { }

		/// <summary>
		/// The down time and event time are ignored and not kept, unlike Android's KeyEvent.
		/// </summary>
		public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat)
		{
			Action = action;
			KeyCode = code;
			RepeatCount = repeat;
		}

		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
		public int RepeatCount { get; }
		public KeyEventFlags Flags { get; set; }
		public bool IsCanceled => Flags.HasFlag(KeyEventFlags.Canceled);
		public bool IsTracking => Flags.HasFlag(KeyEventFlags.Tracking);
		public void StartTracking() => Flags |= KeyEventFlags.StartTracking;
	}

	[Flags]
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Mask = 0xff }

	public class MotionEvent : Java.Lang.Object
	{
		/// <summary>
		/// No constructor sets these or Action, so in this stub GetX and GetY always give 0 and
		/// Action is always Down.
		/// </summary>
		readonly float x, y;

		public MotionEventActions Action { get; }
		public float GetX() => x;
		public float GetY() => y;
	}

	public enum ViewStates { Visible = 0, Gone = 8 }

	[Flags]
	public enum GravityFlags { Center = 17 }

	/// <summary>A view: keeps what it is given, runs posted actions on the main looper and calls its listeners.</summary>
	public class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }

		public Context Context { get; }
		public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.App.Application.Context.Resources;
		public int Id { get; set; } = -1;
		public ViewStates Visibility { get; set; }
		/// <summary>
		/// Only this view's own visibility is checked, unlike Android, where a gone or invisible
		/// ancestor also makes IsShown false.
		/// </summary>
		public bool IsShown => Visibility == ViewStates.Visible && AttachedToWindow;
		internal bool AttachedToWindow { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Focusable { get; set; } = true;
		public bool IsFocused { get; private set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public int Top { get; set; }
		public Drawable Background { get; set; } = new ColorDrawable(Color.Transparent);
		public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }
		public ViewGroup Parent { get; internal set; }
		public Android.OS.IBinder WindowToken => AttachedToWindow ? windowToken : null;
		static readonly Android.OS.IBinder windowToken = new Android.OS.Binder();

		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
		/// <summary>
		/// The resource id is ignored, and the background becomes a blank Drawable.
		/// </summary>
		public void SetBackgroundResource(int resid) => Background = new Drawable();
		public void SetPadding(int left, int top, int right, int bottom) { }
		/// <summary>
		/// The listener is dropped, so touches never reach it, unlike Android, which calls it
		/// before OnTouchEvent.
		/// </summary>
		public void SetOnTouchListener(IOnTouchListener l) { }
		public void BringToFront() { }

		public bool Post(Action action)
		{
			Android.OS.Looper.PostToMain(action);
			return true;
		}

		public bool RequestFocus()
		{
			if (!Focusable || Visibility != ViewStates.Visible)
				return false;
			// No other view loses focus here, unlike Android, where a window has one focused view
			// and focusing one view clears the previous one.
			SetFocused(true);
			return true;
		}

		public void ClearFocus() => SetFocused(false);

		void SetFocused(bool focused)
		{
			if (IsFocused == focused)
				return;
			IsFocused = focused;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(focused));
		}

		/// <summary>A click, as a tap or the centre key gives: the click handlers run.</summary>
		public bool CallOnClick()
		{
			if (Click == null)
				return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		/// <summary>
		/// Disabled views do not click here, unlike Android, whose performClick calls the click
		/// listener whether or not the view is enabled.
		/// </summary>
		public bool PerformClick() => Enabled && CallOnClick();

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			// Any Up gives a click, with no check of an earlier Down or of where the touch lifted,
			// unlike Android's press tracking.
			if ((e.Action & MotionEventActions.Mask) == MotionEventActions.Up && Enabled)
				return CallOnClick();
			return false;
		}

		public virtual bool DispatchKeyEventPreIme(KeyEvent e) => false;

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		protected virtual void DispatchDraw(Canvas canvas) { }

		public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

		public View FindViewById(int id)
		{
			if (Id == id)
				return this;
			foreach (var c in (this as ViewGroup)?.Children ?? Enumerable.Empty<View>())
				if (c.FindViewById(id) is View v)
					return v;
			return null;
		}

		public interface IOnTouchListener
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public class TouchEventArgs : EventArgs
		{
			public MotionEvent Event { get; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
			public bool HasFocus { get; }
		}
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }

		internal IEnumerable<View> Children { get { lock (children) return children.ToArray(); } }
		public int ChildCount { get { lock (children) return children.Count; } }

		public View GetChildAt(int index) { lock (children) return index >= 0 && index < children.Count ? children[index] : null; }

		public void AddView(View child)
		{
			lock (children) children.Add(child);
			child.Parent = this;
			// Only the child itself takes the attached state, not its own children. A child that
			// already has a parent is taken without the IllegalStateException Android throws.
			child.AttachedToWindow = AttachedToWindow;
		}

		/// <summary>
		/// The removed view keeps its attached state, unlike Android, which detaches it from the
		/// window.
		/// </summary>
		public void RemoveView(View child) { lock (children) children.Remove(child); child.Parent = null; }

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}
	}

	/// <summary>Builds the app's layouts by id: each is a view group holding its views with their ids.</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly Dictionary<int, (Type type, int id)[]> layouts = new Dictionary<int, (Type, int)[]>
		{
			[Layouts.OkCancelDialogLayout] = new[] { (typeof(TextView), Ids.lblMessage), (typeof(Button), Ids.btnCancel), (typeof(Button), Ids.btnOK) },
			[Layouts.OkCancelTitleDialogLayout] = new[] { (typeof(TextView), Ids.lblTitle), (typeof(TextView), Ids.lblMessage), (typeof(Button), Ids.btnCancel), (typeof(Button), Ids.btnOK) },
			[Layouts.TextDialogLayout] = new[] { (typeof(TextView), Ids.lblMessage), (typeof(EditText), Ids.editText), (typeof(Button), Ids.btnCancel), (typeof(Button), Ids.btnOK) },
		};

		readonly Context context;

		public LayoutInflater(Context context) { this.context = context; }

		public View Inflate(int resource, ViewGroup root)
		{
			if (!layouts.TryGetValue(resource, out var items))
				throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
			var group = new LinearLayout(context);
			foreach (var (type, id) in items)
			{
				var v = (View)Activator.CreateInstance(type, context);
				v.Id = id;
				group.AddView(v);
			}
			// With a root, the new group is returned, unlike Android's inflate(int, ViewGroup),
			// which attaches the inflated views and returns the root.
			root?.AddView(group);
			return group;
		}
	}

	[Flags]
	public enum WindowManagerFlags
	{
		ShowWhenLocked = 0x80000, TurnScreenOn = 0x200000, DismissKeyguard = 0x400000,
	}

	[Flags]
	public enum SoftInput { AdjustResize = 0x10 }

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
		public WindowManagerFlags Flags { get; set; }
	}

	/// <summary>An activity's or dialog's window: keeps its flags, layout and soft-input mode.</summary>
	public class Window : Java.Lang.Object
	{
		public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
		public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;
		/// <summary>
		/// The mode is ignored rather than stored in the window attributes as on Android.
		/// </summary>
		public void SetSoftInputMode(SoftInput mode) { }
		public void SetLayout(int width, int height) { Attributes.Width = width; Attributes.Height = height; }
	}
}

namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags { None = 0 }

	/// <summary>The soft keyboard: whether it shows, as the app last asked.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsShowing { get; private set; }
		/// <summary>
		/// The window token and flags are ignored, and no method in this stub sets IsShowing to
		/// true.
		/// </summary>
		public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) { var was = IsShowing; IsShowing = false; return was; }
	}
}

namespace Android.Views.Animations
{
	class NamespaceAnchor { }
}
