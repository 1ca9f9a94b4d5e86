/*
 * Carries which button closed an OK/Cancel dialog plus its content view; callbacks cast
 * ContentView to the concrete view to read the user's input.
 */
namespace Galrinor.Shared
{
    public class OkCancelDialogPageResult
    {
        public OkCancelDialogPageResult(
            OkCancelDialogPagePressedButton pressedButtonType, ContentViewBase contentView)
        {
            this.PressedButtonType = pressedButtonType;
            this.ContentView = contentView;
        }

        /// <summary>
        /// Private setters make the result read-only once built.
        /// </summary>
        public OkCancelDialogPagePressedButton PressedButtonType { get; private set; }
        public ContentViewBase ContentView { get; private set; }
    }
}
