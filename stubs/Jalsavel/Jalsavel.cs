// Stand-in for the Plugin.Jalsavel socket helpers (a package not served here): the one extension
// the TCP client calls, SslStream.IsDataAvailable, answered from the socket beneath the TLS stream.
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;

namespace Plugin.Jalsavel
{
	internal static class SslStreamExtensions
	{
		static readonly PropertyInfo innerStream = typeof(AuthenticatedStream).GetProperty("InnerStream", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>True when bytes wait on the underlying socket (encrypted records count too).</summary>
		public static bool IsDataAvailable(this SslStream stream) =>
			innerStream.GetValue(stream) is NetworkStream ns && ns.DataAvailable;
	}
}

namespace Plugin.Jalsavel.Exceptions.Sockets
{
	class NamespaceAnchor { }
}
