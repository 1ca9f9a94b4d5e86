/*
 * Holds the session server's TCP endpoints as address and port pairs.
 */
namespace Plugin.Galrinor.Models;

public class ServerInfo
{
	public class EndPoint
	{
		public string Address { get; set; }

		public int Port { get; set; }
	}

	public EndPoint[] SessionServerTcpEndPoints;
}
