/*
 * Dialogs and toasts for screens; each dialog method is asynchronous and yields an
 * EntryAlertOKCancelResult or an EntryAlertTextResult.
 */
namespace Galrinor;

public interface IEntryAlertService
{
    Task<EntryAlertOKCancelResult> ShowOKCancelDialog(string title, string message, string accepte, string cancel);

    /// <summary>
    /// Same as the four-argument form, but also takes a CancellationToken for the wait.
    /// </summary>
    Task<EntryAlertOKCancelResult> ShowOKCancelDialog(string title, string message, string accepte, string cancel, CancellationToken ct);

    Task<EntryAlertOKCancelResult> ShowOKCancelDialog2(string message, string accepte, string cancel);

    Task<EntryAlertOKCancelResult> ShowOKCancelTitleDialog(string title, string message, string accepte, string cancel);

    /// <summary>
    /// Only this method and one ShowOKCancelDialog overload take a CancellationToken.
    /// </summary>
    Task<EntryAlertOKCancelResult> ShowCancelDialog(string message, string cancel, CancellationToken ct);

    /// <summary>
    /// Callers that omit the optional arguments get a plain, non-password, multi-line entry with
    /// empty default text.
    /// </summary>
    Task<EntryAlertTextResult> ShowTextDialog(string title, string message, string accepte, string cancel, bool isPassword = false, string defaultText = "", bool isMultiLine = true);

    /// <summary>
    /// Takes a digit count in place of a title and cancel label.
    /// </summary>
    Task<EntryAlertTextResult> ShowTextDialog2(string message, string accepte, int digit);

    Task<EntryAlertTextResult> ShowTextDialog3(string message, string ok, string cancel, string defaultText = "", string textHint = "");

    /// <summary>
    /// The one-argument overload below passes false for isSmapho.
    /// </summary>
    void ShowToast(string message, bool isSmapho);

    /// <summary>
    /// The handset screens' form: a toast in the device's own layout.
    /// </summary>
    void ShowToast(string message) => ShowToast(message, false);

    /// <summary>
    /// showProgress is true when omitted.
    /// </summary>
    Task WaitTaskAny(Task task1, Task task2, bool showProgress = true);

    Task<EntryAlertOKCancelResult> ShowOKDialog(string title, string message, string accepte);
}
