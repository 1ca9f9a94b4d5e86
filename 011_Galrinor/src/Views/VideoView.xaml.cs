/*
 * Plays a local video file whose path is held in a two-way bindable property, and offers buttons
 * to save or share that file. Play loads the path into the player only when it differs from the
 * current source. Save and share use an IShare service fetched from DependencyService on each
 * click, and do nothing if none is registered.
 */
using System;
using Galrinor.Shared;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Shared.Resx;


namespace Galrinor.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class VideoView : ContentViewBase
{
    public VideoView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// The empty default makes Play return early until a path is bound or set.
    /// </summary>
    public static BindableProperty FilePathProperty = BindableProperty.Create("FilePath",
                                                                        typeof(string),
                                                                        typeof(VideoView),
                                                                        string.Empty,
                                                                        BindingMode.TwoWay);



    public string FilePath
    {
        get => (string)GetValue(FilePathProperty);
        set => SetValue(FilePathProperty, value);
    }

    public void Play()
    {
        if (string.IsNullOrEmpty(FilePath)) return;

        // A new source is built only if there is no file source or it points to another file, so
        // calling Play again with the same path keeps the loaded video.
        if (!(videoPlayer.Source is Galrinor.Controls.Maui.FileVideoSource) || ((Galrinor.Controls.Maui.FileVideoSource)videoPlayer.Source).File != this.FilePath)
        {
            videoPlayer.Source = new Galrinor.Controls.Maui.FileVideoSource { File = this.FilePath };
        }

        videoPlayer.Play();
    }

    private void btnDownload_Clicked(object sender, EventArgs e)
    {
        var share = DependencyService.Get<IShare>();

        if (share != null)
        {
            share.SaveVideoToShareDirectory(this.FilePath, () =>
            {
                // The toast goes through the app dispatcher, not straight from the callback; its
                // second argument is true only in the phone layout.
                Application.Current.Dispatcher.Dispatch(() =>
                {
                    // Msg_Sharing_Saved
                    DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_Sharing_Saved, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                });
            }, () =>
            {
                // nothing
            });
        }
    }

    private void btnShare_Clicked(object sender, EventArgs e)
    {
        var share = DependencyService.Get<IShare>();

        if (share != null)
        {
            share.ShareVideo(this.FilePath);
        }
    }

}
