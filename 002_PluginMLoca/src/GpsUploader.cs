/*
 * GpsUploader collects device positions from a Geolocator, filters them and buffers them in
 * memory, then uploads the newest one to the MLoca API and the whole batch to the realtime event
 * API, keeping the last uploaded position and address in LocalDb. Start runs a background loop
 * that waits one configured span per pass, manages the locator and requests uploads.
 * OnLocationChanged can also request an upload when the span has passed or, in bus mode, when a
 * stop, start or move is seen. In interval mode the locator is not kept open: each fix or a
 * timeout closes it, and IntervalLocator creates it again after a pause. Both upload paths end in
 * DoUploadLocationsAsync, which drains the buffer and updates the saved fallback position.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;

using Plugin.Connectivity;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Geo;
using Plugin.XamarinUtil.Logging;
using Plugin.MLoca.Models;
using Plugin.MLoca.Common;
using Plugin.MLoca.Data.Local;
using Newtonsoft.Json;

namespace Plugin.MLoca
{
    /// <summary>
    /// Holds two buffers, each guarded by its own lock object, plus the fallback position and
    /// address used when no new fix has arrived since the last upload.
    /// </summary>
    class GpsUploader
    {
        /// <summary>
        /// Guards _positions and lastPosTime, because location events, the Start loop and uploads
        /// touch them from different threads.
        /// </summary>
        readonly object _positionsLock = new object();
        /// <summary>
        /// Accepted fixes in arrival order, oldest first. OnLocationChanged adds to it,
        /// GetLatestPosition copies it, and DoUploadLocationsAsync empties it.
        /// </summary>
        readonly List<PositionAt> _positions = new List<PositionAt>();

        /// <summary>
        /// Static, so one locator is shared by every GpsUploader instance. CreateLocator and
        /// CloseLocator replace or clear it inside _locatorLock.
        /// </summary>
        static Geolocator _locator = null;

        DateTimeOffset _lastUploadTime = DateTimeOffset.MinValue;

        /// <summary>
        /// UTC time of the last upload request from either the Start loop or OnLocationChanged.
        /// Starting at MinValue makes the first span check pass.
        /// </summary>
        DateTimeOffset _lastUploadRequestTime = DateTimeOffset.MinValue;

        RealTimeEventApiClient _realtimeEventApi = null;
        IMLocaApiCelint _mlocaApi = null;

        readonly object _gpsLoggerLock = new object();
        /// <summary>
        /// Raw fixes recorded before the outlier filters when the GPS logger is enabled.
        /// DoUploadLocationsAsync writes them to LocalDb under _gpsLoggerLock.
        /// </summary>
        readonly List<PositionAtEx> _loggerPositions = new List<PositionAtEx>();

        /// <summary>
        /// Position taken when the last upload was requested. Bus mode compares each new fix
        /// against it to detect stops, starts and moves.
        /// </summary>
        private PositionAt _lastUploadRequestPos = null;
        private IdentityInfo _id;
        /// <summary>
        /// Last fix that passed the filters. It supplies the heading when a new fix has no course,
        /// and it is what UploadNowAsync returns when the upload gives null.
        /// </summary>
        private PositionAt _lastPos;
        private bool _enableGpsLogger;
        private LocalDb _db;
        /// <summary>
        /// Fixes whose accuracy is at or above this value are dropped. Fixes whose raw speed is at
        /// or above _outlierSpeed are dropped, but only when _outlierSpeed is above zero.
        /// </summary>
        private double _outlierAccuracy;
        private double _outlierSpeed;
        private bool _useBusloca;
        /// <summary>
        /// Fallback position and address. Start loads them from LocalDb, and a successful upload
        /// replaces them. They are used when the buffer is empty.
        /// </summary>
        private PositionAt _prevLocation;
        private Address _prevAddress;
        /// <summary>
        /// Time of the last logged MLoca upload error, used to log at most one such error every 180
        /// seconds.
        /// </summary>
        private DateTimeOffset _lastUploadLocationError = DateTimeOffset.MinValue;
        private IConfiguration _gpsConfig;

        #region Interval測位用フィールド追加

        /// <summary>ロケーター利用フラグ</summary>
        private bool _useLocator = true;

        /// <summary>ロケーター生成/破棄の排他ロック</summary>
        private readonly object _locatorLock = new object();

        /// <summary>前回位置情報記録時間</summary>
        private DateTimeOffset lastPosTime = DateTimeOffset.MinValue;

        /// <summary>最終ロケーターの生成時間(ロケーター生成・破棄時に更新)</summary>
        private DateTimeOffset _lastLocatorCreated = DateTimeOffset.MinValue;

        /// <summary>測位間隔モードを利用するか</summary>
        internal bool GpsIntervalModeEnabled
        {
            // Reads false as soon as Pause clears _useLocator, and also when there is no
            // configuration. The pending interval tasks check this property, so pausing stops them
            // from creating the locator again.
            get { return this._useLocator && this._gpsConfig != null && this._gpsConfig.GetGpsIntervalModeEnabled(); }
        }
        #endregion

        /// <summary>
        /// Each instance opens its own LocalDb. The Start loop disposes it on cancellation and sets
        /// _db to null.
        /// </summary>
        public GpsUploader(IdentityInfo id, RealTimeEventApiClient realtimeEventApi, IMLocaApiCelint mlocaApi, bool enableGpsLogger, double outlierAccuracy, double outlierSpeed, bool useBusloca, bool useLocator, IConfiguration gpsConfig)
        {
            this._realtimeEventApi = realtimeEventApi;
            this._mlocaApi = mlocaApi;
            this._id = id;

            this._db = new LocalDb();

            this._enableGpsLogger = enableGpsLogger;
            this._outlierAccuracy = outlierAccuracy;
            this._outlierSpeed = outlierSpeed;
            this._useBusloca = useBusloca;
            this._useLocator = useLocator;

            this._gpsConfig = gpsConfig;
        }

        /// <summary>
        /// Raised by OnLocationError after it has stopped the locator from listening.
        /// </summary>
        public event EventHandler GeolocatorError;

        /// <summary>
        /// Reports true in interval mode even while the locator is closed between cycles, so
        /// callers never see listening drop mid-cycle. Any exception gives false.
        /// </summary>
        public bool IsListening()
        {
            try
            {
                if (GpsUploader._locator != null && GpsUploader._locator.IsListening)
                    return true;

                //* GPS測位間隔モード対応（isListeningをfalseにしない要件のため）
                else if (this.GpsIntervalModeEnabled)
                {
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Returns at once after loading the saved position and starting the background loop. The
        /// loop runs until the token is cancelled, then closes the locator and disposes the
        /// database.
        /// </summary>
        public void Start(CancellationToken token)
        {
            // 最終の位置情報と住所を読み出す。
            try
            {
                // The saved position and address are stored as JSON. A read or parse error is
                // logged, and the fallback stays null.
                var last = this._db.GetLatestPosision();
                if (last != null)
                {
                    this._prevLocation = JsonConvert.DeserializeObject<PositionAt>(last.SavedPositionAt);
                    this._prevAddress = JsonConvert.DeserializeObject<Address>(last.SavedAddress);
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError("MLocaXamarinSDK", "GetLatestPosision 最終位置情報の取得でエラーが発生。", ex);
            }

            // The locator is static, so it is created only if no instance already holds one and
            // locating has not been paused.
            if (GpsUploader._locator == null && this._useLocator)
            {
                // ロケーターを生成する
                this.CreateLocator();
            }

            // Fire-and-forget. Errors inside the loop are logged and end the loop. Cancellation
            // ends it quietly after cleanup.
            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        try
                        {
                            // Every pass starts here, so cancellation during the wait below also
                            // reaches this cleanup path through continue.
                            token.ThrowIfCancellationRequested();
                        }
                        catch (OperationCanceledException)
                        {
                            this.CloseLocator();

                            if (this._db != null)
                            {
                                _db.Dispose();
                                this._db = null;
                            }

                            break;
                        }

                        #region GPS測位の間隔調整　※キャンセルされるまでメソッド内で待機させる

                        // Waits GetMlocaGpsSpan seconds in 1-second steps and re-reads the span
                        // each step, so a changed setting takes effect within about a second. With
                        // a span of 30, this makes about 30 one-second delays.
                        try
                        {
                            var intervalStart = DateTimeOffset.Now;
                            while (true)
                            {
                                token.ThrowIfCancellationRequested();

                                var d = DateTimeOffset.Now - intervalStart;
                                if (d.TotalSeconds >= this._gpsConfig.GetMlocaGpsSpan())
                                {
                                    break;
                                }

                                await Task.Delay(1000, token);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Returns to the top of the loop, where the cancelled token runs the
                            // cleanup and ends the loop.
                            continue;
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogError("MLocaXamarinSDK", "Wait Interval Error.", ex);
                            // Any other error restarts the wait instead of ending the loop.
                            continue;
                        }
                        #endregion

                        #region GPS測位中のロケーターの追加/削除

                        // In interval mode the locator is opened and closed by the CreateLocator
                        // and IntervalLocator cycle, so the loop leaves it alone.
                        if (!GpsIntervalModeEnabled)
                        {
                            if (GpsUploader._locator == null && this._useLocator)
                            {
                                //* GPS測位間隔モードが有効でなく、資源が開放されている場合はロケーターを再生成する
                                this.CreateLocator();
                            }
                            else if (GpsUploader._locator != null && !this._useLocator)
                            {
                                //* GPS測位間隔モードが有効でない場合に限り、ロケーターを終了する
                                this.CloseLocator();
                            }
                        }
                        #endregion

                        #region 位置情報の収集

                        // In interval mode uploads go ahead even while the locator is closed
                        // between cycles. When the buffer is empty, the upload sends the fallback
                        // position.
                        if (this._useLocator && (GpsIntervalModeEnabled || (GpsUploader._locator != null && GpsUploader._locator.IsListening)))
                        {
                            var span = TimeSpan.FromSeconds(this._gpsConfig.GetMlocaGpsSpan());

                            // バックグラウンド位置情報取得はできても、たまにしか出来ない。
                            if (DateTimeOffset.UtcNow - _lastUploadRequestTime >= span)
                            {
                                // Refreshes the bus-mode baseline. When no new fix exists, this
                                // may be the fallback or a zero placeholder.
                                _lastUploadRequestPos = GetLatestPosition();
                                _lastUploadRequestTime = DateTimeOffset.UtcNow;
                                Console.WriteLine($"{_lastUploadRequestTime} | imdbg.UploadLocationsAsync");
                                // Not awaited. The continuation only logs a faulted upload.
                                UploadLocationsAsync().ContinueWith(t =>
                                {
                                    if (t.Exception != null)
                                    {
                                        EventLogger.LogError("MLocaXamarinSDK", "位置情報のアップロード中に予期しないエラーが発生しました。", t.Exception);
                                    }
                                });
                            }
                        }
                        #endregion
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("MLocaXamarinSDK", "位置情報のバックグラウンド処理中に予期しないエラーが発生しました。", ex);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Clearing the flag first also turns off GpsIntervalModeEnabled, so pending interval
        /// timeouts and waits end without creating the locator again.
        /// </summary>
        public void Pause()
        {
            this._useLocator = false;
            this.CloseLocator();
        }

        /// <summary>
        /// Setting the flag first lets the Start loop and the interval tasks manage the locator
        /// again.
        /// </summary>
        public void Restart()
        {
            this._useLocator = true;
            this.CreateLocator();
        }

        /// <summary>
        /// Geolocatorのインスタンスを生成する処理。
        /// 測位間隔モードの場合、非同期でタイムアウト処理を起動するが、タイムアウト前に呼び出された場合は無効になる。
        /// </summary>
        private void CreateLocator()
        {
            // Any existing locator is closed first, so its handlers are detached before the static
            // field is replaced.
            try
            {
                // リソース開放されている必要がある
                if (GpsUploader._locator != null)
                    this.CloseLocator();
            }
            catch { }

            // Creation runs under the same lock as CloseLocator, so a close cannot run halfway
            // through setting up the new locator.
            lock (this._locatorLock)
            {
                try
                {
                    GpsUploader._locator = new Geolocator();
                    // Accuracy is left unrestricted here. Poor fixes are filtered later by
                    // _outlierAccuracy in OnLocationChanged.
                    GpsUploader._locator.DesiredAccuracy = double.MaxValue;

                    // A new instance normally is not listening yet, so this branch starts it and
                    // attaches the handlers.
                    if (!GpsUploader._locator.IsListening)
                    {
                        #region ロケーターの生成を試行する
                        // The minimum time and distance between updates come from the
                        // configuration on each creation.
                        var minTime = TimeSpan.FromSeconds(this._gpsConfig.GetGpsMinTime());
                        var minDistMeter = this._gpsConfig.GetGpsMinDistance();

                        // Blocks with Wait() until listening has started. Deferral is 1 m and 1 s
                        // in normal mode and 0 m and 0 s in interval mode, so a cycle gets its fix
                        // without delay.
                        GpsUploader._locator.StartListeningAsync(minTime, minDistMeter, true, new ListenerSettings
                        {
                            ActivityType = ActivityType.AutomotiveNavigation,
                            AllowBackgroundUpdates = true,
                            DeferLocationUpdates = true,
                            DeferralDistanceMeters = !GpsIntervalModeEnabled ? 1 : 0,
                            DeferralTime = GpsIntervalModeEnabled ? TimeSpan.FromSeconds(0) : TimeSpan.FromSeconds(1),
                            ListenForSignificantChanges = false,
                            PauseLocationUpdatesAutomatically = false
                        }).Wait();

                        // Handlers are attached only after listening has started. A failure above
                        // skips them and goes to the catch block, which closes the locator.
                        GpsUploader._locator.LocationChanged += this.OnLocationChanged;
                        GpsUploader._locator.LocationError += this.OnLocationError;
                        #endregion
                    }
                    // GPS取得間隔モード対応
                    if (GpsIntervalModeEnabled)
                    {
                        #region GPS取得間隔モードの場合は最終生成時刻を更新し、タイムアウトを起動する

                        // The creation time works as a cycle token. CloseLocator resets
                        // _lastLocatorCreated to MinValue, and a newer creation overwrites it.
                        var current = DateTimeOffset.UtcNow;

                        this._lastLocatorCreated = current;

                        // If no fix ends the cycle first, the locator is closed after
                        // GetGpsIntervalTimeOut seconds. For example, with a 20 s timeout and a
                        // locator created at T, a fix at T+5 closes it and clears the token, so at
                        // T+20 the comparison fails and nothing happens.
                        Task.Run(
                            async () =>
                            {
                                await Task.Delay(TimeSpan.FromSeconds(this._gpsConfig.GetGpsIntervalTimeOut()));
                                if (this._useLocator && this.GpsIntervalModeEnabled && this._lastLocatorCreated == current)
                                    this.IntervalLocator();
                            });
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // On any failure the half-built locator is closed, and the field is left null
                    // for the Start loop to retry.
                    EventLogger.LogError("MLocaXamarinSDK", "ロケーターの生成中に予期しないエラーが発生しました。", ex);

                    this.CloseLocator();
                }
            }
        }

        /// <summary>
        /// Geolocatorのインスタンスを閉じ、変数にnullを代入する
        /// </summary>
        private void CloseLocator()
        {
            // Shares _locatorLock with CreateLocator.
            lock (this._locatorLock)
            {
                try
                {
                    // Handlers are detached only while listening. StopListeningAsync is not
                    // awaited, so stopping may finish after the lock is released.
                    if (GpsUploader._locator != null && GpsUploader._locator.IsListening)
                    {
                        GpsUploader._locator.LocationChanged -= this.OnLocationChanged;
                        GpsUploader._locator.LocationError -= this.OnLocationError;
                        GpsUploader._locator.StopListeningAsync();
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("MLocaXamarinSDK", "ロケーターの終了中に予期しないエラーが発生しました。", ex);
                }

                // Resetting the creation time makes any pending interval timeout for this locator
                // do nothing. The static field is cleared even when stopping failed.
                this._lastLocatorCreated = DateTimeOffset.MinValue;
                GpsUploader._locator = null;
            }
        }

        /// <summary>
        /// Runs a full upload at once and returns the position it used, or the last accepted fix if
        /// that is null.
        /// </summary>
        public async Task<PositionAt> UploadNowAsync()
        {
            var locations = await this.UploadLocationsAsync();
            if (locations == null)
                return this._lastPos;
            else
                return locations;
        }

        /// <summary>
        /// Read-only with respect to the buffer: it copies the positions and does not drain them,
        /// unlike DoUploadLocationsAsync.
        /// </summary>
        public PositionAt GetLatestPosition()
        {
            // スレッド上のロック対象の参照をコピーしておき、ロックしていない間に
            // Clear()メソッドでリストが破棄されても良いようにする。
            List<PositionAt> locations;

            lock (this._positionsLock)
            {
                // Copying under the lock lets the rest of the method work on a stable list even if
                // an upload clears the buffer meanwhile.
                locations = this._positions.ToList();
            }

            PositionAt loc = null;

            if (locations.Count == 0)
            {
                // With no fix and no saved position, a zero-coordinate placeholder marked with
                // Error status is returned.
                if (this._prevLocation == null)
                {
                    loc = new PositionAt()
                    {
                        Latitude = 0.0,
                        Longitude = 0.0,
                        Speed = 0.0,
                        Heading = 0.0,
                        Accuracy = 0.0,
                        Altitude = 0.0,
                        Extras = null
                    };

                    loc.Time = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffK");
                    loc.GpsStatus = (byte)LocationStatus.Error;
                    loc.BatteryLevel = this._gpsConfig.GetLatestBatteryLevel();
                }
                else
                {
                    // The saved fallback object itself gets the current time and battery level, so
                    // _prevLocation also carries these values afterwards.
                    loc = this._prevLocation;
                    loc.Time = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffK");
                    loc.BatteryLevel = this._gpsConfig.GetLatestBatteryLevel();
                }
            }
            else
            {
                // The buffer is oldest first. For example, fixes at 10:00:01, 10:00:02 and
                // 10:00:03 reverse so that First() returns the 10:00:03 fix.
                locations.Reverse();
                loc = locations.First();
            }

            return loc;
        }

        /// <summary>ローカルDBに記録されたGPS(生)の履歴情報を取得する処理。</summary>
        public List<PositionAtEx> GetPositionInfos()
        {
            // When the GPS logger is disabled nothing is written, so an empty list is expected.
            // Any read error also gives an empty list.
            try
            {
                // dbでGPSログが有効でかどうか分けるのが面倒なので有効でない場合は、dbにデータが追加されることがない（ゼロ件になる）という前提で処理する。
                return _db.GetPositionInfos().ToList();
            }
            catch (Exception)
            {
                return new List<PositionAtEx>();
            }
        }

        /// <summary>ローカルDBに記録されたGPSログの履歴情報を削除する処理。</summary>
        public void DeletePositionInfos()
        {
            try
            {
                // Errors are swallowed, so callers cannot tell whether the history was removed.
                this._db.DeletePositionInfos();
            }
            catch (Exception)
            {
                // 削除失敗するってそもそもないと思うので無視でそのまま動かにゃあ問題ないかと思う。
            }
        }

        /// <summary>
        /// Called for each fix from the locator. Steps: drop fixes that come too close together,
        /// log the raw fix, apply the outlier filters, buffer the fix, then either end the interval
        /// cycle or decide whether to upload.
        /// </summary>
        private async void OnLocationChanged(object sender, LocationEventArgs e)
        {
            var location = e.Location;
            var locationTime = location.Timestamp;
            var timeText = location.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss.fffK");
            // The timestamp is formatted and parsed back, so gpsTime is cut to the same
            // millisecond precision as the stored Time text.
            DateTimeOffset gpsTime = DateTimeOffset.Parse(timeText);

            // Drops fixes less than 1000 ms after the last accepted timestamp, including ones with
            // earlier timestamps. For example, 10:00:00.400 then 10:00:01.200 is 800 ms, so the
            // second fix is dropped. lastPosTime moves only when a fix is accepted.
            lock (_positionsLock)
            {
                var sinceNow = (gpsTime - lastPosTime);
                if (sinceNow.TotalMilliseconds < 1000) return;
                lastPosTime = gpsTime;
            }

            Console.WriteLine($"{DateTime.UtcNow} | imdbg.OnLocationChanged | gpstime={gpsTime}, e={e.Location}");

            // The log entry is made before the outlier checks, so the GPS log also keeps fixes
            // that are dropped below.
            if (this._enableGpsLogger)
            {
                var log = new PositionAtEx
                {
                    Accuracy = location.Accuracy,
                    Altitude = location.Altitude,
                    //* 精度が低下しているときは GPS の course は取得できない
                    Heading = ((location.Course == null || location.Course == 0.0) && this._lastPos != null) ? this._lastPos.Heading : location.Course,
                    Latitude = location.Latitude,
                    Longitude = location.Longitude,
                    Speed = location.Speed * 3.6,
                    Time = timeText,
                };
                lock (this._gpsLoggerLock)
                {
                    this._loggerPositions.Add(log);
                }
            }

            // The threshold is checked against the raw speed, while the stored Speed below is the
            // raw value times 3.6.
            if (this._outlierSpeed > 0 && location.Speed >= this._outlierSpeed)
            {
                EventLogger.LogTrace("MLocaXamarinSDK", "速度 = " + location.Speed + " は、しきい値 = " + this._outlierSpeed + " を超えているため破棄されます。");

                return;
            }

            // This check has no zero guard, so a threshold of 0 drops every fix with non-negative
            // accuracy.
            if (location.Accuracy >= this._outlierAccuracy)
            {
                EventLogger.LogTrace("MLocaXamarinSDK", "Accuracy = " + location.Accuracy + " は、しきい値 = " + this._outlierAccuracy + " を超えているため破棄されます。");

                return;
            }

            // Accuracy up to 100 counts as GNSS and anything above counts as Wi-Fi. For example,
            // 65 gives GnssLagacy and 150 gives WifiLagacy.
            byte gpsStatus = (byte)LocationStatus.GnssLagacy;

            if (location.Accuracy > 100)
                gpsStatus = (byte)LocationStatus.WifiLagacy;

            var loc = new PositionAt
            {
                Accuracy = location.Accuracy,
                Altitude = location.Altitude,
                Heading = ((location.Course == null || location.Course == 0.0) && this._lastPos != null) ? this._lastPos.Heading : location.Course,
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Speed = location.Speed * 3.6,
                Time = timeText,
                GpsStatus = gpsStatus,
                BatteryLevel = this._gpsConfig.GetLatestBatteryLevel()
            };

            // The heading above falls back to this previous fix when the course is null or 0.
            // Updating it here makes the accepted fix the next fallback.
            this._lastPos = loc;
            lock (this._positionsLock)
            {
                this._positions.Add(loc);
            }

            // In interval mode, one accepted fix ends the cycle. The locator is closed and
            // rescheduled, and uploads are left to the Start loop.
            if (GpsIntervalModeEnabled)
            {
                #region GPS取得間隔モードの場合は間隔をリセットし、タイムアウトを待たずに間隔モードを終了する

                this.IntervalLocator();
                return;

                #endregion
            }

            var needUpload = false;

            // Compares the fix's own timestamp with the UTC time of the last request. For example,
            // with a 30 s span and the last request at 10:00:00, a fix stamped 10:00:31 triggers
            // an upload.
            if (locationTime - this._lastUploadRequestTime >= TimeSpan.FromSeconds(this._gpsConfig.GetMlocaGpsSpan()))
            {
                needUpload = true;
            }
            else if (this._useBusloca && this._lastUploadRequestPos != null)
            {
                // Bus mode compares against the last requested position, using stored speeds (raw
                // × 3.6). A stop is a previous speed of 5 or more and now exactly 0. A start is a
                // previous speed of exactly 0 and now above 5. A move is both accuracies at most
                // 30 and at least 0.03 km (30 m) between them.
                if (this._lastUploadRequestPos.Speed >= 5 && loc.Speed == 0)
                {
                    needUpload = true;
                }
                else if (this._lastUploadRequestPos.Speed == 0 && loc.Speed > 5)
                {
                    needUpload = true;
                }
                else if (this._lastUploadRequestPos.Accuracy <= 30 && loc.Accuracy <= 30
                    && Location.CalculateDistance(this._lastUploadRequestPos.Latitude, this._lastUploadRequestPos.Longitude, new Location(loc.Latitude, loc.Longitude), DistanceUnits.Kilometers) >= 0.03)
                {
                    needUpload = true;
                }
            }

            if (needUpload)
            {
                // The request time and position are recorded before the upload starts, so the
                // fixes that follow measure their triggers from this point.
                this._lastUploadRequestTime = DateTimeOffset.UtcNow;
                this._lastUploadRequestPos = loc;
                Console.WriteLine($"{this._lastUploadRequestTime} | imdbg.UploadLocationsAsync");
                this.UploadLocationsAsync().ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        EventLogger.LogError("MLocaXamarinSDK", "位置情報のアップロード中に予期しないエラーが発生しました。", t.Exception);
                    }
                });
            }
        }

        /// <summary>
        /// ロケーターを閉じ、測位間隔が経過した後にロケーターを再生成する。
        /// </summary>
        private void IntervalLocator()
        {
            // Closes the locator, then waits GetGpsIntervalTime seconds in 1-second polls. It
            // stops early if paused or if interval mode is turned off, and it creates the locator
            // again only if both are still on.
            this.CloseLocator();

            Task.Run(async () =>
            {
                var intervalStart = DateTimeOffset.Now;
                while (true)
                {
                    // LOGOUTまたは、一時停止が呼ばれたらここで止まる。
                    if (!this._useLocator || !this.GpsIntervalModeEnabled)
                        break;

                    var d = DateTimeOffset.Now - intervalStart;
                    if (d.TotalSeconds >= this._gpsConfig.GetGpsIntervalTime())
                    {
                        break;
                    }

                    await Task.Delay(1000);
                }
                

                if (this._useLocator && this.GpsIntervalModeEnabled)
                {
                    this.CreateLocator();
                }
            });
        }

        /// <summary>
        /// Stops the current locator from listening and raises GeolocatorError. Errors from
        /// stopping the locator or from event handlers are swallowed.
        /// </summary>
        private async void OnLocationError(object sender, LocationErrorEventArgs e)
        {
            try
            {
                if (GpsUploader._locator != null && GpsUploader._locator.IsListening)
                {
                    await GpsUploader._locator.StopListeningAsync();
                }
            }
            catch { }

            try
            {
                if (this.GeolocatorError != null)
                    this.GeolocatorError(this, new EventArgs());
            }
            catch { }
        }

        /// <summary>
        /// Both the Start loop and OnLocationChanged call this without awaiting, so two uploads can
        /// run at the same time.
        /// </summary>
        private async Task<PositionAt> UploadLocationsAsync()
        {
            return await DoUploadLocationsAsync();
        }

        /// <summary>
        /// Steps: flush the GPS log to LocalDb, drain the position buffer, pick the newest fix or a
        /// fallback, reverse-geocode it, upload to both APIs, and save the result if either upload
        /// succeeded.
        /// </summary>
        private async Task<PositionAt> DoUploadLocationsAsync()
        {
            if (this._enableGpsLogger)
            {
                try
                {
                    // Lock order is _gpsLoggerLock, then _db.Sync. The log buffer stays locked
                    // during the database write, so OnLocationChanged waits to add entries.
                    lock (this._gpsLoggerLock)
                    {
                        var locs = this._loggerPositions.ToList();
                        if (locs.Count > 0)
                        {
                            lock (this._db.Sync)
                            {
                                try
                                {
                                    this._db.BeginTran();

                                    this._db.AddPositionInfos(locs);

                                    this._db.Commit();
                                }
                                catch
                                {
                                    this._db.RollBack();
                                    // The rethrow leaves the lock block before Clear runs, so
                                    // after a failed write the log entries stay for the next
                                    // flush. The outer catch logs the error.
                                    throw;
                                }
                            }
                        }

                        // エラーが起きようがデータはクリアする。
                        this._loggerPositions.Clear();
                    }
                }
                catch (Exception err)
                {
                    EventLogger.LogError("MLocaXamarinSDK", "GpsUploader.UploadLocations() ローカルDBへの保存中にエラーが発生。", err);
                }
            }

            List<PositionAt> locations;

            // Copying and clearing in one lock means each buffered fix is sent by only one upload.
            // If both uploads fail, the drained fixes are not put back.
            lock (this._positionsLock)
            {
                locations = this._positions.ToList();
                // サーバーへのアップロードを待たずにクリアしてしまうので、
                // 一度は破棄してしまう。
                this._positions.Clear();
            }

            Address lastAddress = null;
            PositionAt lastLocation;

            // With no new fix, a single fallback entry is sent so both APIs still receive a
            // position.
            if (locations.Count == 0)
            {
                // With nothing saved either, a zero-coordinate Error placeholder with an empty
                // address is sent.
                if (this._prevLocation == null)
                {
                    lastLocation = new PositionAt()
                    {
                        Latitude = 0.0,
                        Longitude = 0.0,
                        Speed = 0.0,
                        Heading = 0.0,
                        Accuracy = 0.0,
                        Altitude = 0.0,
                        Extras = null
                    };

                    lastLocation.Time = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffK");
                    lastLocation.GpsStatus = (byte)LocationStatus.Error;
                    lastAddress = new Models.Address();
                    locations.Add(lastLocation);
                }
                else
                {
                    // The saved fallback object is changed in place below: its status, possibly
                    // its accuracy, and its time.
                    lastLocation = this._prevLocation;

                    //#01 移動中のまま位置情報が古くなっている場合は、GPSステータスを「取得できない」にし、水平精度を空にする。
                    byte gpsStatus = (byte)LocationStatus.GnssLagacy;
                    if (lastLocation.Accuracy > 100)
                        gpsStatus = (byte)LocationStatus.WifiLagacy;

                    // Time is always written in this fixed format by this class, so parsing it
                    // back with the current culture keeps the value.
                    var gpsTime = DateTimeOffset.ParseExact(lastLocation.Time, "yyyy-MM-ddTHH:mm:ss.fffK", null);
                    // A saved fix that was moving and is more than 10 s old counts as lost. For
                    // example, speed 12 at 10:00:00 with the current time 10:00:15 gives Error
                    // status and null accuracy.
                    if ( lastLocation.Speed != null && lastLocation.Speed > 0 && gpsTime < DateTimeOffset.UtcNow.Add(TimeSpan.FromSeconds(-10)))
                    {
                        gpsStatus = (byte)LocationStatus.Error;
                        lastLocation.Accuracy = null;
                    }
                    lastLocation.GpsStatus = gpsStatus;



                    // Time is set to now after the staleness check, so the next check measures age
                    // from this upload.
                    lastLocation.Time = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffK");
                    lastAddress = this._prevAddress;

                    //#01  Postionを送る場合には、次の位置情報を入れないといけない。
                    locations.Add(lastLocation);
                }
            }
            else
            {
                // 上の位置情報から順に入っているので、
                // 配列の反転処理を行い、先頭の位置情報を最終位置特定用の情報として扱うようにする。
                locations.Reverse();

                // After the reverse, the first entry is the newest fix. The realtime API receives
                // the whole list in this newest-first order.
                lastLocation = locations.First();

                // Reverse geocoding runs only when the realtime API is configured. Otherwise the
                // address stays null for both uploads.
                if (this._realtimeEventApi != null)
                {
                    try
                    {
                        if (NetworkAvailable())
                        {
                            // Only the first placemark is used. If none is returned, the address
                            // stays null.
                            var feature = (await Geocoding.GetPlacemarksAsync(lastLocation.Latitude, lastLocation.Longitude)).FirstOrDefault();

                            if (feature != null)
                            {
                                lastAddress = new Models.Address()
                                {
                                    AdminArea = feature.AdminArea,
                                    CountryCode = feature.CountryCode,
                                    CountryName = feature.CountryName,
                                    FeatureName = feature.FeatureName,
                                    Locality = feature.Locality,
                                    PostalCode = feature.PostalCode,
                                    SubAdminArea = feature.SubAdminArea,
                                    SubLocality = feature.SubLocality,
                                    SubThoroughfare = feature.SubThoroughfare,
                                    Thoroughfare = feature.Thoroughfare
                                };
                            }
                        }
                        else
                        {    // ネットワークが無効になっている場合はジオコーディングに失敗するかもしれない。
                            lastAddress = null;

                            // 無理に失敗が出る前提の処理とするとエラーが無駄に出てしまうため、
                            // 通信出来ないときはスキップするようにする。
                            EventLogger.LogDebug("MLocaXamarinSDK", "GpsUploader.UploadLocations() ネットワークが利用できないため逆GEOでの住所取得ができません。");
                        }
                    }
                    catch (Exception err)
                    {
                        EventLogger.LogError("MLocaXamarinSDK", "GpsUploader.UploadLocations() 逆ジオコーディングでエラーが発生。", err);
                    }
                }
            }

            // Set to true if either upload completes, and this controls whether the fallback and
            // LocalDb are updated.
            var isSuccess = false;

            try
            {
                if (NetworkAvailable())
                {
                    EventLogger.LogTrace("MLocaXamarinSDK", "UploadLocation To MLoca 日時(UTC) = " + lastLocation.Time + " 速度 = " + lastLocation.Speed + " Accuracy = " + lastLocation.Accuracy + " Heading = " + lastLocation.Heading + " Latitide = " + lastLocation.Latitude + " Longitude = " + lastLocation.Longitude);
                    await this._mlocaApi.UploadLocationAsync(this._id, lastLocation, lastAddress);
                    isSuccess = true;
                }
                else
                {    // ネットワークが無効になっている場合でもアップロードを実施しておくと、
                     // 随分な時間が経過しても通信中と表示されたままとなってしまうため、
                     // 通信出来ないときはスキップするようにする。
                    EventLogger.LogTrace("MLocaXamarinSDK", "GpsUploader.UploadLocations() ネットワークが利用できないためMLocaApiへのアップロードをスキップ。");
                }
            }
            catch (Exception err)
            {
                var curTime = DateTimeOffset.Now;
                // Logs the first error and then at most one every 180 seconds. For example, errors
                // at 0 s, 60 s and 200 s are logged at 0 s and 200 s only.
                if (this._lastUploadLocationError == DateTimeOffset.MinValue || (curTime - this._lastUploadLocationError).TotalSeconds >= 180)
                {
                    EventLogger.LogError("MLocaXamarinSDK", "GpsUploader.UploadLocations() MLocaApiへのアップロードでエラーが発生。", err);

                    this._lastUploadLocationError = curTime;
                }
            }

            // アプリ回収端末では想定されていないのでスキップ可能。
            try
            {
                // The realtime API gets every drained position, while the MLoca API above got only
                // the newest.
                if (this._realtimeEventApi != null)
                {
                    if (NetworkAvailable())
                    {
                        EventLogger.LogDebug("MLocaXamarinSDK", $"Upload RealtimeEvent {locations.Count}件。");
                        await this._realtimeEventApi.UploadLocationsAsync(
                        this._id,
                        locations.ToArray(),
                        lastAddress);
                        isSuccess = true;
                    }
                    else
                    {
                        EventLogger.LogDebug("MLocaXamarinSDK", "GpsUploader.UploadLocations() ネットワークが利用できないためRealtimeEventsApiへのアップロードをスキップ。");
                    }
                }
            }
            catch (Exception err)
            {
                EventLogger.LogError("MLocaXamarinSDK", "GpsUploader.UploadLocations() RealtimeEventsApiへのアップロードでエラーが発生。", err);
            }

            // If both uploads were skipped or failed, the previous fallback position and address
            // are kept.
            if (isSuccess)
            {
                _lastUploadTime = DateTimeOffset.UtcNow;

                // 通信が成功した場合は次回用の住所や場所情報として利用するため、
                // 最後の住所を保持しておく。
                this._prevAddress = lastAddress;
                this._prevLocation = lastLocation;
                // The saved position is what Start reads back on the next launch. A failed write
                // is rolled back and logged, and the in-memory fallback is still updated.
                lock (this._db.Sync)
                {
                    try
                    {
                        this._db.BeginTran();

                        this._db.UpdateLatestPosision(lastLocation, lastAddress);

                        this._db.Commit();
                    }
                    catch (Exception err)
                    {
                        this._db.RollBack();
                        EventLogger.LogError("MLocaXamarinSDK", "UpdateLatestPosision 最終位置情報の保存でエラーが発生。", err);
                    }
                }
            }

            // Returns the position chosen for this upload whether or not it was sent.
            return lastLocation;
        }

        /// <summary>
        /// On platforms where the connectivity plugin is not supported, the network is assumed to
        /// be available.
        /// </summary>
        private bool NetworkAvailable()
        {
            // 通信センサーが使えるなら通信状況を見る
            return CrossConnectivity.IsSupported == false || CrossConnectivity.Current.IsConnected;
        }

        /// <summary>
        /// Applies the same speed and accuracy thresholds as OnLocationChanged and reports whether
        /// the position passes, writing a trace line for each rejection.
        /// </summary>
        private bool JudgeAccuracy(Location pos)
        {
            // スピードがOutlierを超えるなら破棄
            if (this._outlierSpeed > 0 && pos.Speed >= this._outlierSpeed)
            {
                EventLogger.LogTrace("MLocaXamarinSDK", "速度 = " + pos.Speed + " は、しきい値 = " + this._outlierSpeed + " を超えているため破棄されます。");
                return false;
            }
            if (pos.Accuracy >= this._outlierAccuracy)
            {
                EventLogger.LogTrace("MLocaXamarinSDK", "Accuracy = " + pos.Accuracy + " は、しきい値 = " + this._outlierAccuracy + " を超えているため破棄されます。");
                return false;
            }

            return true;
        }
    }
}
