/*
 * Runs a repeated call test against one peer on a background task. Each cycle waits CallTimeSpan,
 * places a call through the user agent, polls about five seconds for the talking state, turns the
 * microphone on, holds the call for SpeakTime and then ends it. Call and hang-up failures are
 * appended to a log that GetLogs returns. Stop ends the loop by cancelling the token that Start
 * created.
 */
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil.Logging;

namespace Plugin.Galrinor.UserAgents;

public class AgingTestRunner
{
    /// <summary>
    /// Created on the first GetInstance call and reused afterwards.
    /// </summary>
    private static AgingTestRunner _instance;
    
    public static AgingTestRunner GetInstance()
    {
        _instance ??= new AgingTestRunner();
        return _instance;
    }
    
    /// <summary>
    /// ＵＡ
    /// </summary>
    public IUserAgent UserAgent { get; set; }

    /// <summary>
    /// 電話をかける相手。Zip Extentionで簡単に取得できる。
    /// </summary>
    public Peer Peer { get; set; }
    
    /// <summary>
    /// 次の通話までの時間。
    /// </summary>
    public TimeSpan CallTimeSpan { get; set; } = TimeSpan.FromSeconds(600);
    
    /// <summary>
    /// 通話時間。
    /// </summary>
    public TimeSpan SpeakTime { get; set; } = TimeSpan.FromSeconds(30);
    
    /// <summary>
    /// 動作中か。
    /// </summary>
    public bool IsRunning { get; private set; }

    private List<string> _logs = [];
    private CancellationTokenSource _cts;
    
    /// <summary>
    /// 開始
    /// </summary>
    public void Start()
    {
        if (IsRunning) throw new InvalidOperationException("既に開始されています。");
        if (UserAgent == null) throw new InvalidOperationException("UserAgent Is Null");
        // Longer speak times are refused: 180 seconds passes, 181 seconds throws.
        if (SpeakTime > TimeSpan.FromMinutes(3)) throw new InvalidOperationException("SpeakTimeの最大値は３分です。");
        _cts = new CancellationTokenSource();
        // Each run starts with an empty log, so GetLogs reports only the current run.
        _logs.Clear();
        IsRunning = true;
        // Loop only queues the background task, so Start returns before any call is made.
        Loop(_cts.Token);
    }

    /// <summary>
    /// 停止
    /// </summary>
    public void Stop()
    {
        IsRunning = false;
        if (_cts != null)
        {
            _cts.Token.ThrowIfCancellationRequested();
            _cts.Cancel();
        }
        // Dropping the source lets a later Start create a fresh one.
        _cts = null;
    }

    /// <summary>
    /// ログ取得
    /// </summary>
    public IEnumerable<string> GetLogs()
    {
        // Returns a copy, so the caller does not see entries added later.
        return _logs.ToArray();
    }
    
    private void Loop(CancellationToken token)
    {
        // Settings are captured here, so changing them while running has no effect until the next
        // Start.
        var ua = UserAgent;
        var callTimeSpan = CallTimeSpan;
        var speakTime = SpeakTime;
        var peer = Peer;
        Task.Run(async () =>
        {
            try
            {
                while (true)
                {
                    token.ThrowIfCancellationRequested();
                    await Task.Delay(callTimeSpan, token);
                    token.ThrowIfCancellationRequested();
                    try
                    {
                        ua.Call(peer);
                    }
                    catch (Exception ex)
                    {
                        _logs.Add("NG:接続エラー。" + ex.Message + Environment.NewLine + ex.StackTrace);
                        // A failed call skips the status wait and goes straight back to waiting
                        // CallTimeSpan.
                        continue;
                    }
                    token.ThrowIfCancellationRequested();
                    var start = DateTime.Now;
                    while (true)
                    {
                        if(ua.TalkStatus == GalrinorTalkStatus.Talking)break;
                        Task.Delay(1000).Wait();
                        // The status is checked once a second, so the timeout is logged after
                        // about five or six seconds without Talking.
                        if (DateTime.Now - start > TimeSpan.FromSeconds(5))
                        {
                            _logs.Add("NG:接続タイムアウト");
                            break;
                        }
                    }
                    // After a timeout the microphone and hang-up are skipped and the next cycle
                    // begins.
                    if (ua.TalkStatus == GalrinorTalkStatus.Talking)
                    {
                        token.ThrowIfCancellationRequested();
                        ua.MicrophoneOn = true;
                        token.ThrowIfCancellationRequested();
                        await Task.Delay(speakTime,token);
                        try
                        {
                            ua.EndTalk(false);
                        }
                        catch(Exception ex)
                        {
                            _logs.Add("NG:切断エラー。" + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Any other error is reported to the event logger and also ends the loop.
                EventLogger.LogError("GalrinorXamarinSDK", "AgintTestRunner.Loop Failed.", e, false);
            }
        }, token);
    }
}
