// Stand-in for the XHUD package (a progress HUD over the current activity): nothing is drawn; each
// shown text is written to standard error.
namespace XHUD
{
	public enum MaskType { Black = 3 }

	public static class HUD
	{
		/// <summary>The activity the HUD shows over, as the app sets it.</summary>
		public static Android.App.Activity MyActivity { get; set; }

		public static void Show(string message, int progress = -1, MaskType maskType = MaskType.Black)
		{
			message ??= "";
			Console.Error.WriteLine(progress >= 0 ? $"HUD: {message} ({progress}%)" : "HUD: " + message);
		}

		public static void Dismiss() { }
	}
}
