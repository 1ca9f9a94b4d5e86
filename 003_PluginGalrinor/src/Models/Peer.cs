/*
 * Describes a call peer: a talk mode, one or more numbers, a channel, and call flags.
 */
using System.Collections.Generic;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;

namespace Plugin.Galrinor.Models;

public class Peer
{
	public TsuuwaModes Mode { get; set; }

	public List<string> Nos { get; set; } = new List<string>();

	public Peer(string no)
	{
		No = no;
	}

	/// <summary>
	/// The caller's list is stored as is, not copied.
	/// </summary>
	public Peer(List<string> nos)
	{
		Nos = nos;
	}

	/// <summary>
	/// No reads the first entry of Nos, or empty when the list is empty. The private setter
	/// replaces Nos with a one-element list.
	/// </summary>
	public string No
	{
		get
		{
			if (Nos.Count < 1)
			{
				return string.Empty;
			}
			return Nos[0];
		}
		private set
		{
			Nos = new List<string>();
			Nos.Add(value);
		}
	}

	public UserAgents.Legacy.Signaling.Messages.Channel Channel { get; set; }

	public bool IsCompulsion { get; set; }

	public int MonitoringSec { get; set; }

	public string FromNo { get; set; }
}
