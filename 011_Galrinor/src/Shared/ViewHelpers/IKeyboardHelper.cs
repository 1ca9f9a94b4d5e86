/*
 * Hides the soft keyboard; unlike IApplicationService.HideKeyboard, it takes no entry.
 */
namespace Galrinor.Shared.ViewHelpers;

public interface IKeyboardHelper
{
    void HideKeyboard();
}
