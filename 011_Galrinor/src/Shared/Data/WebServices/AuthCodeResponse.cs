/*
 * Return type of IMcAccount.GenerateAuthCode; properties start as empty strings and zero.
 */
namespace Galrinor.Shared.Data.WebServices;
public class AuthCodeResponse
{
    public string? authcode { get; set; } = string.Empty;
    public string? mcAuthUrl { get; set; } = string.Empty;
    public int? exp { get; set; } = 0;
}
