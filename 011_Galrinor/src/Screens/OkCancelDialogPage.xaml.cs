/*
 * Hosts a modal OK/Cancel dialog that shows an optional message and an optional content view, and
 * reports the pressed button through an async callback. The OK path runs optional validation and
 * an optional async pre-check before disposing the content, invoking the callback and closing. The
 * Cancel path closes first and calls the callback afterwards. Focus and hardware key events go to
 * the content first, and the page then moves between its two buttons.
 */
using Galrinor.Shared;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Views;

namespace Galrinor.Screens;

public partial class OkCancelDialogPage : ContentPageBase, IFocusController, IKeyEventHandler
{
    /// <summary>
    /// The content placed below the message. It is disposed on OK or Cancel when it implements
    /// IDisposable, and it is also the object handed back to the callback.
    /// </summary>
    ContentViewBase _content;
    Func<OkCancelDialogPageResult, Task> _callback;
    Func<ContentViewBase, bool> _validate;
    Func<Task<bool>> _onOk;
    bool _isSelectMode = false;
    bool _isOnOkNotClose = false;
    public OkCancelDialogPage(string title, string message, ContentViewBase content, Func<OkCancelDialogPageResult, Task> callback
        , Func<ContentViewBase, bool> validate = null
        , Func<Task<bool>> onOk = null
        , bool isSelectMode = false
        , bool isOnOkNotClose = false)
    {
        InitializeComponent();

        this._content = content;
        this._callback = callback;
        this._validate = validate;
        this._onOk = onOk;
        this._isSelectMode = isSelectMode;
        this._isOnOkNotClose = isOnOkNotClose;

        // The message label is added before the content, so it appears above it in the contents
        // layout.
        this.BindingContext = new OkCancelDialogPageViewModel(title, content, callback);
        if (!string.IsNullOrEmpty(message))
        {
            contents.Children.Add(new Label { Text = message });
        }

        if (content != null)
        {
            contents.Children.Add(content);
            content.VerticalOptions = LayoutOptions.FillAndExpand;
            contents.VerticalOptions = LayoutOptions.FillAndExpand;

            // Content whose view model implements IOkCancelDialogResource gets direct references
            // to both buttons, keyed by their field names. It is then notified once so it can set
            // their initial state.
            if (_content.BindingContext is IOkCancelDialogResource)
            {
                var i = (IOkCancelDialogResource)_content.BindingContext;
                i.OkCancelDialogResource = new Dictionary<string, object>
                {
                    { nameof(btnAccept), btnAccept },
                    { nameof(btnCancel), btnCancel }
                };
                i.OkCancelDialog_InitialChange();
            }
        }

        if (_isSelectMode)
        {
            btnAccept.Text = AppResources.Btn_Select;
        }

        btnAccept.Clicked += (sender, e) =>
        {
            Ok();
        };
        btnCancel.Clicked += (sender, e) =>
        {
            Cancel();
        };
    }

    /// <summary>
    /// Each gate that fails leaves the dialog open: validation returning false, onOk returning
    /// false or throwing, and the callback throwing. The content is disposed before the callback
    /// receives it.
    /// </summary>
    async void Ok()
    {
        if (_validate != null)
        {
            if (!_validate(_content))
                return;
        }

        if (_onOk != null)
        {
            try
            {
                bool success = await _onOk();
                if (!success)
                {
                    return;
                }
            }
            catch (Exception e)
            {
                var ex = e;
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "OkCancelDialogPage.Ok() onOK Failed.", ex);
                return;
            }
        }

        if (_content is IDisposable)
        {
            ((IDisposable)_content).Dispose();
        }

        if (_callback != null)
        {
            try
            {
                await _callback(new OkCancelDialogPageResult(OkCancelDialogPagePressedButton.Ok, _content));
            }
            catch (Exception e)
            {
                var ex = e;
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "OkCancelDialogPage.Ok() callback Failed.", ex);
                return;
            }
        }

        // With isOnOkNotClose set, the dialog stays open after a successful OK, even though the
        // content was already disposed.
        if (_isOnOkNotClose)
        {
            return;
        }

        Close();
    }

    async void Cancel()
    {
        if (_content is IDisposable)
        {
            ((IDisposable)_content).Dispose();
        }

        // Close only queues the pop on the dispatcher and returns at once. The callback below
        // therefore runs while the page may still be on screen.
        Close();

        if (_callback != null)
        {
            try
            {
                await _callback(new OkCancelDialogPageResult(OkCancelDialogPagePressedButton.Cancel, _content));
            }
            catch (Exception e)
            {
                var ex = e;
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "OkCancelDialogPage.Cancel() callback Failed.", ex);
                return;
            }
        }
    }


    /// <summary>
    /// Pops the topmost modal page of the main page's navigation rather than referring to this page
    /// directly. Failures are logged and not rethrown.
    /// </summary>
    void Close()
    {
        Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
        {
            try
            {
                await Application.Current.MainPage.Navigation.SafePopModalAsync();
            }
            catch (Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "OkCancelDialogPage.Close() SafePopModalAsync Failed.", ex);
            }
        });
    }



    /// <summary>
    /// Returns the Cancel button, then the Accept button, then whatever the first focus-controlling
    /// child reports.
    /// </summary>
    public View[] GetFocasables()
    {
        List<View> listFocusable = new List<View>();
        listFocusable.Add(this.btnCancel);
        listFocusable.Add(this.btnAccept);
        listFocusable.AddRange(GetChildFocasables());

        return listFocusable.ToArray();
    }

    private View[] GetChildFocasables()
    {
        // The first child of contents that is a focus controller is checked, so a message Label
        // shown before the content is skipped.
        var child = this.contents.Children.FirstOrDefault(c => c is IFocusController);
        if (child != null && child is IFocusController)
        {
            var fc = child as IFocusController;
            return fc.GetFocasables();
        }

        // Returns an empty array when no child is a focus controller, so callers never receive
        // null.
        return new View[] { };
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        var deviceInfo = DependencyService.Get<Galrinor.Shared.Devices.IDeviceInfo>();
        // IM560単独のパターンは、製品としてありえないので考慮しない。
        if (deviceInfo.Model == Galrinor.Shared.Devices.Models.IM560)
        {
            // For these two content types on IM560, the method returns before setting initial
            // focus.
            if (_content is DisplayNameSettingContentView || _content is GalrinorNoSettingContentView)
            {
                return;
            }
        }

        // IM510、IM560+IM510 どちらも
        var list = GetChildFocasables();
        // Only the content's own focusables are considered, so the buttons are not given initial
        // focus.
        var first = list.FirstOrDefault();
        if (first != null)
        {
            first.Focus();
        }

        // This content view is given the page's lifecycle events explicitly, both here and in
        // OnDisappearing.
        if (_content is PttButtonSettingContentView)
        {
            (_content as PttButtonSettingContentView).OnAppearing();
        }
    }


    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        if (_content is PttButtonSettingContentView)
        {
            (_content as PttButtonSettingContentView).OnDisappearing();
        }
    }

    public bool OnKeyEvent(string keyEvent)
    {
        bool result = false;

        // The content gets the first chance at every key. When it consumes a key, both buttons
        // lose focus so the highlight stays inside the content.
        if (_content != null && _content is IKeyEventHandler)
        {
            result = (_content as IKeyEventHandler).OnKeyEvent(keyEvent);
            if (result)
            {
                if (btnAccept.IsFocused)
                {
                    btnAccept.Unfocus();
                }
                if (btnCancel.IsFocused)
                {
                    btnCancel.Unfocus();
                }
                return true;
            }

            // Up moves focus to Accept only when neither button is focused. This branch is reached
            // only when the content handles keys but did not consume Up.
            if (keyEvent == "UpKeyDown")
            {
                if (!btnAccept.IsFocused && !btnCancel.IsFocused)
                {
                    btnAccept.Focus();
                    return true;
                }
            }
        }

        // Left and Right are always reported as handled, even when the target button is already
        // focused. For example, Left with Cancel focused returns true and changes nothing.
        if (keyEvent == "LeftKeyDown")
        {
            if (!btnCancel.IsFocused)
            {
                btnCancel.Focus();
            }
            return true;
        }
        if (keyEvent == "RightKeyDown")
        {
            if (!btnAccept.IsFocused)
            {
                btnAccept.Focus();
            }
            return true;
        }
        // Center activates whichever button has focus. With neither focused, the key falls through
        // and false is returned.
        if (keyEvent == "CenterKeyDown")
        {
            if (btnAccept.IsFocused)
            {
                this.Ok();
                return true;
            }
            if (btnCancel.IsFocused)
            {
                this.Cancel();
                return true;
            }
        }

        return false;
    }
}
