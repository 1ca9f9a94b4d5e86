/*
 * Playback states of a video control; NotReady, value zero, is the default.
 */
namespace Galrinor.Controls.Maui;
public enum VideoStatus
{
    NotReady,
    Playing,
    Paused,
}
