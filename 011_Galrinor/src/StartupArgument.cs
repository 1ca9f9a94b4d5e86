namespace Galrinor;

/// <summary>
/// What the launch intent asks the app to open: a chat channel, a peer to call back, a start mode.
/// </summary>
public class StartupArgument
{
    public string ChannelId { get; set; }

    public string PeerNo { get; set; }

    public string PeerMode { get; set; }

    public StartupModes Mode { get; set; }
}
