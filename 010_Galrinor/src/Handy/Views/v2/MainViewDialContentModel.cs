using Plugin.Galrinor;
using Galrinor.Handy.Views.SharedParts;
using Galrinor.Shared;

namespace Galrinor.Handy.Views.v2
{
    /// <summary>
    /// One dial content of the main view: the number input for one call mode.
    /// </summary>
    public class MainViewDialContentModel : ViewModelBase, IDisposable
    {
        public MainViewDialContentModel(Func<IUserAgent> ua)
        {
            DialInputViewModel = new DialInputViewModel(ua, DialInputViewModel.ViewVersion.v2);
        }

        public DialInputViewModel DialInputViewModel { get; private set; }

        public void Dispose()
        {
            DialInputViewModel.Dispose();
        }
    }
}
