using Galrinor.Shared;

namespace Galrinor.Screens.Handy
{
    /// <summary>
    /// The modal talk screen (ScreenTranslation.ShowTalkingPage): the talk's mode, state, speaker
    /// and time from TalkingPageViewModel.TalkingViewModel, the speech-to-text list and the talk
    /// menu. One page is reused while it is not on a stack.
    /// </summary>
    public partial class TalkingPage : ContentPageBase, ISingletonPage, IFocusController
    {
        public TalkingPage()
        {
            InitializeComponent();
        }

        public View[] GetFocasables()
        {
            return new View[] { content };
        }
    }
}
