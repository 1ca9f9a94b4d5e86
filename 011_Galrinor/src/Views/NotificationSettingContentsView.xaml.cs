/*
 * Shows the missed-call notification settings and creates its own view model. It hands the
 * alert-time picker to that model and returns focus to the picker's button when the picker loses
 * focus. OnKeyEvent takes Up or Down only while the picker is focused.
 */
using Galrinor.Controls;
using Galrinor.Shared;

namespace Galrinor.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NotificationSettingContentsView : ContentViewBase, IFocusController, IKeyEventHandler
{
    public NotificationSettingContentsViewModel ViewModel => BindingContext as NotificationSettingContentsViewModel;

    public NotificationSettingContentsView()
    {
        InitializeComponent();
        // This must come before the next line, because ViewModel casts BindingContext and would be
        // null otherwise.
        BindingContext = new NotificationSettingContentsViewModel();

        // ViewModelのメソッドから設定画面を再フォーカスするためComboBoxのIndexだけ参照インスタンスをセット
        ViewModel.PkrMissedCallAlertTimer = pkrMissedCallAlertTime;
        pkrMissedCallAlertTime.Unfocused += PkrMissedCallAlertTime_Unfocused;
    }

    public View[] GetFocasables()
    {
        return [btnMissedCallSound, btnMissedCallVivration, btnMissedCallAlertTimer, btnMissedCallBack];
    }

    private void PkrMissedCallAlertTime_Unfocused(object sender, FocusEventArgs e)
    {
        // Focus goes back to the picker's own button, so navigation continues from there.
        btnMissedCallAlertTimer.Focus();
    }

    public bool OnKeyEvent(string keyEvent)
    {
        switch (keyEvent)
        {
            case "UpKeyDown":
                if (pkrMissedCallAlertTime.IsFocused)
                {
                    btnMissedCallAlertTimer.Focus();
                    return true;
                }
                break;
            case "DownKeyDown":
                if (pkrMissedCallAlertTime.IsFocused)
                {
                    btnMissedCallAlertTimer.Focus();
                    return true;
                }
                break;
        }

        // False leaves every other key unhandled, including Up and Down when the picker is not
        // focused.
        return false;
    }
}
