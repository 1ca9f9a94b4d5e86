// Stand-in for the voice relay (UDP, 127.0.0.1 on basePort + 1). FF is the STUN probe, answered
// with FF "IPAddress:<ip>,Port:<port>" of the sender; 01 is hole punching and goes nowhere; every
// other datagram is voice, forwarded to the other members of the sender's talk by the endpoints
// they reported with O25H (SessionServer.cs). Voice from a second member while another holds the
// floor is not forwarded: that member gets 04.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace StubServer;

sealed class VoiceRelay : IDisposable
{
	/// <summary>The floor stays with a speaker this long after its last voice datagram.</summary>
	static readonly TimeSpan FloorHold = TimeSpan.FromSeconds(1);

	readonly SessionServer session;
	readonly UdpClient udp;
	bool disposed;

	public VoiceRelay(SessionServer session, int port)
	{
		this.session = session;
		udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
		_ = ReceiveLoopAsync();
	}

	public IPEndPoint EndPoint => (IPEndPoint)udp.Client.LocalEndPoint;

	async Task ReceiveLoopAsync()
	{
		while (true)
		{
			UdpReceiveResult r;
			try
			{
				r = await udp.ReceiveAsync();
			}
			catch (Exception) when (!disposed)
			{
				continue;
			}
			catch (Exception)
			{
				return;
			}
			var d = r.Buffer;
			var from = r.RemoteEndPoint;
			if (d.Length == 1 && d[0] == 0xFF)
				Send([0xFF, .. Encoding.UTF8.GetBytes($"IPAddress:{from.Address},Port:{from.Port}")], from);
			else if (d.Length > 1 || (d.Length == 1 && d[0] != 0x01))
				Forward(d, from);
		}
	}

	void Forward(byte[] d, IPEndPoint from)
	{
		lock (session.Sync)
		{
			var me = session.FindByVoice(from);
			var talk = me?.Talk;
			if (talk == null)
				return;
			var now = DateTime.UtcNow;
			if (talk.Speaker != null && talk.Speaker != me && now - talk.SpokeAt < FloorHold)
			{
				Send([0x04], from);
				return;
			}
			talk.Speaker = me;
			talk.SpokeAt = now;
			foreach (var m in talk.Members)
			{
				if (m != me && m.Voice != null)
					Send(d, m.Voice);
			}
		}
	}

	void Send(byte[] d, IPEndPoint to)
	{
		try
		{
			udp.Send(d, d.Length, to);
		}
		catch (Exception)
		{
			// A member gone away; the next datagram tries again.
		}
	}

	public void Dispose()
	{
		disposed = true;
		udp.Dispose();
	}
}
