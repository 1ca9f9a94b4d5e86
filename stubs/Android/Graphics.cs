// Stand-in for Android.Graphics, Android.Text and Android.Util display pieces of the Android host
// (colours, paints, drawables, text input types and filters, links, display metrics): only the
// members the app head calls. Nothing is drawn; values are kept.
using Android.Widget;

namespace Android.Graphics
{
	/// <summary>An ARGB colour, as Android.Graphics.Color.</summary>
	public struct Color
	{
		public Color(int argb) { Argb = argb; }
		public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
		public Color(byte r, byte g, byte b, byte a) { Argb = (a << 24) | (r << 16) | (g << 8) | b; }

		public int Argb { get; }
		public byte A => (byte)(Argb >> 24);
		public byte R => (byte)(Argb >> 16);
		public byte G => (byte)(Argb >> 8);
		public byte B => (byte)Argb;
		public int ToArgb() => Argb;

		public static Color Black => new Color(unchecked((int)0xff000000));
		public static Color White => new Color(unchecked((int)0xffffffff));
		public static Color Gray => new Color(unchecked((int)0xff888888));
		public static Color Blue => new Color(unchecked((int)0xff0000ff));
		public static Color Transparent => new Color(0);

		public static Color FromArgb(int argb) => new Color(argb);
		public static Color FromArgb(int a, int r, int g, int b) => new Color((byte)r, (byte)g, (byte)b, (byte)a);
		public static Color FromRgba(int r, int g, int b, int a) => new Color((byte)r, (byte)g, (byte)b, (byte)a);

		/// <summary>#RRGGBB or #AARRGGBB.</summary>
		public static Color ParseColor(string colorString)
		{
			var hex = colorString?.TrimStart('#') ?? throw new ArgumentNullException(nameof(colorString));
			if (hex.Length != 6 && hex.Length != 8)
				throw new ArgumentException("Unknown color");
			var v = Convert.ToUInt32(hex, 16);
			return new Color(unchecked((int)(hex.Length == 6 ? 0xff000000 | v : v)));
		}

		public static implicit operator int(Color c) => c.Argb;
		public override string ToString() => "#" + ((uint)Argb).ToString("X8");
	}

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode { Clear = 0, Src = 1, Dst = 2, SrcOver = 3, SrcIn = 5, SrcAtop = 9, Multiply = 13, Screen = 14 }
	}

	public class Shader : Java.Lang.Object
	{
		public enum TileMode { Clamp = 0, Repeat = 1, Mirror = 2 }
	}

	public class LinearGradient : Shader
	{
		public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
		{
			X0 = x0; Y0 = y0; X1 = x1; Y1 = y1; Color0 = color0; Color1 = color1; Tile = tile;
		}

		public float X0 { get; }
		public float Y0 { get; }
		public float X1 { get; }
		public float Y1 { get; }
		public Color Color0 { get; }
		public Color Color1 { get; }
		public TileMode Tile { get; }
	}

	public class Paint : Java.Lang.Object
	{
		public bool Dither { get; set; }
		public bool AntiAlias { get; set; }
		public Color Color { get; set; }
		public Shader Shader { get; private set; }
		public Shader SetShader(Shader shader) { Shader = shader; return shader; }
	}

	/// <summary>A canvas that draws nothing; the last paint it was given is kept.</summary>
	public class Canvas : Java.Lang.Object
	{
		public Paint LastPaint { get; private set; }
		public void DrawPaint(Paint paint) => LastPaint = paint;
		public void DrawColor(Color color) { }
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

	public class Typeface : Java.Lang.Object
	{
		public static readonly Typeface Default = new Typeface();
		public static readonly Typeface DefaultBold = new Typeface();
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public Android.Graphics.Color? ColorFilterColor { get; private set; }
		public PorterDuff.Mode? ColorFilterMode { get; private set; }
		public void SetColorFilter(Android.Graphics.Color color, PorterDuff.Mode mode) { ColorFilterColor = color; ColorFilterMode = mode; }
		public void ClearColorFilter() { ColorFilterColor = null; ColorFilterMode = null; }
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Android.Graphics.Color color) { Color = color; }
		public Android.Graphics.Color Color { get; set; }
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(string path) { Path = path; }
		public string Path { get; }
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
		TextVariationPassword = 0x80, TextVariationVisiblePassword = 0x90, NumberVariationPassword = 0x10, NumberFlagSigned = 0x1000,
	}

	public interface IInputFilter
	{
		string Filter(string text);
	}

	/// <summary>Keeps at most Max characters, as InputFilter.LengthFilter.</summary>
	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		public InputFilterLengthFilter(int max) { Max = max; }
		public int Max { get; }
		public string Filter(string text) => text != null && text.Length > Max ? text.Substring(0, Max) : text;
	}

	public static class TextUtils
	{
		public static bool IsEmpty(string s) => string.IsNullOrEmpty(s);
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod
	{
	}

	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		public static IMovementMethod Instance { get; } = new LinkMovementMethod();
	}
}

namespace Android.Text.Util
{
	[Flags]
	public enum MatchOptions { WebUrls = 1, EmailAddresses = 2, PhoneNumbers = 4, MapAddresses = 8, All = 15 }

	/// <summary>Marks which kinds of link a text view's text turns into (the text itself is kept).</summary>
	public static class Linkify
	{
		public static bool AddLinks(TextView text, MatchOptions mask)
		{
			text.AutoLinks = mask;
			return mask.HasFlag(MatchOptions.WebUrls) && System.Text.RegularExpressions.Regex.IsMatch(text.Text ?? "", @"https?://\S+");
		}
	}
}

namespace Android.Util
{
	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3 }

	/// <summary>The screen: a 480x854 handset at 240 dpi unless a host sets other values.</summary>
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 480;
		public int HeightPixels { get; set; } = 854;
		public float Density { get; set; } = 1.5f;
		public float ScaledDensity { get; set; } = 1.5f;
		public int DensityDpi { get; set; } = 240;
		public float Xdpi { get; set; } = 240;
		public float Ydpi { get; set; } = 240;
	}

	public static partial class Log
	{
		public static int Debug(string tag, string msg) => WriteLine(LogPriority.Debug, tag, msg);
		public static int Info(string tag, string msg) => WriteLine(LogPriority.Info, tag, msg);
		public static int Warn(string tag, string msg) => WriteLine(LogPriority.Warn, tag, msg);
		public static int Error(string tag, string msg) => WriteLine(LogPriority.Error, tag, msg);
		public static int Verbose(string tag, string msg) => WriteLine(LogPriority.Verbose, tag, msg);
	}
}
