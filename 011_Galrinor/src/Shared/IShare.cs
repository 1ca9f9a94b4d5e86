/*
 * Saves or shares photos and videos by path; saving reports its outcome through the onSuccess or
 * onFail callbacks.
 */
namespace Galrinor.Shared;

public interface IShare
{
    void SavePhotoToShareDirectory(string imageFile, Action onSuccess, Action onFail);
    void SaveVideoToShareDirectory(string videoFile, Action onSuccess, Action onFail);
    void SharePhoto(string imageFile);
    void ShareVideo(string videoFile);
}
