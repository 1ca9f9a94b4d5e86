/*
 * Supplies an auth token string through its single method.
 */
namespace Plugin.MLoca
{
    public interface IMLocaTeamAuth
    {
        string GetToken();
    }
}
