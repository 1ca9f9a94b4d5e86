/*
 * Ships event log entries to an AWS Kinesis Firehose stream as newline-delimited JSON, using
 * Cognito credentials built from the current account's id token. Write queues its work on a pool
 * task behind a static semaphore. While no token is available, entries wait in _pendingLogs. The
 * Firehose client is rebuilt whenever the token differs from the last one used. Buffered and new
 * entries are then filtered, packed into records and sent in batches by WriteToFirehoseAsync, and
 * send failures are only written to the console.
 */
using Amazon.CognitoIdentity;
using Amazon.KinesisFirehose;
using Amazon.KinesisFirehose.Model;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.MultiProfileSim;

namespace Galrinor.Shared.Logging
{
    /// <summary>
    /// AWS Firehose ロガー
    /// </summary>
    public class FirehoseEventLogAdapter : IEventLogAdapter
    {
        /// <summary>
        /// アダプター経由のログ出力を行うロガーを生成する
        /// </summary>
        public IEventLogger NewLogger()
        {
            return new FirehoseEventLogger();
        }
    }

    /// <summary>
    /// AWS Firehose ロガー
    /// </summary>
    internal class FirehoseEventLogger : IEventLogger
    {
        // 未送信ログ最大件数
        const int _PENDING_LOG_MAX = 1000;

        // バッチ内最大件数 = Firehose制約値:500件
        const int _FIREHOSE_BATCH_MAX_RECORDS = 400;

        const int _FIREHOSE_BATCH_MAX_SIZE = 3999000;   // < 4MB

        const int _FIREHOSE_RECORD_MAX_SIZE = 999000;   // < 1MB

        /// <summary>
        /// Buffer size for each StreamWriter created over a record's MemoryStream.
        /// </summary>
        const int _WRITE_BUF_SIZE = 4096;

        /// <summary>
        /// Rebuilt only when it is null or the token has changed, so one client serves every batch
        /// sent with the same token.
        /// </summary>
        private AmazonKinesisFirehoseClient _firehose;
        /// <summary>
        /// The token the current client was built with, compared on each Write.
        /// </summary>
        private string _idToken;
        /// <summary>
        /// Kept only so the previous credentials can be disposed when a new token replaces them.
        /// </summary>
        private CognitoAWSCredentials _credentials;
        /// <summary>
        /// Guards _pendingLogs. These fields belong to each instance, while the semaphore is shared
        /// across instances.
        /// </summary>
        private object _sync = new object();
        private List<EventLog> _pendingLogs = new List<EventLog>();

        //大事なログが一時的にデバイスに保存され、
        //それが一斉送信されて大量に送信されるのを防ぐためのSemaphoreSlim
        private static SemaphoreSlim _loggerSemaphoreSlim = new SemaphoreSlim(1, 1);

        public void Write(EventLog[] eventLogs)
        {
            Task.Run(async () =>
            {
                await _loggerSemaphoreSlim.WaitAsync();
                try
                {
                    // Per-level counts for the console. A null Level throws here and ends this
                    // batch's task, and the finally still releases the gate.
                    Console.WriteLine($"FirehoseEventLogger ログ件数 = {eventLogs.Length} trace = {eventLogs.Count(p => p.Level.ToLower() == "trace")}"
                        + $" debug = {eventLogs.Count(p => p.Level.ToLower() == "debug")}"
                        + $" info = {eventLogs.Count(p => p.Level.ToLower() == "info")}"
                        + $" warn = {eventLogs.Count(p => p.Level.ToLower() == "warn")}"
                        + $" error = {eventLogs.Count(p => p.Level.ToLower() == "error")}");

                    string idToken = null;
                    try
                    {
                        // A missing account yields null, and so does a thrown exception, so both
                        // cases take the buffering path below.
                        idToken = Global.McAccount?.GetToken();
                    }
                    catch (Exception e)
                    {
                        // トークンが取得できず送信できないのでバッファリングしておき次回送信に回す
                        Console.Error.WriteLine("[ERROR]" + e.Message);
                    }

                    if (idToken == null)
                    {
                        // トークンが取れていないのでバッファリングして送信できるまで待つ
                        lock (_sync)
                        {
                            // オーバーフロー防止のため最大件数を超えていたらバッファをクリアする
                            if (_pendingLogs.Count > _PENDING_LOG_MAX)
                            {
                                // The check runs before adding, so the buffer can grow past 1000.
                                // With 999 pending and 50 new entries it holds 1049, and the next
                                // buffering call clears it before adding.
                                _pendingLogs.Clear();
                            }
                            _pendingLogs.AddRange(eventLogs);
                        }
                        return;
                    }


                    // アクセストークンが変わっていれば送信対象のトークンが変わったということ
                    // 送信対象トークンが変わったので、新しいトークンで送信クライアント生成
                    if (_firehose == null
                        || (_idToken != idToken))
                    {
                        try
                        {
                            // Reached only with a non-null token, so only an empty token returns
                            // here. Nothing is buffered in that case, and this call's entries are
                            // not kept.
                            if (string.IsNullOrEmpty(idToken))
                            {
                                // 処理をスキップ
                                return;
                            }
                            // If building the credentials or the client throws, the catch returns:
                            // this call's entries are dropped, while _pendingLogs is left as it
                            // was.
                            var credentials = new CognitoAWSCredentials(AppConfiguration.AwsCognitoIdentityPoolId, AppConfiguration.AwsCognitoRegion);
                            credentials.AddLogin($"cognito-idp.{AppConfiguration.AwsCognitoRegion.SystemName}.amazonaws.com/{AppConfiguration.AwsCognitoUserPoolId}",
                                idToken);

                            _firehose = new AmazonKinesisFirehoseClient(credentials, AppConfiguration.AwsFirehoseRegion);
                            _idToken = idToken;

                            // 古いのを破棄
                            if (_credentials != null)
                            {
                                // The old credentials are disposed only after the new client and
                                // token are stored.
                                _credentials.Dispose();
                                _credentials = null;
                            }
                            _credentials = credentials;
                        }
                        catch (Exception ex)
                        {
                            // 初期化に失敗したら、すぐにここを抜けて送信をスキップ
                            Console.Error.WriteLine("[ERROR]" + ex.Message);
                            return;
                        }
                    }


                    // Pending entries are taken and cleared under the lock and placed first, so
                    // older entries go out ahead of this call's entries.
                    var logs = new List<EventLog>();
                    lock (_sync)
                    {
                        if (_pendingLogs.Count > 0)
                        {
                            // バッファ分を送信
                            logs.AddRange(_pendingLogs);
                            _pendingLogs.Clear();
                        }
                        logs.AddRange(eventLogs);
                    }
                    // Empty only when eventLogs is empty and nothing was pending.
                    if (logs.Count == 0)
                    {
                        return;
                    }


                    // UTF-8 without a byte order mark, so each record is pure JSON lines.
                    var enc = new UTF8Encoding(false);
                    var ms = new MemoryStream();
                    // leaveOpen is true, so disposing a writer when rotating leaves the
                    // MemoryStream usable by the Record that holds it.
                    var writer = new StreamWriter(ms, enc, _WRITE_BUF_SIZE, true);

                    // A fixed "\n" keeps the line separator the same on every platform.
                    writer.NewLine = "\n";

                    var recs = new List<Amazon.KinesisFirehose.Model.Record>();
                    long batchSize = 0;
                    foreach (var e in logs)
                    {
                        // trace is always excluded. In sub-profile mode debug is excluded too, and
                        // info is kept only for the c_app_start and c_app_exit tags, while warn
                        // and error always pass.
                        if (e.Level.ToLower() == "trace")
                        {
                            continue;
                        }

                        // P-SIM対応中にP-SIMでない場合はdebugログを除外する。
                        if (DependencyService.Get<ISimManager>().IsMultiProfileSimSubProfileEnable)
                        {
                            if (e.Level.ToLower() == "debug")
                            {
                                continue;
                            }

                            if (e.Level.ToLower() == "info")
                            {
                                if(e.Tag.ToLower() != "c_app_start" &&
                                   e.Tag.ToLower() != "c_app_exit")
                                {
                                    continue;
                                }
                            }
                        }
                        
                        // Flush pushes the buffered text into ms, so the length difference is this
                        // entry's byte count, newline included.
                        long oldLen = ms.Length;
                        writer.WriteLine(JsonConvert.SerializeObject(e));
                        writer.Flush();

                        // batchSize counts bytes since the last send across all records, not just
                        // the current one.
                        batchSize += ms.Length - oldLen;

                        // 1件ごとのサイズが 1000000 未満にすること
                        if (ms.Length > _FIREHOSE_RECORD_MAX_SIZE
                            || batchSize > _FIREHOSE_BATCH_MAX_SIZE)
                        {
                            recs.Add(new Record { Data = ms });
                            ms = new MemoryStream();
                            writer.Dispose();
                            writer = new StreamWriter(ms, enc, _WRITE_BUF_SIZE, true);
                            writer.NewLine = "\n";
                        }

                        // バッチ当たりのレコード数とサイズ制約を考慮
                        if (recs.Count > _FIREHOSE_BATCH_MAX_RECORDS
                            || batchSize > _FIREHOSE_BATCH_MAX_SIZE)
                        {
                            // The check is > 400, so a batch is sent once it holds 401 records, or
                            // earlier if its bytes pass the limit. The send is awaited while the
                            // gate is held, so the next Write waits for it.
                            await WriteToFirehoseAsync(recs);
                            recs = new List<Amazon.KinesisFirehose.Model.Record>();

                            writer.Dispose();
                            writer = new StreamWriter(ms, enc, _WRITE_BUF_SIZE, true);
                            writer.NewLine = "\n";

                            batchSize = 0;
                        }
                    }

                    // Whatever remains in the current stream after the loop becomes the final
                    // record.
                    if (ms.Length > 0)
                    {
                        recs.Add(new Record { Data = ms });
                    }

                    if (recs.Count > 0)
                    {
                        await WriteToFirehoseAsync(recs);
                        writer.Dispose();
                    }
                }
                finally
                {
                    _loggerSemaphoreSlim.Release();
                }
            });
        }

        /// <summary>
        /// AWS Firehose にログを送信する
        /// </summary>
        private async Task WriteToFirehoseAsync(List<Amazon.KinesisFirehose.Model.Record> recs)
        {
            try
            {
                // バッチ内容の確認 → バッチサイズは 4MiB 未満、レコードは 500レコード以内、レコードサイズは 1MiB 未満
                if (recs.Count > 0)
                {
                    // Exceptions are written to stderr and swallowed, so a failed batch is dropped
                    // rather than returned to the pending list.
                    await _firehose.PutRecordBatchAsync(AppConfiguration.AwsFirehoseDeviceLogStream, recs, CancellationToken.None).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // 送信失敗での例外は無視
                Console.Error.WriteLine("[ERROR]" + ex.Message);
            }
        }
    }
}
