/*
 * Alert results: the button pressed, and for the text alert also the entered text.
 */
namespace Galrinor;

public class EntryAlertOKCancelResult
{
    public PressedButton PressedButtonType { get; set; }
}

public class EntryAlertTextResult
{
    public PressedButton PressedButtonType { get; set; }

    public string Text { get; set; }
}
