/*
 * Shows a progress overlay, optionally with a message, and dismisses it.
 */
namespace Galrinor.Shared.ViewHelpers;

public interface IHUDProvider
{
    void ShowProgress();

    void ShowProgress(string message);

    void Dismiss();
}
