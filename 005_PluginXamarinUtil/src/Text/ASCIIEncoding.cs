namespace Plugin.XamarinUtil.Text;

/// <summary>
/// ASCII text as bytes; a character outside ASCII becomes '?'.
/// </summary>
public static class ASCIIEncoding
{
	public static byte[] GetBytes(string s) => System.Text.Encoding.ASCII.GetBytes(s);
}
