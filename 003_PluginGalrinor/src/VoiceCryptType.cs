namespace Plugin.Galrinor;

/// <summary>
/// 暗号化方式の識別子
/// </summary>
public enum VoiceCryptType : byte
{
    /// <summary>
    /// 暗号化無効
    /// </summary>
    NOT_SET = 0x00,

    /// <summary>
    /// AES128
    /// </summary>
    AES128 = 0x01,

    /// <summary>
    /// AES256
    /// </summary>
    AES256 = 0x02
}
