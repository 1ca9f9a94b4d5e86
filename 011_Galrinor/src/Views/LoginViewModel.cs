/*
 * View model for a login form that exposes localized labels, two bound text fields, and a command
 * that validates them and calls Login on the injected account. Every failure ends in a toast: an
 * empty account ID, an empty password, a false result or an exception. A successful login does
 * nothing further here.
 */
using System.Windows.Input;
using Galrinor.Shared;
using Galrinor.Shared.Data.WebServices;

namespace Galrinor.Views;

public class LoginViewModel : ViewModelBase
{
    /// <summary>
    /// Nullable, but the constructor assigns it, and the command dereferences it with the !
    /// operator.
    /// </summary>
    private IMcAccount? _mcaccount;

    public LoginViewModel(IMcAccount mcaccount)
    {
        // Building commands before storing the account works because the lambda reads the field
        // only when it runs.
        SetupCommands();
        _mcaccount = mcaccount;
    }

    public string Title
    {
        get
        {
            return Shared.Resx.AppResources.LoginPage_Btn;
        }
    }

    public string LabelAccountId
    {
        get
        {
            return Shared.Resx.AppResources.LicensePage_Label_AccountId;
        }
    }

    public string LabelPassword
    {
        get
        {
            return Shared.Resx.AppResources.LicensePage_Label_Password;
        }
    }


    public ICommand? ConsumeLicenseCommand { get; protected set; }

    /// <summary>
    /// These start as null despite the non-nullable type, and the IsNullOrEmpty checks below catch
    /// that until the view binds values.
    /// </summary>
    public string AccountId { get; set; } = null!;
    public string Password { get; set; } = null!;

    private void SetupCommands()
    {
        // The key parameter is ignored, and the checks run in order, so only the first failure
        // shows a toast.
        ConsumeLicenseCommand = new Command<string>(key =>
        {
            if (string.IsNullOrEmpty(AccountId))
            {
                DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance).ShowToast(Shared.Resx.AppResources.LicensePage_AccountId_Error, false);
                return;
            }
            if (string.IsNullOrEmpty(Password))
            {
                DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance).ShowToast(Shared.Resx.AppResources.LicensePage_Password_Error, false);
                return;
            }
            try
            {
                var success = _mcaccount!.Login(AccountId, Password);
                if (!success)
                {
                    DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance).ShowToast(Shared.Resx.AppResources.LoginPage_Login_Error, false);
                    return;
                }
            }
            catch (Exception ex)
            {
                // The exception text is shown to the user as is.
                DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance).ShowToast(ex.Message, false);
                return;
            }
        });
    }
}
