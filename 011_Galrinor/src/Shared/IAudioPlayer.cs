namespace Galrinor.Shared;

/// <summary>
/// 音声ファイル再生インターフェース
/// </summary>
public interface IAudioPlayer
{
    /// <summary>
    /// ファイル名
    /// </summary>
    string FilePath { get; }

    /// <summary>
    /// 再生進捗
    /// </summary>
    float Progress { get; }

    /// <summary>
    /// 再生状態
    /// </summary>
    AudioPlayStatus Status { get; }

    /// <summary>
    /// ファイルを指定して再生を開始する
    /// </summary>
    /// <param name="filePath">ファイルパス</param>
    /// <param name="isPlaySilentMode">サイレントモード時に再生するかの有り無し</param>
    void Play(string filePath, bool isPlaySilentMode);

    /// <summary>
    /// 再生を開始する
    /// </summary>
    void Play();

    /// <summary>
    /// 再生を一時停止する
    /// </summary>
    void Pause();

    /// <summary>
    /// 再生を停止する
    /// </summary>
    void Stop();

    /// <summary>
    /// 再生終了時アクション
    /// </summary>
    Action? OnFinishedPlaying { get; set; }
}
