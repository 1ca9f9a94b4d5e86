/*
 * Synchronous permission queries, one per permission; location has both a Check form and an
 * Allowed form.
 */
namespace Galrinor.Shared;

/// <summary>
/// 保有権限の取得インターフェイス
/// </summary>
public interface IPermissionService
{
    bool CheckLocationPermission();
    bool AllowedLocationPermission();
    bool AllowedMicrophonePermission();
    bool AllowedCameraPermission();
    bool AllowedReadExternalStoragePermission();
    bool AllowedPhonePermission();
    bool AllowedBluetoothPermission();
}
