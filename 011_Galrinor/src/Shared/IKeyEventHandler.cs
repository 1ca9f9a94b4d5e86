/*
 * String-keyed form of IKeyEventHandlerV2, which takes a KeyEvent instead.
 */
namespace Galrinor.Shared;

public interface IKeyEventHandler
{
    bool OnKeyEvent(string keyEvent);
}
