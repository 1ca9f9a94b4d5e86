using System.Diagnostics.CodeAnalysis;

namespace Galrinor.Shared;

/// <summary>
/// 各音声の再生モード
/// </summary>
public enum PlayMode
{
    /// <summary>
    /// 再生していない状態
    /// </summary>
    None = 0,
    /// <summary>
    /// 緊急音声
    /// </summary>
    Emergency,
    /// <summary>
    /// 案内音声
    /// </summary>
    Announce,
    /// <summary>
    /// 応答なし情報
    /// </summary>
    MissedCall = 3,
    /// <summary>
    /// その他
    /// </summary>
    [SuppressMessage("Naming Rules", "SA1201:Elements should appear in the correct order", Justification = "switch(type)文でデフォルトを9とする為、最後に定義")]
    Other = 9

}

/// <summary>
/// 音声信号の種類
/// </summary>
public enum SignalType
{
    /// <summary>
    /// 通信可能音
    /// </summary>
    Sig01,
    /// <summary>
    /// 他ユーザー話中
    /// </summary>
    Sig02,
    /// <summary>
    /// 送話不可・送話終了
    /// </summary>
    Sig06,
    /// <summary>
    /// 緊急通話サイレン音
    /// </summary>
    Emergency,
    /// <summary>
    /// An announce (wav) the main screen plays.
    /// </summary>
    Error,
}

/// <summary>
/// 信号音再生インターフェース
/// </summary>
public interface ISignalPlayer
{
    /// <summary>
    /// 再生中のモード
    /// </summary>
    PlayMode CurrentPlaying { get; }

    /// <summary>
    /// 信号音をロードする
    /// </summary>
    /// <param name="type">SignalType</param>
    /// <param name="filePathForAnnounce">filepath</param>
    void Load(SignalType type, string? filePathForAnnounce=null);

    /// <summary>
    /// 再生を開始する
    /// </summary>
    void Play();

    /// <summary>
    /// アンロードする
    /// </summary>
    void UnLoad();
}
