/*
 * Result codes returned by the server operations that change an agent's code, edit its information
 * and report an applied setting.
 */
namespace Plugin.Galrinor
{
    /// <summary>
    /// 局番号変更の結果
    /// </summary>
    public enum ChangeUserAgentCdResults
    {
        Success,
        UserAgentNotFound,
        UserAgentCdAlreadyExists,
        ServerError,
        /// <summary>
        /// An alias has the same value as the member it names, so a switch cannot list both names
        /// as separate cases.
        /// </summary>
        Duplicated = UserAgentCdAlreadyExists,
        NotFound = UserAgentNotFound,
    }

    /// <summary>
    /// 局情報編集の結果
    /// </summary>
    public enum EditUserAgentResults
    {
        Success,
        UserAgentNotFound,
        InvalidDisplayName,
        ServerError,
        FormatError = InvalidDisplayName,
        UserAgentNotFoundError = UserAgentNotFound,
    }

    /// <summary>
    /// 設定適用通知の結果
    /// </summary>
    public enum ApplyAppSettingResults
    {
        Success,
        UserAgentNotFound,
        ServerError,
    }
}
