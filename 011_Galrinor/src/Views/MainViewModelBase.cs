using Galrinor.Shared;

namespace Galrinor.Views;

public abstract class MainViewModelBase : ViewModelBase
{
    /// <summary>
    /// refreshLastTiem (the talk ended: the view returns to its default) defaults to false, so
    /// callers may leave it out; showWaitMessage false refreshes without a wait message.
    /// </summary>
    public abstract void RefreshAdminSettings(bool refreshLastTiem = false, bool showWaitMessage = true);
}
