/*
 * Photo page code-behind that shows one of two bars according to the shared view layout and passes
 * the file path through to the photo element.
 */
using Galrinor.Shared;
namespace Galrinor.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPhotoPage : ContentPageBase
    {
        public ChatPhotoPage() : base()
        {
            InitializeComponent();

            // The Handy layout shows handyBar alone; any other layout shows smaphoBar alone.
            if (Galrinor.Shared.ViewSettings.Layout == GalrinorViewLayouts.Handy)
            {
                handyBar.IsVisible = true;
                smaphoBar.IsVisible = false;
            }
            else
            {
                handyBar.IsVisible = false;
                smaphoBar.IsVisible = true;
            }
        }

        /// <summary>
        /// The FilePath wrapper reads and writes photo.FilePath directly, not this property's
        /// stored value.
        /// </summary>
        public static BindableProperty FilePathProperty =
            BindableProperty.Create(nameof(FilePath), typeof(string), typeof(ChatPhotoPage), string.Empty, BindingMode.OneWay);

        public string FilePath
        {
            get { return photo.FilePath; }
            set { photo.FilePath = value; }
        }
    }
}
