/*
 * Starts and stops a ringtone; no sound or volume is passed.
 */
namespace Galrinor.Shared;

public interface IRingtoneService
{
    void Play();
    void Stop();
}
