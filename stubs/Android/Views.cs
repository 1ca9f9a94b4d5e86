// Stand-in for Android.Views of the Android host (key and touch events, views, windows, the layout
// inflater, the input method manager): only the members the app head calls. Views keep their
// values and call their listeners when a host clicks, touches or focuses them; nothing is drawn.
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
		Unknown = 0, SoftLeft = 1, SoftRight = 2, Home = 3, Back = 4, Call = 5, Endcall = 6,
		Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
		Star = 17, Pound = 18, DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, DpadCenter = 23,
		VolumeUp = 24, VolumeDown = 25, Power = 26, Camera = 27, Clear = 28, Enter = 66, Del = 67, Headsethook = 79,
		Focus = 80, Menu = 82, Notification = 83, Search = 84, MediaPlayPause = 85, MediaStop = 86, MediaNext = 87,
		MediaPrevious = 88, Mute = 91, PageUp = 92, PageDown = 93, Escape = 111, ForwardDel = 112, MediaPlay = 126,
		MediaPause = 127, VolumeMute = 164, F1 = 131, Refresh = 285,
	}

	public enum KeyEventActions { Down = 0, Up = 1, Multiple = 2 }

	[Flags]
	public enum KeyEventFlags { None = 0, LongPress = 0x80, Canceled = 0x20, Tracking = 0x200, StartTracking = 0x40000000 }

	/// <summary>A key press or release, as the handset's keys send them.</summary>
	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code) : this(System.Environment.TickCount64, System.Environment.TickCount64, action, code, 0) { }

		public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat)
		{
			DownTime = downTime;
			EventTime = eventTime;
			Action = action;
			KeyCode = code;
			RepeatCount = repeat;
		}

		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
		public int RepeatCount { get; }
		public long DownTime { get; }
		public long EventTime { get; }
		public KeyEventFlags Flags { get; set; }
		public bool IsLongPress => Flags.HasFlag(KeyEventFlags.LongPress);
		public bool IsCanceled => Flags.HasFlag(KeyEventFlags.Canceled);
		public bool IsTracking => Flags.HasFlag(KeyEventFlags.Tracking);
		public void StartTracking() => Flags |= KeyEventFlags.StartTracking;
	}

	[Flags]
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6, Mask = 0xff }

	public class MotionEvent : Java.Lang.Object
	{
		readonly float x, y;

		public MotionEvent(MotionEventActions action, float x, float y) { Action = action; this.x = x; this.y = y; }

		public MotionEventActions Action { get; }
		public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
		public float GetX() => x;
		public float GetY() => y;
		public float RawX => x;
		public float RawY => y;
	}

	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	[Flags]
	public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Top = 48, Bottom = 80, Center = 17, FillHorizontal = 7 }

	/// <summary>A view: keeps what it is given, runs posted actions on the main looper and calls its listeners.</summary>
	public class View : Java.Lang.Object
	{
		IOnTouchListener touchListener;

		public View(Context context) { Context = context; }

		public Context Context { get; }
		public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.App.Application.Context.Resources;
		public int Id { get; set; } = -1;
		public ViewStates Visibility { get; set; }
		public bool IsShown => Visibility == ViewStates.Visible && AttachedToWindow;
		internal bool AttachedToWindow { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Focusable { get; set; } = true;
		public bool IsFocused { get; private set; }
		public bool HasFocus => IsFocused;
		public int Width { get; set; }
		public int Height { get; set; }
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right => Left + Width;
		public int Bottom => Top + Height;
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public Drawable Background { get; set; } = new ColorDrawable(Color.Transparent);
		public int BackgroundResource { get; private set; }
		public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }
		public object Tag { get; set; }
		public ViewGroup Parent { get; internal set; }
		public Android.OS.IBinder WindowToken => AttachedToWindow ? windowToken : null;
		static readonly Android.OS.IBinder windowToken = new Android.OS.Binder();

		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<FocusChangeEventArgs> FocusChange;
		public event EventHandler<KeyEventArgs> KeyPress;
		public event EventHandler<LongClickEventArgs> LongClick;

		public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
		public void SetBackgroundResource(int resid) { BackgroundResource = resid; Background = new Drawable(); }
		public void SetBackgroundDrawable(Drawable d) => Background = d;
		public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
		public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;
		public void SetMinimumHeight(int h) { if (Height < h) Height = h; }
		public void SetMinimumWidth(int w) { if (Width < w) Width = w; }
		public void BringToFront() { }
		public void Invalidate() { }
		public void RequestLayout() { }

		public bool Post(Action action)
		{
			Android.OS.Looper.PostToMain(action);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis) => new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(action, delayMillis);

		public bool RequestFocus()
		{
			if (!Focusable || Visibility != ViewStates.Visible)
				return false;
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

		public bool PerformClick() => Enabled && CallOnClick();

		public bool PerformLongClick()
		{
			var args = new LongClickEventArgs(true);
			LongClick?.Invoke(this, args);
			return args.Handled;
		}

		/// <summary>A touch: the touch listener, then the Touch handlers, then OnTouchEvent.</summary>
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (touchListener != null && touchListener.OnTouch(this, e))
				return true;
			if (Touch != null)
			{
				var args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled)
					return true;
			}
			return OnTouchEvent(e);
		}

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if ((e.Action & MotionEventActions.Mask) == MotionEventActions.Up && Enabled)
				return CallOnClick();
			return false;
		}

		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			if (KeyPress != null)
			{
				var args = new KeyEventArgs(true, e.KeyCode, e);
				KeyPress(this, args);
				if (args.Handled)
					return true;
			}
			return false;
		}

		public virtual bool DispatchKeyEventPreIme(KeyEvent e) => false;

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		protected virtual void DispatchDraw(Canvas canvas) { }
		public virtual void Draw(Canvas canvas) => DispatchDraw(canvas);

		/// <summary>Lays the view out in the given box (what a host calls once it sizes a view).</summary>
		public void Layout(int l, int t, int r, int b)
		{
			var changed = l != Left || t != Top || r - l != Width || b - t != Height;
			Left = l; Top = t; Width = r - l; Height = b - t;
			OnLayout(changed, l, t, r, b);
		}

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

		public interface IOnClickListener
		{
			void OnClick(View v);
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
			public bool HasFocus { get; }
		}

		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
			public bool Handled { get; set; }
			public Keycode KeyCode { get; }
			public KeyEvent Event { get; }
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }
			public bool Handled { get; set; }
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
			child.AttachedToWindow = AttachedToWindow;
		}

		public void RemoveView(View child) { lock (children) children.Remove(child); child.Parent = null; }
		public void RemoveAllViews() { lock (children) children.Clear(); }

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;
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

		public static LayoutInflater From(Context context) => new LayoutInflater(context);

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
			root?.AddView(group);
			return group;
		}

		public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Inflate(resource, attachToRoot ? root : null);
	}

	[Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 0x80, Fullscreen = 0x400, ShowWhenLocked = 0x80000, TurnScreenOn = 0x200000, DismissKeyguard = 0x400000,
	}

	[Flags]
	public enum SoftInput { StateUnspecified = 0, StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4, AdjustResize = 0x10, AdjustPan = 0x20 }

	public enum WindowFeatures { NoTitle = 1 }

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
		public WindowManagerFlags Flags { get; set; }
		public SoftInput SoftInputMode { get; set; }
		public GravityFlags Gravity { get; set; }
		public float ScreenBrightness { get; set; } = -1;
	}

	/// <summary>An activity's or dialog's window: keeps its flags, layout and soft-input mode.</summary>
	public class Window : Java.Lang.Object
	{
		public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
		public View DecorView { get; set; }
		public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;
		public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);
		public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;
		public void SetLayout(int width, int height) { Attributes.Width = width; Attributes.Height = height; }
		public void SetGravity(GravityFlags gravity) => Attributes.Gravity = gravity;
		public bool RequestFeature(WindowFeatures featureId) => true;
		public void SetBackgroundDrawable(Drawable drawable) { }
	}
}

namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

	public enum ShowFlags { Implicit = 1, Forced = 2 }

	/// <summary>The soft keyboard: whether it shows, as the app last asked.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsShowing { get; private set; }
		public bool IsActive => IsShowing;
		public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) { var was = IsShowing; IsShowing = false; return was; }
		public bool ShowSoftInput(View view, ShowFlags flags) { IsShowing = true; return true; }
		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => IsShowing = !IsShowing;
	}
}

namespace Android.Views.Animations
{
	class NamespaceAnchor { }
}
