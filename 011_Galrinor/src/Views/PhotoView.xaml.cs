/*
 * Shows one photo loaded from FilePath and lets the user save or share it through a platform
 * IShare service. The image is sized to the view and its source set only once layout reports a
 * positive height, so FilePath needs a value before layout runs.
 */
using System;
using Bertuzzi.MAUI.PinchZoomImage;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;

namespace Galrinor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoView : ContentViewBase
    {
        public PhotoView()
        {
            InitializeComponent();

            // In exclusive mode the grid holding the save and share buttons is hidden.
            if (Settings.IsExclusiveMode())
                gridUtil.IsVisible = false;
        }

        public string FilePath { get; set; }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A zero height is skipped. Every later size change re-applies the size and reassigns
            // the source.
            if (height > 0)
            {
                image.WidthRequest = width;
                image.HeightRequest = height;

                image.Source = FilePath;
            }
        }

        void btnDownload_Clicked(object sender, EventArgs e)
        {
            var service = DependencyService.Get<IShare>();
            // If no IShare service is registered, the click does nothing.
            if (service != null) {
                service.SavePhotoToShareDirectory(this.FilePath,
                                                 () => {
                                                     // The success toast is shown through the application
                                                     // dispatcher, passing whether the layout is Phone.
                                                     Application.Current.Dispatcher.Dispatch(() => {
                                                         DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_Sharing_Saved, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                                                     });
                                                 }, () => {

                                                 });
            }
        }

        void btnShare_Clicked(object sender, EventArgs e)
        {
            var service = DependencyService.Get<IShare>();
            // As with saving, a missing IShare service makes this a no-op.
            if (service != null)
                service.SharePhoto(this.FilePath);
        }
    }
}
