// Stand-in for the XHUD package (a progress HUD over the current activity): nothing is drawn; the
// HUD showing is its text (null when none shows), each shown text is written to standard error and
// kept in Shown.
namespace XHUD
{
	public enum MaskType { None = 1, Clear, Black, Gradient }

	public static class HUD
	{
		/// <summary>The texts shown, oldest first.</summary>
		public static readonly List<string> Shown = new List<string>();

		/// <summary>The activity the HUD shows over, as the app sets it.</summary>
		public static Android.App.Activity MyActivity { get; set; }

		/// <summary>The text of the HUD showing now, or null.</summary>
		public static string Current { get; private set; }

		public static bool IsVisible => Current != null;

		public static void Show(string message, int progress = -1, MaskType maskType = MaskType.Black)
		{
			message ??= "";
			lock (Shown) Shown.Add(message);
			Current = message;
			Console.Error.WriteLine(progress >= 0 ? $"HUD: {message} ({progress}%)" : "HUD: " + message);
		}

		public static void Dismiss() => Current = null;
	}
}
