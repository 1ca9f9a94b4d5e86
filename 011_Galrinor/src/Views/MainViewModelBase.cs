using Galrinor.Shared;

namespace Galrinor.Views;

public abstract class MainViewModelBase : ViewModelBase
{
    /// <summary>
    /// endTalk defaults to false, so callers may leave it out.
    /// </summary>
    public abstract void RefreshAdminSettings(bool endTalk = false);
}
