/*
 * Phases of one touch; Entered, value zero, is the default.
 */
namespace Galrinor.Effects.TouchTracking;
public enum TouchActionType
{
    Entered,
    Pressed,
    Moved,
    Released,
    Exited,
    Cancelled
}
