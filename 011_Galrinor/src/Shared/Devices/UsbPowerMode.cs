using System.Diagnostics.CodeAnalysis;

namespace Galrinor.Shared.Devices;

/// <summary>
/// USB給電モードを表す列挙型です。
/// </summary>
public enum UsbPowerMode
{
    /// <summary>
    /// 無効
    /// </summary>
    disable = 0,

    /// <summary>
    /// 有効
    /// </summary>
    enable = 1,

    /// <summary>
    /// 状態不明
    /// </summary>
    [SuppressMessage("Naming Rules", "SA1201:Elements should appear in the correct order", Justification = "<保留中>")]
    unknown = -1
}
