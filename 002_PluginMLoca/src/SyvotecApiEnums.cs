/*
 * Two enums: activity kinds, and compression of none or Zstd.
 */
namespace Plugin.MLoca
{
    public enum ActivityType
    {
        Other,
        AutomotiveNavigation,
        Fitness,
        OtherNavigation,
    }
    public enum CompressionType
    {
        None,
        Zstd,
    }
}
