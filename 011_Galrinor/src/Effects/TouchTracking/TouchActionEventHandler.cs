/*
 * Handler signature for touch-tracking events; the args describe each touch action.
 */
namespace Galrinor.Effects.TouchTracking;
public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
