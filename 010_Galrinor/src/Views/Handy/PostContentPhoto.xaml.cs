/*
 * Displays a post's photo, limiting its size from the container's first nonzero width, and turns
 * taps into a "PhotoTapped" message carrying the file's path. The bound view model supplies the
 * file.
 */
using System;
using FFImageLoading.Maui;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Galrinor.Shared.Devices;

namespace Galrinor.Views.Handy;

public partial class PostContentPhoto : ContentViewBase
{
    public PostContentPhoto()
    {
        InitializeComponent();

        // Widths are known only after layout, so limits are set on size change.
        stackLayout.SizeChanged += OnWidthChanged;

        void OnWidthChanged(object? sender, EventArgs e)
        {
            var width = stackLayout.Width;

            if (width > 0)
            {
                // For example, width 400 gives a maximum of 388 by 280, or 224 high on a
                // smartphone.
                var ffImageMaxWidth = width * 0.97;
                var ffImageMaxHeight = width * 0.7;
                var deviceInfo = DependencyService.Get<IDeviceInfo>();

                if (deviceInfo.Model == Models.SmartPhone)
                {
                    ffImageMaxHeight *= 0.8;
                }

                ffImage.MaximumWidthRequest = ffImageMaxWidth;
                ffImage.MaximumHeightRequest = ffImageMaxHeight;

                // Unsubscribing only after a positive width lets zero-width passes retry.
                stackLayout.SizeChanged -= OnWidthChanged;
            }
        }
    }

    private void OnPhotoTapped(object sender, EventArgs e)
    {
        var postContent = GetPostContent();

        // Nothing is sent when the file is missing.
        if (postContent.File.Exists())
        {
            try
            {
                MessagingCenter.Send<PhotoTappedEventArgs>(new PhotoTappedEventArgs()
                {
                    FilePath = postContent.File.Uri.AbsolutePath,
                }, "PhotoTapped");
            }
            catch (Exception ex)
            {
                // Send failures are logged, not rethrown from the tap handler.
                EventLogger.LogError("iMESH", "MessagingCenter.Send(PhotoTapped) Failed.", ex, false);
            }
        }
    }

    private PostContentViewModel GetPostContent()
    {
        // Any other BindingContext yields null, so the caller's property access throws.
        return (BindingContext as PostContentViewModel)!;
    }
}
