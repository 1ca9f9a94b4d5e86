/*
 * Abstract base for a chat client that keeps its settings, copies the display-name converters into
 * GlobalSettings, and passes the API base URI and app data folder to WorkspaceFactory. Subclasses
 * supply the platform parts: the data folder path, file transfer objects and the subscriber.
 * Initialize must run before Start, because Start reads the stored settings. Start creates and
 * logs in one workspace. StartBackground then keeps retrying setup and checking sockets for every
 * workspace the factory holds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Plugin.XamarinUtil.Logging;


namespace Plugin.Chat
{
    public abstract class ChatBase : IChat
    {
        #region インスタンス化

        /// <summary>
        /// Only Initialize sets this, so calling Start first dereferences null and throws
        /// NullReferenceException.
        /// </summary>
        private ChatSettings _chatSettings;

        public abstract IFileUploader CreateFileUploader(string channelId, string filePath, string workspaceId);

        public abstract IFileDownloader CreateFileDownloader(string workspaceId);

        public abstract string GetChatAppDataFolderPath();

        protected abstract IChatSubscriber CreateChatSubscriber();

        protected string ApiBaseUri
        {
            get; private set;
        }

        #endregion

        #region 初期化

        public void Initialize(string apiBaseUri)
        {
            this.Initialize(apiBaseUri, null);
        }

        /// <summary>
        /// 初期化処理（サーバに接続する前に最初にしたい処理を行う）
        /// </summary>
        public void Initialize(string apiBaseUri, ChatSettings opt)
        {
            // A null opt becomes default settings, and an empty AppDataDir is filled from the
            // platform folder path.
            if (opt == null) opt = new ChatSettings(null, null);
            if (string.IsNullOrEmpty(opt.AppDataDir))
            {
                opt.AppDataDir = GetChatAppDataFolderPath();
            }
            _chatSettings = opt;
            // These are assigned through the type name, so they are shared by all instances, and
            // the latest Initialize call overwrites them.
            GlobalSettings.ChannelDiaplayNameConverter = opt.ChannelDiaplayNameConverter;
            GlobalSettings.UserDiaplayNameConverter = opt.UserDiaplayNameConverter;
            this.ApiBaseUri = apiBaseUri;
            WorkspaceFactory.Initialize(apiBaseUri, opt.AppDataDir);
        }

        /// <summary>
        /// 自動リトライ・再接続処理を開始する
        /// </summary>
        public async Task StartBackground(CancellationToken token)
        {
            // Intervals are in milliseconds, as Task.Delay expects: 30000 is 30 seconds.
            int successInterval = 30000;
            int failCount = 0;
            int interval = successInterval;
            await Task.Run(async () =>
            {
                try
                {
                    // The first check waits one second, and a cancel during that wait returns
                    // before the loop starts.
                    await Task.Delay(1000, token);
                }
                catch (TaskCanceledException) { return; }

                while (true)
                {
                    // キャンセル要求が来ているか、チェックする（来ていたら例外 OperationCanceledException を投げて処理を終える）
                    token.ThrowIfCancellationRequested();

                    var WSArray = WorkspaceFactory.GetAllInstance();

                    bool existFail = false;

                    foreach (var ws in WSArray)
                    {
                        try
                        {
                            if (!ws.Initialized)
                            {
                                // Workspace初期化（起動直後に行われなかった場合に備えた動作）
                                ws.Initialize();
                            }

                            // ソケット接続確認
                            await ws.CheckWebSocketConnectionAsync();

                            // A workspace that is still uninitialized after the socket check
                            // counts as failed even though nothing was thrown.
                            if (!ws.Initialized) existFail = true;
                        }
                        catch (Exception e)
                        {
                            // Errors are caught per workspace, so one bad workspace does not stop
                            // the others from being checked this round.
                            EventLogger.LogError("ChatXamarinSDK", "Workspaceのリカバリでエラーが発生。", e, false);
                            existFail = true;
                        }
                    }

                    // failCount counts consecutive rounds with any failure and resets after a
                    // fully clean round; for example, the 11th failing round in a row waits 300000
                    // ms.
                    if (existFail) failCount++; else failCount = 0;
                    try
                    {
                        // 成功時と10回までの失敗時は30秒ごとにチェック、10回を超えて失敗したら以後5分ごとにチェック
                        if (failCount == 0)
                            interval = successInterval; // 成功直後は30秒後に再チェック
                        else if (failCount <= 10)
                            interval = 30000; // 30秒後に再リトライ
                        else
                            interval = 300000; // 5分後に再リトライ

                        // A cancel during this wait breaks the loop, so the task ends normally
                        // instead of faulting.
                        await Task.Delay(interval, token);
                    }
                    catch (TaskCanceledException) { break; }
                }
            }, token).ConfigureAwait(false);
        }


        /// <summary>
        /// 指定した認証に基づいて、WebSocket や HttpClient の 再接続と、それ切断した際の再接続を必要に応じて自動実行するモジュールを設置する
        /// </summary>
        public IWorkspace Start(IChatTeamAuth teamAuth, string chatUserId)
        {
            // The subscriber and downloader creators are passed as method groups, so the factory
            // calls the subclass overrides itself.
            var ws = WorkspaceFactory.Create(teamAuth, chatUserId, CreateChatSubscriber, CreateFileDownloader, _chatSettings.DefaultProfileImage);
            try
            {
                // A login error is logged, not rethrown, so the caller may get an uninitialized
                // workspace that the background loop will retry.
                ws.Initialize();
            }
            catch (Exception e)
            {
                EventLogger.LogError("ChatXamarinSDK", "Workspaceへのログインでエラーが発生。", e, false);
            }
            return ws;
        }

        // 指定したWorkspaceIdに基づいて作成したWorkspaceを取得する
        public IWorkspace GetWorkspace(string workspaceId)
        {
            // Lookup is left entirely to the factory, so an unknown id gets whatever GetInstance
            // returns.
            var ws = WorkspaceFactory.GetInstance(workspaceId);
            return ws;
        }
        #endregion



    }
}
