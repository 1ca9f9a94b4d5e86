namespace Plugin.MLoca
{
    /// <summary>
    /// Default IMLoca implementation
    /// </summary>
    public class MLocaImplementation : Plugin.MLoca.MLocaBase, IMLoca
    {
    }
}
