/*
 * Copies photo and video files either into the device's public Pictures or Movies folders, or into
 * share folders under the app's documents folder. The save methods report through success and
 * failure callbacks and ask the media scanner to index the new file. The share methods start a
 * chooser with a FileProvider URI for the copied file. In every method, a file of the same name
 * already at the target is reused instead of overwritten.
 */
using System;
using System.IO;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Java.Interop;
using Java.IO;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Newtonsoft.Json;
using Plugin.MLoca;
using Plugin.Galrinor;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;
using Galrinor.Controls;
using Platform = Microsoft.Maui.ApplicationModel.Platform;
using Galrinor.Shared;
using Galrinor.Shared.Resx;
using Colors = Microsoft.Maui.Graphics.Colors;
using File = System.IO.File;
using Rect = Microsoft.Maui.Graphics.Rect;

namespace Galrinor.Droid
{
    public class Share : IShare
    {
        //=====================================================
        // Private Object
        //=====================================================
        

        //=====================================================
        // Public Method
        //=====================================================
        public void SavePhotoToShareDirectory(string imageFile, Action onSuccess, Action onFail)
        {
            // Only the file name is kept, so sources from different folders with the same name map
            // to one target file.
            string filename = Path.GetFileName(imageFile);
            
            string sd_path = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryPictures) + "/";
            var file = new Java.IO.File($"{sd_path}{filename}");

            // An existing target counts as success without copying or rescanning.
            if (File.Exists(file.Path))
            {
                onSuccess.Invoke();
                return;
            }

            try
            {
                
                if(!Directory.Exists(sd_path))
                {
                    Directory.CreateDirectory(sd_path);
                }

                // The whole file is read into memory and written in one step.
                byte[] data = File.ReadAllBytes(imageFile);
                File.WriteAllBytes(file.Path, data);
                
                // The media scan broadcast makes the copied file appear in gallery apps.
                Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                global::Android.Net.Uri contentUri = global::Android.Net.Uri.FromFile(file);
                mediaScanIntent.SetData(contentUri);
                Platform.CurrentActivity.SendBroadcast(mediaScanIntent);
            }
            catch (Exception ex)
            {
                // Any failure in folder creation, copying or the broadcast is logged and reported
                // through onFail. onSuccess is called outside the try, so an exception thrown by
                // it reaches the caller.
                EventLogger.LogError("iMESH", $"SavePhotoToShareDirectory Error.", ex);
                onFail.Invoke();
                return;
            }
            onSuccess.Invoke();
        }

        public void SaveVideoToShareDirectory(string videoFile, Action onSuccess, Action onFail)
        {
            // Follows the same flow as SavePhotoToShareDirectory, but targets the public Movies
            // folder.
            string filename = Path.GetFileName(videoFile);

            string sd_path = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryMovies) + "/";
            var file = new Java.IO.File($"{sd_path}{filename}");

            if (File.Exists(file.Path))
            {
                onSuccess.Invoke();
                return;
            }

            try
            {

                if (!Directory.Exists(sd_path))
                {
                    Directory.CreateDirectory(sd_path);
                }

                byte[] data = File.ReadAllBytes(videoFile);
                File.WriteAllBytes(file.Path, data);

                Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                global::Android.Net.Uri contentUri = global::Android.Net.Uri.FromFile(file);
                mediaScanIntent.SetData(contentUri);
                Platform.CurrentActivity.SendBroadcast(mediaScanIntent);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", $"SaveVideoToShareDirectory Error.", ex);
                onFail.Invoke();
                return;
            }
            onSuccess.Invoke();
        }

        public void SharePhoto(string imageFile)
        {
            string filename = Path.GetFileName(imageFile);

            // The copy is kept in share_images under the app's documents folder.
            // FileProvider.GetUriForFile accepts only folders the provider is set up to serve.
            string sd_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/share_images/";
            var file = new Java.IO.File($"{sd_path}{filename}");

            // There is no try here, so copy or share failures propagate to the caller.
            if (!File.Exists(file.Path))
            {

                if (!Directory.Exists(sd_path))
                {
                    Directory.CreateDirectory(sd_path);
                }

                byte[] data = File.ReadAllBytes(imageFile);
                File.WriteAllBytes(file.Path, data);
            }

            //Fileの共有
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionSend);
            intent.SetType("image/*");
            intent.AddFlags(ActivityFlags.GrantReadUriPermission); // 読み込み権限をつける
            intent.AddFlags(ActivityFlags.GrantWriteUriPermission); // 書き込み権限をつける
            // The URI authority is the package name plus .fileprovider. The read and write grant
            // flags let the receiving app open the file.
            intent.PutExtra(Intent.ExtraStream, FileProvider.GetUriForFile(Platform.CurrentActivity, $"{Plugin.XamarinUtil.AppInfo.PackageName}.fileprovider", file));
            Platform.CurrentActivity.StartActivity(Intent.CreateChooser(intent, AppResources.Label_Sharing));
        }

        public void ShareVideo(string videoFile)
        {
            string filename = Path.GetFileName(videoFile);

            // Videos use a separate share_videos folder but the same provider and chooser flow.
            string sd_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/share_videos/";
            var file = new Java.IO.File($"{sd_path}{filename}");

            if (!File.Exists(file.Path))
            {

                if (!Directory.Exists(sd_path))
                {
                    Directory.CreateDirectory(sd_path);
                }

                byte[] data = File.ReadAllBytes(videoFile);
                File.WriteAllBytes(file.Path, data);
            }

            //Fileの共有
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionSend);
            intent.SetType("video/*");
            intent.AddFlags(ActivityFlags.GrantReadUriPermission); // 読み込み権限をつける
            intent.AddFlags(ActivityFlags.GrantWriteUriPermission); // 書き込み権限をつける
            intent.PutExtra(Intent.ExtraStream, FileProvider.GetUriForFile(Platform.CurrentActivity, $"{Plugin.XamarinUtil.AppInfo.PackageName}.fileprovider", file));
            Platform.CurrentActivity.StartActivity(Intent.CreateChooser(intent, AppResources.Label_Sharing));
        }
    }
}
