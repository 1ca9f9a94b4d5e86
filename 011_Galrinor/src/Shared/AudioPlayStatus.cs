/*
 * Audio playback states; Stopped and Paused equal Stop and Pause.
 */
namespace Galrinor.Shared;

public enum AudioPlayStatus
{
    Stop,
    Playing,
    Pause,
    Stopped = Stop,
    Paused = Pause,
}
