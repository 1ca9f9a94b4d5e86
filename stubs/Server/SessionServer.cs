// Stand-in for the PTT session server (TCP, 127.0.0.1 on basePort + 0): login of licensed agents,
// keepalive, call setup (individual, group, channel, around, dispatcher and monitoring calls, with
// the talk's voice key when the caller has crypt on) and release, talk-status polls and reject
// lists. Frames are 01 02 LEN CNT CMD UAT <content> BCC 03 (BCC = XOR of bytes 0..LEN-3, numbers
// big-endian). Customers, groups and user agents are read from data.json "galrinor", the positions
// for around calls from MGate (MLoca.cs); logins and talks live in memory. The voice relay
// (VoiceRelay.cs) forwards voice between the members of a talk by the UDP endpoints that the
// agents report here with O25H.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace StubServer;

/// <summary>A logged-in user agent: one TCP connection.</summary>
sealed class Agent
{
	public string Customer;
	public ushort Cd;
	public TcpClient Client;
	public Talk Talk;
	/// <summary>The public UDP endpoint from O25H.</summary>
	public IPEndPoint Voice;
	public byte[] RejectKbns = new byte[0];
}

/// <summary>A talk from O15H until its last member leaves.</summary>
sealed class Talk
{
	public byte Kbn;
	public bool Compulsion;
	/// <summary>The originator's cd (O95H UACCd).</summary>
	public ushort Origin;
	public byte GroupCd;
	public readonly List<Agent> Members = new List<Agent>();
	/// <summary>Who holds the floor on the relay, and when its last voice came.</summary>
	public Agent Speaker;
	public DateTime SpokeAt;
	/// <summary>The crypt part of O95H (empty: voice in the clear), the same for every member.</summary>
	public byte[] Crypt = [];
}

sealed class SessionServer : IDisposable
{
	const byte Haishashitsu = 0, Kobetsu = 1, Moyori = 4, HaishashitsuAll = 5, Channel = 6, Monitoring = 9, Group = 16;
	// O95H_X reasons: an unknown target, one not logged in, one in another talk.
	const byte NonTarget = 0x05, NonRegist = 0x06, Busy = 0x08;

	static readonly Encoding ShiftJis;

	readonly JObject data;
	readonly TcpListener listener;
	readonly HashSet<TcpClient> clients = new HashSet<TcpClient>();
	readonly Dictionary<(string, ushort), Agent> agents = new Dictionary<(string, ushort), Agent>();
	IPEndPoint relay;
	MLocaServer mloca;

	/// <summary>Guards every login and talk; the relay takes it too.</summary>
	internal readonly object Sync = new object();

	static SessionServer()
	{
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		ShiftJis = Encoding.GetEncoding("Shift_JIS");
	}

	SessionServer(JObject data, int port)
	{
		this.data = data;
		listener = new TcpListener(IPAddress.Loopback, port);
	}

	int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

	/// <summary>The module entry: the session server on basePort + 0, the relay on basePort + 1.</summary>
	public static void Attach(ServerHost host, WebApplication app, int basePort)
	{
		var server = new SessionServer(host.Data, basePort);
		var voice = new VoiceRelay(server, basePort == 0 ? 0 : basePort + 1);
		server.relay = voice.EndPoint;
		server.mloca = MLocaServer.Of(host);
		server.listener.Start();
		_ = server.AcceptLoopAsync();
		host.AddSocket("session", server.Port, server);
		host.AddSocket("voice", voice.EndPoint.Port, voice);
	}

	/// <summary>The member of a talk whose O25H named this UDP endpoint.</summary>
	internal Agent FindByVoice(IPEndPoint ep) => agents.Values.FirstOrDefault(a => ep.Equals(a.Voice));

	async Task AcceptLoopAsync()
	{
		while (true)
		{
			TcpClient client;
			try
			{
				client = await listener.AcceptTcpClientAsync();
			}
			catch
			{
				return;
			}
			lock (Sync)
				clients.Add(client);
			_ = ServeAsync(client);
		}
	}

	async Task ServeAsync(TcpClient client)
	{
		Agent me = null;
		var buf = new byte[1000];
		int count = 0;
		try
		{
			var stream = client.GetStream();
			while (true)
			{
				int n = await stream.ReadAsync(buf, count, buf.Length - count);
				if (n == 0)
					break;
				count += n;
				// One frame at a time; a broken frame clears the buffer, as the client does.
				while (count >= 3 && buf[2] <= count)
				{
					int len = buf[2];
					if (buf[0] != 1 || buf[1] != 2 || len < 8 || Bcc(buf, len) != buf[len - 2])
					{
						count = 0;
						break;
					}
					var cmd = buf[4];
					var content = buf[6..(len - 2)];
					Array.Copy(buf, len, buf, 0, count - len);
					count -= len;
					Agent next;
					lock (Sync)
						next = Handle(client, me, cmd, content);
					if (next == null && cmd == 0x30)
						return;
					me = next;
				}
				if (count == buf.Length)
					count = 0;
			}
		}
		catch (Exception)
		{
			// The connection dropped or the server stopped.
		}
		finally
		{
			lock (Sync)
			{
				Logout(me);
				clients.Remove(client);
			}
			client.Dispose();
		}
	}

	Agent Handle(TcpClient client, Agent me, byte cmd, byte[] c)
	{
		if (cmd == 0x10)
			Send(client, 0x10, new byte[0]);
		else if (cmd == 0x30)
			return Login(client, me, U16(c, 0), ShiftJis.GetString(c, 4, U16(c, 2)));
		else if (me == null)
			return null;
		else if (cmd == 0x15)
			Call(me, c);
		else if (cmd == 0x16 || (cmd == 0x17 && c[2] == 2))
			End(me);
		else if (cmd == 0x17)
			Leave(me.Talk?.Members.FirstOrDefault(m => m.Cd == U16(c, 3)) ?? me, true);
		else if (cmd == 0x1A)
			Send(me, 0x9A, Status(me));
		else if (cmd == 0x1C)
			Send(me, 0x9C, Reject(me, c));
		else if (cmd == 0x25 && c.Length >= 11)
			me.Voice = new IPEndPoint(new IPAddress(c[7..11]), (int)U16(c, 2) << 16 | U16(c, 4));
		// O26H (back to standby after O96H) needs no answer; other codes are not served.
		return me;
	}

	/// <summary>O30H: only a user agent of that customer that holds a licence (bound to a device) may log in.</summary>
	Agent Login(TcpClient client, Agent me, ushort cd, string customerCd)
	{
		Logout(me);
		if (string.IsNullOrEmpty((string)Field(customerCd, cd, "deviceId")))
			return null;
		if (agents.TryGetValue((customerCd, cd), out var old))
		{
			// A new login of the same agent replaces the old connection.
			Logout(old);
			old.Client.Dispose();
		}
		return agents[(customerCd, cd)] = new Agent { Customer = customerCd, Cd = cd, Client = client };
	}

	void Logout(Agent a)
	{
		if (a == null || agents.GetValueOrDefault((a.Customer, a.Cd)) != a)
			return;
		Leave(a, false);
		agents.Remove((a.Customer, a.Cd));
	}

	/// <summary>
	/// O15H: a group call reaches every logged-in member not in another talk, a channel call those
	/// who joined the channel, an around call those whose MLoca mobile was last within the
	/// customer's "aroundMeters" of the caller's; these go ahead with nobody reached. An individual
	/// call is refused (O95H_X) when no target can take it, a dispatcher call when no console
	/// ("dispatcher" agents) can (Haishashitsu reaches one, HaishashitsuAll all), a monitoring call
	/// when its target cannot, an around call when the caller has no position. O95H goes to the
	/// caller and each callee.
	/// </summary>
	void Call(Agent me, byte[] c)
	{
		Leave(me, false);
		var kbn = (byte)(c[2] & 0x3F);
		var customer = Customer(me.Customer);
		var known = Cds(customer["userAgents"]);
		var callees = new List<Agent>();
		byte groupCd = 0, reason = 0;
		ushort origin = me.Cd;
		if (kbn == Group)
		{
			foreach (var code in c[3..])
			{
				// Group 0 is everyone in the customer.
				var group = customer["groups"]?.FirstOrDefault(g => (int)g["cd"] == code);
				if (code != 0 && group == null)
				{
					Refuse(me, NonTarget);
					return;
				}
				groupCd = groupCd == 0 ? code : groupCd;
				callees.AddRange(Reachable(me, code == 0 ? known : Cds(group["members"])));
			}
		}
		else if (kbn == Kobetsu)
		{
			for (int i = 3; i + 1 < c.Length; i += 2)
			{
				var cd = U16(c, i);
				var why = Why(me, cd, known);
				if (why == 0 && cd != me.Cd)
					callees.Add(agents[(me.Customer, cd)]);
				else if (reason == 0)
					reason = why;
			}
			if (callees.Count == 0)
			{
				Refuse(me, reason == 0 ? NonTarget : reason);
				return;
			}
		}
		else if (kbn == Channel)
		{
			// Channel numbers of the caller's main group, or after FF group/channel triplets. O95H
			// names the (first) channel: its number as UACCd, its group as GroupCd.
			var ext = c.Length > 3 && c[3] == 0xFF;
			var wanted = ext
				? Enumerable.Range(0, (c.Length - 4) / 3).Select(i => (c[4 + 3 * i], U16(c, 5 + 3 * i))).ToList()
				: Enumerable.Range(0, (c.Length - 3) / 2).Select(i => ((byte)((int?)Field(me.Customer, me.Cd, "mainGroupCd") ?? 0), U16(c, 3 + 2 * i))).ToList();
			if (wanted.Count == 0)
			{
				Refuse(me, NonTarget);
				return;
			}
			(groupCd, origin) = wanted[0];
			callees.AddRange(Reachable(me, known.Where(cd => Channels(me.Customer, cd).Overlaps(wanted))));
		}
		else if (kbn == Moyori)
		{
			var here = Position(me.Customer, me.Cd);
			if (here == null)
			{
				Refuse(me, NonTarget);
				return;
			}
			var range = (double?)customer["aroundMeters"] ?? 0;
			callees.AddRange(Reachable(me, known.Where(cd => Position(me.Customer, cd) is { } p && Meters(here.Value, p) <= range)));
		}
		else if (kbn is Haishashitsu or HaishashitsuAll)
		{
			var consoles = known.Where(cd => (bool?)Field(me.Customer, cd, "dispatcher") == true).ToList();
			var free = Reachable(me, consoles).ToList();
			if (free.Count == 0)
			{
				Refuse(me, consoles.Any(cd => agents.ContainsKey((me.Customer, cd))) ? Busy : NonRegist);
				return;
			}
			callees.AddRange(kbn == Haishashitsu ? free.Take(1) : free);
		}
		else if (kbn == Monitoring && c.Length >= 6)
		{
			// The target's microphone is heard by the caller for b3 * 10 s; then the talk ends.
			var cd = U16(c, 4);
			var why = cd == me.Cd ? NonTarget : Why(me, cd, known);
			if (why != 0)
			{
				Refuse(me, why);
				return;
			}
			callees.Add(agents[(me.Customer, cd)]);
		}
		else
		{
			// PSTN: there is no telephone network here. Eigyousho and HaishaDenpyo have no targets in data.json.
			Refuse(me, NonTarget);
			return;
		}
		var talk = new Talk { Kbn = kbn, Compulsion = c[2] >= 0x80, Origin = origin, GroupCd = groupCd };
		talk.Members.Add(me);
		talk.Members.AddRange(callees.Distinct());
		talk.Crypt = Crypt(me);
		foreach (var m in talk.Members)
		{
			m.Talk = talk;
			Send(m, 0x95, Offer(m, talk));
		}
		if (kbn == Monitoring)
			_ = EndAfterAsync(talk, c[3] * 10);
	}

	/// <summary>Why an individual or monitoring call cannot reach cd (0: it can).</summary>
	byte Why(Agent me, ushort cd, List<ushort> known)
	{
		var agent = agents.GetValueOrDefault((me.Customer, cd));
		return !known.Contains(cd) ? NonTarget : agent == null ? NonRegist : agent.Talk != null ? Busy : (byte)0;
	}

	/// <summary>The monitoring time is up: O96H to the members still in the talk.</summary>
	async Task EndAfterAsync(Talk t, int seconds)
	{
		await Task.Delay(TimeSpan.FromSeconds(seconds));
		lock (Sync)
		{
			if (t.Members.Count > 0)
				End(t.Members[0]);
		}
	}

	/// <summary>O95H_X: UACCd and the reason.</summary>
	void Refuse(Agent me, byte reason) => Send(me, 0x95, [.. Be(me.Cd), reason]);

	IEnumerable<Agent> Reachable(Agent me, IEnumerable<ushort> cds) =>
		cds.Select(cd => agents.GetValueOrDefault((me.Customer, cd))).Where(a => a != null && a != me && a.Talk == null);

	/// <summary>
	/// The crypt part of O95H from offset 30, when the caller's functional setting (web API) has
	/// cryptOn: the strongest type (1 AES128, 2 AES256) that the caller's app info lists in
	/// supportCryptTypes, then a fresh random IV and key for the talk, no GGW relay and no speech
	/// to text. Empty when crypt is off or the caller names no type.
	/// </summary>
	byte[] Crypt(Agent caller)
	{
		var section = data["galrinor"];
		byte type;
		lock (section)
		{
			var ua = Customer(caller.Customer)["userAgents"].FirstOrDefault(u => (int)u["cd"] == caller.Cd);
			if ((bool?)ua?["cryptOn"] != true)
				return [];
			type = Convert.FromBase64String((string)ua["appInfo"]?["supportCryptTypes"] ?? "").Where(t => t is 1 or 2).DefaultIfEmpty().Max();
		}
		if (type == 0)
			return [];
		var iv = RandomNumberGenerator.GetBytes(16);
		var key = RandomNumberGenerator.GetBytes(type == 2 ? 32 : 16);
		return [type, 16, .. iv, (byte)key.Length, .. key, 0, 0];
	}

	/// <summary>O95H v2_E, 30 bytes and the talk's crypt part: the relay, the kind, the originator and the audio settings.</summary>
	byte[] Offer(Agent to, Talk t)
	{
		var c = new byte[30 + t.Crypt.Length];
		Be(to.Cd).CopyTo(c, 0);
		// c[2]: the instruction, connect (0) or, to a monitoring target, monitor (3); and reply with O25H.
		c[2] = (byte)(t.Kbn == Monitoring && to != t.Members[0] ? 3 : 0);
		Relay().CopyTo(c, 3);
		c[9] = (byte)((t.Compulsion ? 0x80 : 0) | t.Kbn);
		Be(t.Origin).CopyTo(c, 10);
		c[12] = 30;                     // released after 300 s
		c[13] = 10;                     // 100 ms voice blocks
		c[18] = 20;                     // hole punching every 20 s in a talk
		c[19] = c[20] = c[21] = 6;      // 600 ms audio buffers
		c[23] = t.GroupCd;
		Relay().CopyTo(c, 24);          // the relay as O9AH names it
		t.Crypt.CopyTo(c, 30);
		return c;
	}

	/// <summary>O16H, or O17H for all: O96H to every member, and the talk is gone.</summary>
	void End(Agent me)
	{
		var members = me.Talk?.Members.ToList() ?? new List<Agent> { me };
		foreach (var m in members)
			Leave(m, true);
	}

	/// <summary>One member leaves its talk; with notify it gets O96H (O17H for itself, O16H).</summary>
	void Leave(Agent m, bool notify)
	{
		var t = m.Talk;
		if (t != null)
		{
			t.Members.Remove(m);
			if (t.Speaker == m)
				t.Speaker = null;
			m.Talk = null;
		}
		if (notify)
			Send(m, 0x96, [.. Be(m.Cd), 0]);
	}

	/// <summary>O9AH: Connected with the relay and the talk while in one, else NotConnect.</summary>
	byte[] Status(Agent me)
	{
		var t = me.Talk;
		if (t == null)
			return [.. Be(me.Cd), 0, 0];
		byte[] groups = t.Kbn == Channel ? [1, t.GroupCd, .. Be(t.Origin)] : t.GroupCd == 0 ? [0] : [1, t.GroupCd];
		byte[] talk = [(byte)((t.Compulsion ? 0x80 : 0) | t.Kbn), .. Be(t.Origin), .. groups];
		return [.. Be(me.Cd), 2, 1, 8, .. Relay(), 2, (byte)(talk.Length + 2), .. talk, 0];
	}

	/// <summary>O1CH: 01 asks for the agent's reject list (TLV 81), 02 stores one (TLV 82, 0 = ok).</summary>
	byte[] Reject(Agent me, byte[] c)
	{
		if (c.Length >= 4 && c[2] == 2)
		{
			me.RejectKbns = c[4..(2 + c[3])];
			return [.. Be(me.Cd), 0x82, 3, 0, 0];
		}
		return [.. Be(me.Cd), 0x81, (byte)(me.RejectKbns.Length + 2), .. me.RejectKbns, 0];
	}

	JObject Customer(string cd) =>
		(data["galrinor"]?["customers"] as JArray)?.OfType<JObject>().FirstOrDefault(c => (string)c["customerCd"] == cd);

	/// <summary>A field of an agent's entry in data.json, which the web API changes under the section's lock.</summary>
	JToken Field(string customer, ushort cd, string name)
	{
		lock (data["galrinor"])
			return Customer(customer)?["userAgents"]?.FirstOrDefault(u => (int)u["cd"] == cd)?[name]?.DeepClone();
	}

	/// <summary>The channels an agent joined: "group#channel,..." as the web API keeps them.</summary>
	HashSet<(byte, ushort)> Channels(string customer, ushort cd) =>
		((string)Field(customer, cd, "currentChannelNos") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
			.Select(p => p.Split('#')).Select(p => (byte.Parse(p[0]), ushort.Parse(p[1]))).ToHashSet();

	/// <summary>The last MGate position of the agent's MLoca mobile, if any.</summary>
	(double, double)? Position(string customer, ushort cd)
	{
		var state = mloca?.LastState((string)Field(customer, cd, "mlocaMobileId") ?? "");
		return state?["lat"] == null || state["lng"] == null ? null : ((double)state["lat"], (double)state["lng"]);
	}

	/// <summary>The great-circle distance of two positions (degrees), in metres.</summary>
	static double Meters((double Lat, double Lng) a, (double Lat, double Lng) b)
	{
		static double Rad(double d) => d * Math.PI / 180;
		var h = Math.Pow(Math.Sin(Rad(b.Lat - a.Lat) / 2), 2) + Math.Cos(Rad(a.Lat)) * Math.Cos(Rad(b.Lat)) * Math.Pow(Math.Sin(Rad(b.Lng - a.Lng) / 2), 2);
		return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
	}

	/// <summary>The cds of userAgents[] (objects with "cd") or of members[] (plain numbers).</summary>
	static List<ushort> Cds(JToken list) =>
		list?.Select(t => (ushort)(int)(t is JObject ? t["cd"] : t)).ToList() ?? new List<ushort>();

	byte[] Relay() => [.. relay.Address.GetAddressBytes(), .. Be((ushort)relay.Port)];

	void Send(Agent to, byte cmd, byte[] content) => Send(to.Client, cmd, content);

	static void Send(TcpClient client, byte cmd, byte[] content)
	{
		var f = new byte[content.Length + 8];
		f[0] = 1;
		f[1] = 2;
		f[2] = (byte)f.Length;
		f[4] = cmd;
		content.CopyTo(f, 6);
		f[^2] = Bcc(f, f.Length);
		f[^1] = 3;
		try
		{
			client.GetStream().Write(f);
		}
		catch (Exception)
		{
			// A closed connection is cleaned up by its own read loop.
		}
	}

	static byte Bcc(byte[] f, int len)
	{
		byte bcc = 0;
		for (int i = 0; i < len - 2; i++)
			bcc ^= f[i];
		return bcc;
	}

	static ushort U16(byte[] b, int i) => (ushort)(b[i] << 8 | b[i + 1]);

	static byte[] Be(ushort v) => [(byte)(v >> 8), (byte)v];

	public void Dispose()
	{
		listener.Stop();
		lock (Sync)
		{
			foreach (var c in clients.ToList())
				c.Dispose();
		}
	}
}
