/*
 * Player for one talk-log file; CurrentTime is settable, while Duration is read-only.
 */
namespace Galrinor.Shared;
public interface ITalkLogPlayer
{
    void Dispose();
    void Load(string filePath);
    void Play();
    void Pause();
    void Stop();
    double CurrentTime { get; set; }
    double Duration { get; }
    bool IsPlaying { get; }
}
