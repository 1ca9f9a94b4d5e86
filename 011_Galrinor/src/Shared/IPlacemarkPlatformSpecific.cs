namespace Galrinor.Shared;

/// <summary>
/// 主に「Xamarin.Essentialsの持つLocation/Placemarkクラス」の機能を補うために使われるインターフェース
/// </summary>
public interface IPlacemarkPlatformSpecific
{
    /// <summary>
    /// 地名リソース取得
    /// </summary>
    /// <param name="placemark">Placemark型のオブジェクト。</param>
    /// <returns>地名配列</returns>
    string[] GetAddressLines(Plugin.XamarinUtil.Placemark placemark);
}
