/*
 * Carries no data, so only its type can convey anything.
 */
namespace Galrinor.Shared.Messages
{
    public class MLocaLicenseChangedMessage
    {
        public MLocaLicenseChangedMessage()
        {
        }
    }
}
