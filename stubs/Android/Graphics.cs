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
		public Color(byte r, byte g, byte b, byte a) { Argb = (a << 24) | (r << 16) | (g << 8) | b; }

		public int Argb { get; }
		public int ToArgb() => Argb;

		public static Color Black => new Color(unchecked((int)0xff000000));
		public static Color White => new Color(unchecked((int)0xffffffff));
		public static Color Gray => new Color(unchecked((int)0xff888888));
		public static Color Blue => new Color(unchecked((int)0xff0000ff));
		public static Color Transparent => new Color(0);

		/// <summary>#RRGGBB or #AARRGGBB.</summary>
		public static Color ParseColor(string colorString)
		{
			var hex = colorString?.TrimStart('#') ?? throw new ArgumentNullException(nameof(colorString));
			if (hex.Length != 6 && hex.Length != 8)
				throw new ArgumentException("Unknown color");
			var v = Convert.ToUInt32(hex, 16);
			return new Color(unchecked((int)(hex.Length == 6 ? 0xff000000 | v : v)));
		}

		public override string ToString() => "#" + ((uint)Argb).ToString("X8");
	}

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode { SrcAtop = 9 }
	}

	public class Shader : Java.Lang.Object
	{
		public enum TileMode { Mirror = 2 }
	}

	public class LinearGradient : Shader
	{
		public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
		{
		}
	}

	public class Paint : Java.Lang.Object
	{
		public bool Dither { get; set; }
		public Shader SetShader(Shader shader) => shader;
	}

	/// <summary>A canvas that draws nothing.</summary>
	public class Canvas : Java.Lang.Object
	{
		public void DrawPaint(Paint paint) { }
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public void SetColorFilter(Android.Graphics.Color color, PorterDuff.Mode mode) { }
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
		ClassText = 1, ClassNumber = 2,
		TextVariationPassword = 0x80, NumberVariationPassword = 0x10,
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
	public enum MatchOptions { WebUrls = 1 }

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
	/// <summary>The screen: a 480x854 handset at 240 dpi unless a host sets other values.</summary>
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 480;
		public int HeightPixels { get; set; } = 854;
		public float Density { get; set; } = 1.5f;
	}

	public static partial class Log
	{
		public static int Debug(string tag, string msg) => WriteLine(LogPriority.Debug, tag, msg);
		public static int Error(string tag, string msg) => WriteLine(LogPriority.Error, tag, msg);
	}
}
