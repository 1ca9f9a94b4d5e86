using Android;
using Android.App;

namespace Plugin.XamarinUtil;

/// <summary>
/// Zero is Unknown, so an unset status never reads as Granted.
/// </summary>
public enum PermissionStatus
{
	/// <summary>
	/// わからない
	/// </summary>
	Unknown = 0,
	/// <summary>
	/// 拒否
	/// </summary>
	Denied,
	/// <summary>
	/// 無効
	/// </summary>
	Disabled,
	/// <summary>
	/// 許可
	/// </summary>
	Granted,
	/// <summary>
	/// 制限
	/// </summary>
	Restricted,
}
