/*
 * Shows the session server connection of the global user agent as an integer icon code for
 * binding. RefreshStatus picks up a replaced Global.UserAgent, moves the ServerStatusChanged
 * subscription to it and shows the current status. Each event is passed through the application
 * dispatcher to Show, which maps the status to 0, 1 or 2, adds 10 when OnMainView is set, and
 * raises the change. Dispose has to be called so that the agent drops its reference to this model.
 */
using Microsoft.Maui.Controls;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using Galrinor.Shared;

namespace Galrinor.Controls;

/// <summary>
/// The session server's connection for the status icon: 0 connected, 1 disconnected,
/// 2 connecting, plus 10 for the negated icons of the main view.
/// </summary>
public class ConnectionStatusViewModel : ViewModelBase
{
    private IUserAgent _userAgent;
    private bool _onMainView;

    public ConnectionStatusViewModel()
    {
        RefreshStatus();
    }

    /// <summary>
    /// Starts at 1 (disconnected); the constructor's RefreshStatus overwrites it at once.
    /// </summary>
    public int ConnectionIconStatus { get; private set; } = 1;

    public bool OnMainView
    {
        get => _onMainView;
        set
        {
            _onMainView = value;
            // Shows the status again so that the 10 offset is applied now and not only at the next
            // server event.
            RefreshStatus();
        }
    }

    /// <summary>
    /// Reads the status again, following the user agent when it has been replaced.
    /// </summary>
    public void RefreshStatus()
    {
        var userAgent = Global.UserAgent;
        if (!ReferenceEquals(userAgent, _userAgent))
        {
            // The handler is detached from the old agent before the field is overwritten;
            // otherwise the old agent would still call this model.
            Unsubscribe();
            _userAgent = userAgent;
            if (_userAgent != null)
            {
                _userAgent.ServerStatusChanged += UserAgent_ServerStatusChanged;
            }
        }

        // A missing agent, or an agent that returns no status, is shown as ServerStatus.NONE.
        Show(_userAgent?.GetServerStatus() ?? ServerStatus.NONE);
    }

    /// <summary>
    /// Because this hides the base method with new, it runs only when called through a
    /// ConnectionStatusViewModel reference; a call through ViewModelBase runs only base Dispose.
    /// </summary>
    public new void Dispose()
    {
        Unsubscribe();
        base.Dispose();
    }

    private void UserAgent_ServerStatusChanged(object sender, ServerStatusChangedEventArgs e)
    {
        // Show runs through the dispatcher, so the property change is raised on the UI thread
        // whatever thread raises the event.
        Application.Current.Dispatcher.Dispatch(() => Show(e.ServerStatus ?? ServerStatus.NONE));
    }

    private void Show(ServerStatus status)
    {
        int icon;
        // Example: Connecting on the main view gives 2 + 10 = 12; any other state than Connected
        // or Connecting gives 1, or 11 on the main view.
        switch (status.SessionServerConnectionStatus)
        {
            case SessionServerConnectionStatus.Connected:
                icon = 0;
                break;
            case SessionServerConnectionStatus.Connecting:
                icon = 2;
                break;
            default:
                icon = 1;
                break;
        }

        ConnectionIconStatus = _onMainView ? icon + 10 : icon;
        OnPropertyChanged(nameof(ConnectionIconStatus));
    }

    private void Unsubscribe()
    {
        if (_userAgent != null)
        {
            _userAgent.ServerStatusChanged -= UserAgent_ServerStatusChanged;
        }
    }
}
