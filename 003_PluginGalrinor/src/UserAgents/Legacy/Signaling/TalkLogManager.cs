/*
 * Keeps call logs in an in-memory set sorted newest first and writes each change made through it
 * to the local database as JSON rows keyed by the log Id. LoadTalkLogs must run before any other
 * member, because it is what creates the set. Adds and updates do their database work on a worker
 * task and log failures rather than throw them. Adding beyond 100 entries drops the oldest log
 * together with its audio file.
 */
using Plugin.Galrinor.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.XamarinUtil.Logging;
using Plugin.Galrinor.Cache;
using Newtonsoft.Json;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
    internal class TalkLogManager
    {
        /// <summary>
        /// Ordered by TalkLogComparer, so two logs with the same TimePoint count as one entry and
        /// the set keeps only the first.
        /// </summary>
        SortedSet<TalkLog> _talkLogs;
        LocalDb _db;

        // 排他オブジェクト
        object _sync = new object();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TalkLogManager(LocalDb db)
        {
            _db = db;
        }

        /// <summary>
        /// 通話ログの一覧
        /// </summary>
        public IEnumerable<TalkLog> TalkLogs
        {
            get
            {
                // Returns a copy, so callers can enumerate it while other threads add or remove
                // logs.
                lock (_sync)
                    return _talkLogs.ToArray();
            }
        }

        /// <summary>
        /// 通話ログを取得
        /// </summary>
        public TalkLog GetTalkLog(string id)
        {
            lock (_sync)
                return _talkLogs.FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// セッションIDから通話ログを取得
        /// </summary>
        public TalkLog GetTalkLogBySessionId(string sessionId)
        {
            lock (_sync)
                return _talkLogs.FirstOrDefault(p => p.SessionId == sessionId);
        }

        /// <summary>
        /// 通話ログの追加
        /// </summary>
        public async Task AddTalkLogAsync(TalkLog talkLog)
        {
            // The in-memory add happens before the database work, so the log is visible at once
            // and stays in memory even if the write below fails.
            lock (_sync)
                _talkLogs.Add(talkLog);

            try
            {
                await Task.Run(() =>
                {
                    EventLogger.LogStartMedhot("通話ログ記録(追加)");

                    var talkInfo = new TalkInfo()
                    {
                        Id = talkLog.Id,
                        Json = JsonConvert.SerializeObject(talkLog),
                    };

                    lock (_sync)
                    {
                        // When both locks are held, _sync is taken before _db.Sync. Other code
                        // that nests them must keep this order so that two threads do not wait on
                        // each other.
                        lock (_db.Sync)
                        {
                            _db.BeginTran();
                            _db.AddTalkInfo(talkInfo);

                            // Trims at most one entry per add. With 101 logs, Last() of the
                            // newest-first set is the oldest, and it is removed from disk, from
                            // the database and from the set, which leaves 100.
                            if (_talkLogs.Count > 100)
                            {
                                // 100件を超えていたら最後を削除
                                var last = _talkLogs.Last();

                                // ファイル削除
                                try
                                {
                                    var path = last.AudioFile;
                                    if (File.Exists(path))
                                    {
                                        File.Delete(path);
                                    }
                                }
                                catch (Exception e)
                                {
                                    EventLogger.LogError("GalrinorXamarinSDK", "通話ログ削除中に予期しない例外が発生しました。", e);
                                }

                                _db.DeleteTalkInfo(last.Id);

                                _talkLogs.Remove(last);
                            }

                            // The insert and the trim commit in one transaction.
                            _db.Commit();
                        }
                    }
                    EventLogger.LogEndMedhot("通話ログ記録(追加)");
                });
            }
            catch (Exception e)
            {
                // Worker errors, database failures included, end here and are only logged. Callers
                // that await this task never see them.
                EventLogger.LogError("GalrinorXamarinSDK", "通話ログ記録中に予期しない例外が発生しました。", e);
            }
        }

        /// <summary>
        /// 通話ログの更新
        /// </summary>
        public async Task UpdateTalkLogAsync(TalkLog talkLog)
        {
            try
            {
                await Task.Run(() =>
                {
                    EventLogger.LogStartMedhot("通話ログ記録(更新)");

                    var talkInfo = new TalkInfo()
                    {
                        Id = talkLog.Id,
                        Json = JsonConvert.SerializeObject(talkLog),
                    };

                    lock (_db.Sync)
                    {
                        _db.BeginTran();
                        _db.UpdateTalkInfo(talkInfo);
                        _db.Commit();
                    }

                    lock (_sync)
                    {
                        // Looks the entry up by Id. When the caller passes the instance the set
                        // already holds, the database write is all that is needed.
                        var oldItem = _talkLogs.FirstOrDefault(p => p.Id == talkLog.Id);
                        if (oldItem != null && oldItem != talkLog)
                        {
                            // Removing and re-adding re-sorts the entry in case its TimePoint has
                            // changed.
                            _talkLogs.Remove(oldItem);
                            _talkLogs.Add(talkLog);
                        }
                    }

                    EventLogger.LogEndMedhot("通話ログ記録(更新)");
                });
            }
            catch (Exception e)
            {
                EventLogger.LogError("GalrinorXamarinSDK", "通話ログ記録中に予期しない例外が発生しました。", e);
            }
        }

        /// <summary>
        /// 全通話ログの読み込み
        /// </summary>
        public void LoadTalkLogs()
        {
            lock (_sync)
            {
                // Replaces any previous set, so entries held only in memory are dropped and the
                // set is rebuilt from the database.
                _talkLogs = new SortedSet<TalkLog>(new TalkLogComparer());

                foreach (var talkInfo in _db.GetTalkInfos())
                {
                    var talkLog = JsonConvert.DeserializeObject<TalkLog>(talkInfo.Json);

                    _talkLogs.Add(talkLog);
                }
            }
        }

        public void ClearTalkLog()
        {
            // ファイルを削除
            try
            {
                // Reloads first, so that the audio files of every stored log are removed and not
                // only those currently in memory.
                LoadTalkLogs();

                foreach (var log in TalkLogs)
                {
                    try
                    {
                        var path = log.AudioFile;
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                    }
                    catch (Exception e)
                    {
                        EventLogger.LogError("GalrinorXamarinSDK", "[AddTalkLog]音声データの削除中に予期しない例外が発生しました。", e);
                    }
                }
            }
            catch (Exception e)
            {
                EventLogger.LogError("GalrinorXamarinSDK", "[ClearTalkLog]通話ログの取得中に予期しない例外が発生しました。", e);
            }

            // The rows are deleted even when file removal failed. Exceptions from this block are
            // not caught and reach the caller.
            lock (_db.Sync)
            {
                _db.BeginTran();
                _db.DeleteAll();
                _db.Commit();
            }

            lock (_sync)
            {
                _talkLogs.Clear();
            }
        }

        /// <summary>
        /// 並び替え用Comparer
        /// </summary>
        public class TalkLogComparer : IComparer<TalkLog>
        {
            /// <summary>
            /// Multiplying by -1 puts the newest TimePoint first, which is why Last() returns the
            /// oldest log.
            /// </summary>
            public int Compare(TalkLog x, TalkLog y)
            {
                // 降順
                return x.TimePoint.CompareTo(y.TimePoint) * -1;
            }
        }
    }
}
