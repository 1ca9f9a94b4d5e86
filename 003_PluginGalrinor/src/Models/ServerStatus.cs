/*
 * Wraps a session-server connection status. NONE is one static instance shared by all callers,
 * holding Disconnected.
 */
namespace Plugin.Galrinor.Models;

public class ServerStatus
{
	public SessionServerConnectionStatus SessionServerConnectionStatus { get; private set; }

	public ServerStatus(SessionServerConnectionStatus sessionServerConnectionStatus)
	{
		SessionServerConnectionStatus = sessionServerConnectionStatus;
	}

	public static ServerStatus NONE = new ServerStatus(SessionServerConnectionStatus.Disconnected);
}
