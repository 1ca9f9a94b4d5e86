/*
 * Carries plugin function settings, holding only the on/off flag for encryption.
 */
namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// 機能設定
    /// </summary>
    public class FunctionalSettings
    {
        public FunctionalSettings(bool cryptOn)
        {
            this.CryptOn = cryptOn;
        }

        /// <summary>暗号設定</summary>     
        public bool CryptOn { get; set; }
    }
}
