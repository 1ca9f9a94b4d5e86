using Galrinor.Shared;

namespace Galrinor.Views.Handy
{
    /// <summary>
    /// The main view of the first (v1) handset screens: the status header only. The keys take the
    /// default path of KeyEventManager (PTT opens the dial page, ScreenTranslation.ShowPttDefault).
    /// </summary>
    public partial class MainHandyView : ContentViewBase, IFocusController
    {
        public MainHandyView()
        {
            InitializeComponent();
        }

        public View[] GetFocasables()
        {
            return new View[] { };
        }
    }
}
