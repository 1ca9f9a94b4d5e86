/*
 * Coordinates a location-reporting client. Initialize stores settings and opens the local store.
 * StartAsync creates the API client, tries to fetch this device's mobile record and start a GPS
 * uploader, and launches a loop that retries that setup every 30 seconds while the instance is
 * running but setup is unfinished. Stop cancels both background jobs and clears the session state.
 * Settings lookups ask the API first, copy the result into the local store in a transaction, and
 * fall back to the stored copy when the API call fails. Cached settings live in Lazy fields that
 * are rebuilt on time limits or after a failed load. StartAsync and Stop share one async lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Plugin.MLoca.Data.Local;
using Plugin.MLoca.Models;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;

namespace Plugin.MLoca
{
    public class MLocaBase : IMLoca
    {
        /// <summary>
        /// Created by each setup run that reaches its end and stopped through
        /// _gpsUploadCancellation; null before the first completed setup and after Stop.
        /// </summary>
        private GpsUploader _tracer;
        /// <summary>
        /// Identity sent with the uploader and with every button upload, built from the fetched
        /// mobile record.
        /// </summary>
        private IdentityInfo _id;
        /// <summary>
        /// Created only when the configuration returns a non-empty real-time base URI; while it is
        /// null, button uploads skip the real-time event step.
        /// </summary>
        private RealTimeEventApiClient _realTimeEventApi;
        private MLocaApiClient _mlocaApi;
        /// <summary>
        /// StartAsync compares this by reference to decide whether a repeated start belongs to the
        /// same session.
        /// </summary>
        private IMLocaTeamAuth _teamAuth;
        private string _mobileId;
        private string _deviceId;

        private IConfiguration _conf;

        private bool _enableGpsLogger;
        /// <summary>
        /// Set by Initialize and overwritten by PauseGps and RestartGps, so an uploader created
        /// later by a recovery run starts in the last chosen mode.
        /// </summary>
        private bool _useLocator;
        /// <summary>
        /// Passed unchanged to each new GpsUploader; Initialize supplies them, with defaults of
        /// 100.0 and 0.0.
        /// </summary>
        private double _outlierAccuracy;
        private double _outlierSpeed;
        /// <summary>
        /// Cancels the recovery loop; replaced on every StartAsync and set to null by StopRecovery.
        /// </summary>
        private CancellationTokenSource _recoveryCancellation;
        private CancellationTokenSource _gpsUploadCancellation;
        /// <summary>
        /// True only after InitializeBackgroundProcAsync reaches its last step; the recovery loop
        /// retries setup while this is false and IsRunning is true.
        /// </summary>
        private bool _runSetupCompleted;

        /// <summary>
        /// Each Value runs its loader once. A loader that fails swaps in a new Lazy, so the
        /// following read tries again.
        /// </summary>
        private Lazy<BizButtonSetting> _bizButtonSetting;
        private Lazy<DeviceConfiguration> _deviceConf;
        private Lazy<List<FilePlotSetting>> _filePlotSetting;

        /// <summary>
        /// MinValue makes the first age check always exceed its limit, which forces a fresh load on
        /// first use.
        /// </summary>
        private DateTime _lastGetBizButtonSetting = DateTime.MinValue;
        private DateTime _lastGetFilePlotSetting = DateTime.MinValue;
        private DateTime _lastGetDeviceConf = DateTime.MinValue;

        /// <summary>
        /// Serializes StartAsync and Stop, so neither sees the other's half-built or half-cleared
        /// state.
        /// </summary>
        private AsyncLock _runSync = new AsyncLock();
        private LocalDb _db;

        public event EventHandler<IMLoca.MobileChangedEventArgs> MobileChanged;

        public event EventHandler<IMLoca.MGateAddressChangedEventArgs> MGateAddressChanged;

        public Mobile Me { get; private set; }

        public bool IsRunning { get; private set; }

        public BizButtonSetting BizButtonSetting
        {
            // Rebuilds the loader with useCache false once 600,000 ms (10 minutes) have passed
            // since the last API-backed load. That time stamp is set only after such a load, so
            // without an API client every read reloads from the store.
            get
            {
                // 10分に1回キャッシュ情報取得
                if ((DateTime.Now - _lastGetBizButtonSetting).TotalMilliseconds > (10 * 60 * 1000))
                {
                    _bizButtonSetting = new Lazy<BizButtonSetting>(() => GetBizButtonSetting(useCache: false));
                }

                return _bizButtonSetting?.Value;
            }
        }

        /// <summary>
        /// Me is set by a completed setup, CheckLicense or CheckDeviceLicense, and cleared by Stop
        /// or by a setup run that finds no mobile record.
        /// </summary>
        public bool IsLicensed => Me != null;

        /// <summary>
        /// Must run before StartAsync. It supplies the configuration and device id used by the API
        /// client, the uploader and CheckDeviceLicense, and it creates the local store that the
        /// settings methods lock on.
        /// </summary>
        public void Initialize(IConfiguration conf, string deviceId, bool enableGpsLogger = false, double outlierAccuracy = 100.0, double outlierSpeed = 0.0, bool useLocator = true)
        {
            _conf = conf;
            _deviceId = deviceId;
            _enableGpsLogger = enableGpsLogger;
            _outlierAccuracy = outlierAccuracy;
            _outlierSpeed = outlierSpeed;
            _useLocator = useLocator;
            _db = new LocalDb();
        }

        /// <summary>
        /// Runs on a thread-pool task under _runSync. A second call while running returns quietly
        /// when the same teamAuth object and mobile id are passed, and throws
        /// InvalidOperationException otherwise.
        /// </summary>
        public async Task StartAsync(IMLocaTeamAuth teamAuth, string mobileId, MLocaApiClient.IpEndpoint mgateAddress = null, Mobile mobile = null)
        {
            EventLogger.LogStartMedhot("MLocaBase.Start()");
            await Task.Run(async () =>
            {
                using (await _runSync.LockAsync())
                {
                    if (IsRunning)
                    {
                        if (_teamAuth != teamAuth || _mobileId != mobileId)
                        {
                            throw new InvalidOperationException("既に開始されています。");
                        }

                        return;
                    }

                    _teamAuth = teamAuth;

                    // The client's change events are forwarded through this class's own
                    // MobileChanged and MGateAddressChanged events.
                    _mlocaApi = new MLocaApiClient(_conf, _teamAuth, mobileId, mgateAddress, mobile);
                    _mlocaApi.MGateAddressChanged += OnMGateAddressChanged;
                    _mlocaApi.MobileChanged += OnMobileChanged;

                    _runSetupCompleted = false;

                    // New loaders, so settings fetched through the new client replace anything
                    // cached by an earlier session.
                    _bizButtonSetting = new Lazy<BizButtonSetting>(() => GetBizButtonSetting(useCache: false));
                    _deviceConf = new Lazy<DeviceConfiguration>(() => GetDeviceConfiguration(useCache: false));

                    _mobileId = mobileId;
                    try
                    {
                        // If setup returns false because no mobile record was found, IsRunning
                        // still becomes true with _runSetupCompleted false, which is the state the
                        // recovery loop retries. If setup throws, the exception is discarded and
                        // IsRunning stays false.
                        await InitializeBackgroundProcAsync().ConfigureAwait(false);
                        IsRunning = true;
                    }
                    catch
                    {
                    }

                    // 初期化が失敗してもリカバリループを起動
                    _recoveryCancellation = new CancellationTokenSource();
                    // Started after every start attempt, whether setup succeeded or not.
                    StartRecoveryLoop(_recoveryCancellation.Token);
                }
            });
            EventLogger.LogEndMedhot("MLocaBase.Start()");
        }

        /// <summary>
        /// Being async void, it returns to the caller at the first await that does not complete at
        /// once. Its errors are logged here rather than passed on.
        /// </summary>
        public async void Stop()
        {
            EventLogger.LogStartMedhot("MLocaBase.Stop()");
            try
            {
                using (await _runSync.LockAsync())
                {
                    // Cancelling both tokens ends the uploader's job and the recovery loop.
                    StopGpsUpload();
                    StopRecovery();
                    if (_tracer != null)
                    {
                        // Detached before the reference is dropped, so an error from the old
                        // tracer cannot clear IsRunning for a later session.
                        _tracer.GeolocatorError -= OnGeolocatorError;
                    }

                    _tracer = null;
                    _id = null;
                    _realTimeEventApi = null;
                    _mlocaApi = null;
                    _runSetupCompleted = false;
                    IsRunning = false;

                    _teamAuth = null;
                    Me = null;

                    _bizButtonSetting = null;
                    _deviceConf = null;
                    _lastGetBizButtonSetting = DateTime.MinValue;

                    _mobileId = null;
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError(
                    "MLocaXamarinSDK",
                    "モバロケサービスを停止処理中に予期しないエラーが発生しました。",
                    ex);
            }

            EventLogger.LogEndMedhot("MLocaBase.Stop()");
        }

        /// <summary>
        /// With useCache true it returns what the current loader holds, loading it on first read;
        /// with false it forces a new API request. It does not check the 10-minute age, and it
        /// returns null once Stop has cleared the loader.
        /// </summary>
        public BizButtonSetting GetMLocaBizButtonSetting(bool useCache = true)
        {
            if (!useCache)
            {
                _bizButtonSetting = new Lazy<BizButtonSetting>(() => GetBizButtonSetting(false));
            }

            return _bizButtonSetting != null ? _bizButtonSetting.Value : null;
        }

        /// <summary>
        /// Three cases. If more than 10,800,000 ms (3 hours) have passed since the last successful
        /// load, it forces an uncached reload. Otherwise, useCache false or a missing loader builds
        /// a loader that passes useCache through. Otherwise the existing loader is reused. Example:
        /// last load 2 hours ago, useCache true, loader present, so the cached list comes back
        /// without a request.
        /// </summary>
        public List<FilePlotSetting> GetMLocaFilePlotSettings(bool useCache = true)
        {
            if ((DateTime.Now - _lastGetFilePlotSetting).TotalMilliseconds > (3.0 * 60 * 60 * 1000))
            {
                _filePlotSetting = new Lazy<List<FilePlotSetting>>(() => GetFilePlotSettings(false));
            }
            else if (!useCache || _filePlotSetting == null)
            {
                _filePlotSetting = new Lazy<List<FilePlotSetting>>(() => GetFilePlotSettings(useCache));
            }

            return _filePlotSetting != null ? _filePlotSetting.Value : null;
        }

        /// <summary>
        /// Passes straight through to the API client, so StartAsync must have run and Stop must not
        /// have cleared the client.
        /// </summary>
        public bool GetEmagencyState()
        {
            return _mlocaApi.EmagencyState;
        }

        public void SetEmagencyState(bool emagency)
        {
            _mlocaApi.EmagencyState = emagency;
        }

        // **************************************************************************
        // バックグラウンド処理開始に伴う初期化
        // **************************************************************************
        private async Task<bool> InitializeBackgroundProcAsync()
        {
            // 初局動作確認とIP取得と端末情報取得のため
            var me = await _mlocaApi.GetMobileAsync(useCache: false).ConfigureAwait(false);
            // With no record, Me is cleared and IsLicensed turns false. _runSetupCompleted stays
            // false, so the recovery loop tries again on a later pass.
            if (me == null)
            {
                Me = null;
                return false;
            }

            Me = me;
            // Built from the fetched record's customer code and id.
            _id = new IdentityInfo()
            {
                CustomerCode = Me.CustomerCd,
                DeviceId = Me.Id,
                SystemType = "mloca"
            };

            // リアルタイムイベント通信の設定
            _realTimeEventApi = null;
            if (!string.IsNullOrEmpty(_conf.GetRealTimeApiBaseUri()))
            {
                _realTimeEventApi = new RealTimeEventApiClient(_conf.GetRealTimeApiBaseUri(), _teamAuth);
            }

            // GPS記録のストップ
            if (_gpsUploadCancellation != null)
            {
                // On a recovery rerun, the previous uploader's token is cancelled before a new
                // uploader replaces it.
                StopGpsUpload();
            }

            bool useBusLoca = false;
            try
            {
                // Any exception here is logged and leaves useBusLoca false; setup carries on.
                useBusLoca = GetDeviceConfiguration().UseBusLoca();
            }
            catch (Exception ex)
            {
                EventLogger.LogError(
                    "MLocaXamarinSDK",
                    "デバイス構成情報の取得に失敗しました。",
                    ex);
            }

            try
            {
                // Called only to refresh the stored copy and the 3-hour time stamp; the returned
                // list is discarded.
                GetFilePlotSettings();
            }
            catch (Exception ex)
            {
                EventLogger.LogError(
                    "MLocaXamarinSDK",
                    "画像プロット設定情報の取得に失敗しました。",
                    ex);
            }

            // GPS記録の開始
            _gpsUploadCancellation = new CancellationTokenSource();
            // The real-time client passed here may be null.
            _tracer = new GpsUploader(_id, _realTimeEventApi, _mlocaApi, _enableGpsLogger, _outlierAccuracy, _outlierSpeed, useBusLoca, _useLocator, _conf);
            _tracer.GeolocatorError += OnGeolocatorError;
            _tracer.Start(_gpsUploadCancellation.Token);
            // Set only after the uploader has started; an exception at any earlier step leaves it
            // false.
            _runSetupCompleted = true;
            return true;
        }

        /// <summary>
        /// The recovery loop retries only while IsRunning is true, so no further retries happen
        /// after this. A new StartAsync call will also run its full setup instead of returning
        /// early.
        /// </summary>
        private void OnGeolocatorError(object sender, EventArgs e)
        {
            if (IsRunning)
            {
                IsRunning = false;
            }
        }

        // **************************************************************************
        // リカバリループ
        // **************************************************************************
        private async void StartRecoveryLoop(CancellationToken token)
        {
            // Each pass checks for cancellation, reruns setup if it is pending, then waits 30
            // seconds. Unexpected errors are logged and end the loop.
            try
            {
                await Task.Run(async () =>
                {
                    while (true)
                    {
                        try
                        {
                            token.ThrowIfCancellationRequested();

                            // 初期化が失敗していれば再実行
                            if (IsRunning && !_runSetupCompleted)
                            {
                                EventLogger.LogDebug("MLocaXamarinSDK", "サービス開始リカバリ");
                                try
                                {
                                    // The bool result is ignored. IsRunning becomes true either
                                    // way, and _runSetupCompleted alone decides whether the next
                                    // pass retries.
                                    await InitializeBackgroundProcAsync();
                                    IsRunning = true;
                                }
                                catch (Exception ex)
                                {
                                    EventLogger.LogError(
                                        "MLocaXamarinSDK",
                                        "バックグラウンド処理の初期化に失敗。",
                                        ex);
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Reached only when cancellation is seen at the top of a pass. A
                            // cancellation during the 30-second wait leaves through the outer
                            // catch instead, without calling Stop.
                            EventLogger.LogDebug("MLocaXamarinSDK", "サービス開始リカバリ 中止");
                            Stop();
                            await Task.Delay(3 * 1000, token); // 処理が中断してからStop()を呼ばれるのを少し待つ
                            throw;
                        }

                        // 30秒に一回状態を確認する
                        await Task.Delay(30 * 1000, token);
                    }
                }, token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                EventLogger.LogError(
                    "MLocaXamarinSDK",
                    "バックグラウンド処理中に予期しないエラーが発生しました。",
                    ex);
            }
        }

        /// <summary>
        /// Cancels, then forgets the source; a second call finds null and does nothing.
        /// </summary>
        private void StopRecovery()
        {
            if (_recoveryCancellation != null)
            {
                _recoveryCancellation.Cancel();
            }

            _recoveryCancellation = null;
        }

        private void StopGpsUpload()
        {
            if (_gpsUploadCancellation != null)
            {
                _gpsUploadCancellation.Cancel();
            }

            _gpsUploadCancellation = null;
        }

        /// <summary>
        /// Asks the API with the caller's useCache and writes a fresh result to the store, where a
        /// failed write is rolled back and ignored. If the API call fails, the stored copy is used;
        /// only when none exists is the original exception rethrown and logged. Without an API
        /// client nothing is tried. Every failed path installs a new loader and returns null.
        /// </summary>
        private DeviceConfiguration GetDeviceConfiguration(bool useCache = true)
        {
            try
            {
                if (_mlocaApi != null)
                {
                    DeviceConfiguration conf;
                    try
                    {
                        conf = _mlocaApi.GetDeviceConfiguration(useCache: useCache);
                        lock (_db.Sync)
                        {
                            try
                            {
                                _db.BeginTran();
                                _db.UpdateDeviceConfiguration(conf);
                                _db.Commit();
                            }
                            catch
                            {
                                _db.RollBack();
                            }
                        }
                    }
                    catch
                    {
                        conf = _db.GetDeviceConfiguration();

                        if (conf == null)
                        {
                            throw;
                        }
                    }

                    // Only a result from the API or the store moves the time stamp.
                    _lastGetDeviceConf = DateTime.Now;
                    return conf;
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError(
                    "MLocaXamarinSDK",
                    "業務ボタン情報の取得に失敗しました。",
                    ex);
            }

            _deviceConf = new Lazy<DeviceConfiguration>(() => GetDeviceConfiguration(useCache));
            return null;
        }

        /// <summary>
        /// Takes the buttons from the device configuration, so it makes the same API call. Any
        /// exception there, including one from a null configuration, falls back to the stored
        /// setting. Without an API client it reads only the store and throws when nothing was
        /// saved. Failures are logged, a new loader is installed and null is returned.
        /// </summary>
        private BizButtonSetting GetBizButtonSetting(bool useCache = true)
        {
            try
            {
                BizButtonSetting setting;
                if (_mlocaApi != null)
                {
                    try
                    {
                        setting = GetDeviceConfiguration(useCache).BizButtonSetting;
                        lock (_db.Sync)
                        {
                            try
                            {
                                _db.BeginTran();
                                _db.UpdateBizButtonSetting(setting);
                                _db.Commit();
                            }
                            catch
                            {
                                _db.RollBack();
                            }
                        }
                    }
                    catch
                    {
                        setting = _db.GetBizButtonSetting();
                        if (setting == null)
                        {
                            throw;
                        }
                    }

                    _lastGetBizButtonSetting = DateTime.Now;
                }
                else
                {
                    setting = _db.GetBizButtonSetting();
                    if (setting == null)
                    {
                        throw new Exception("前回取得情報なし。");
                    }
                }

                return setting;
            }
            catch (Exception ex)
            {
                EventLogger.LogError(
                    "MLocaXamarinSDK",
                    "業務ボタン情報の取得に失敗しました。",
                    ex);
            }

            _bizButtonSetting = new Lazy<BizButtonSetting>(() => GetBizButtonSetting(useCache));
            return null;
        }

        /// <summary>
        /// Follows the same pattern as the device configuration: save a fresh list in a
        /// transaction, fall back to the stored list on failure, and rethrow only when nothing is
        /// stored. With no API client, or on final failure, a new loader is installed and null is
        /// returned.
        /// </summary>
        private List<FilePlotSetting> GetFilePlotSettings(bool useCache = true)
        {
            try
            {
                if (_mlocaApi != null)
                {
                    List<FilePlotSetting> setting;
                    try
                    {
                        setting = _mlocaApi.GetFilePlotSettings(useCache: useCache);
                        lock (_db.Sync)
                        {
                            try
                            {
                                _db.BeginTran();
                                _db.UpdateFilePlotSetting(setting);
                                _db.Commit();
                            }
                            catch
                            {
                                _db.RollBack();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        setting = _db.GetFilePlotSettings();
                        if (setting == null)
                        {
                            throw;
                        }
                    }

                    _lastGetFilePlotSetting = DateTime.Now;
                    return setting;
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError(
                    "MLocaXamarinSDK",
                    "画像プロット設定情報の取得に失敗しました。",
                    ex);
            }

            _filePlotSetting = new Lazy<List<FilePlotSetting>>(() => GetFilePlotSettings(useCache));
            return null;
        }

        // **************************************************************************
        // 利用状態確認
        // **************************************************************************
        public bool CheckLicense()
        {
            // Needs the API client from StartAsync and bypasses its cache. Me is filled only when
            // it is still null, so an existing record is not replaced here.
            var me = _mlocaApi.GetMobile(useCache: false);

            if (me != null && Me == null)
            {
                Me = me;
            }

            return me != null;
        }

        public Mobile CheckDeviceLicense()
        {
            // Looks the record up by the device id from Initialize. Unlike CheckLicense, it
            // replaces Me whenever the ids differ. Example: Me.Id is "A" and the lookup returns
            // "B", so Me becomes the new record. A null lookup leaves Me untouched and returns
            // null.
            var me = _mlocaApi.GetMobileByDeviceId(_deviceId);

            if (me != null)
            {
                if (Me == null || Me.Id != me.Id)
                {
                    Me = me;
                }
            }

            return me;
        }

        // **************************************************************************
        // 位置情報
        // **************************************************************************
        public PositionAt GetLatestPosition()
        {
            // Needs an uploader, which exists only after a completed setup and until Stop.
            return _tracer.GetLatestPosition();
        }

        public PositionAt UploadNow()
        {
            // Blocks the calling thread until the uploader's async upload finishes.
            return _tracer.UploadNowAsync().GetAwaiter().GetResult();
        }

        // **************************************************************************
        // 状態アップロード
        // **************************************************************************
        public void UploadButtonState(DateTimeOffset tp, string key, int btnNo, string btnName, PositionAt pos)
        {
            // Runs the async upload on the thread pool and blocks; failures surface as an
            // AggregateException from Wait.
            Task.Run(async () => await UploadButtonStateAsync(tp, key, btnNo, btnName, pos)).Wait();
        }

        /// <summary>
        /// Reverse-geocodes a given position, uploads the button press to the MLoca API, then sends
        /// a real-time event if a client exists. Geocoding errors are logged and leave the address
        /// null. MLoca API errors propagate. Real-time errors are logged and swallowed, except
        /// cancellation, which is logged as a warning and rethrown.
        /// </summary>
        public async Task UploadButtonStateAsync(DateTimeOffset tp, string key, int btnNo, string btnName, PositionAt pos, CancellationToken ct = default(CancellationToken))
        {
            Placemark addr = null;

            // アドレス情報の取得
            if (pos != null)
            {
                try
                {
                    var addresses = await Geocoding.GetPlacemarksAsync(pos.Latitude, pos.Longitude).ConfigureAwait(false);
                    addr = System.Linq.Enumerable.FirstOrDefault(addresses);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(
                        "MLocaXamarinSDK",
                        "逆GEOに失敗しました。",
                        ex);
                }
            }
            else
            {
                // Without a position, no geocoding is attempted and a placeholder is sent, holding
                // the current UTC time, GPS status 0 and the latest battery level.
                pos = new PositionAt()
                {
                    Time = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffK"),
                    GpsStatus = 0,
                    BatteryLevel = _conf.GetLatestBatteryLevel(),
                };
            }

            Address address = null;
            if (addr != null)
            {
                // Copies the first placemark's fields one for one into the API's address model.
                address = new Address()
                {
                    AdminArea = addr.AdminArea,
                    CountryCode = addr.CountryCode,
                    CountryName = addr.CountryName,
                    FeatureName = addr.FeatureName,
                    Locality = addr.Locality,
                    PostalCode = addr.PostalCode,
                    SubAdminArea = addr.SubAdminArea,
                    SubLocality = addr.SubLocality,
                    SubThoroughfare = addr.SubThoroughfare,
                    Thoroughfare = addr.Thoroughfare
                };
            }

            // MLoca共通API
            int? licenseType = await _mlocaApi.UploadButtonStateAsync(_id, btnNo, pos, address, ct);

            try
            {
                if (_realTimeEventApi == null)
                {
                    return;
                }

                // The license type returned by the MLoca upload shapes the event: null counts as
                // 0, and 0 blanks the button name. Example: null becomes 0, giving btnName "" and
                // btnNo "0"; a returned 2 keeps the name and sends btnNo "2".
                if (!licenseType.HasValue)
                {
                    licenseType = 0;
                }

                if (licenseType == 0)
                {
                    btnName = string.Empty;
                }

                await _realTimeEventApi.UploadEventAsync(_id, tp, key,
                    new
                    {
                        btnName = btnName,
                        btnNo = licenseType.ToString()
                    }, pos, ct);
            }
            catch (OperationCanceledException ex)
            {
                EventLogger.LogWarn("MLocaXamarinSDK", "MLocaBase.UploadButtonState() (operation timeout.) ");
                throw ex;
            }
            catch (Exception ex)
            {
                EventLogger.LogError(
                    "MLocaXamarinSDK",
                    "MLocaBase.UploadButtonState()でエラーが発生。",
                    ex);
            }
        }

        // **************************************************************************
        // ユーザーデータ参照／編集
        // **************************************************************************
        public int GetMyState(bool useCache = true)
        {
            try
            {
                // Takes the API value first and saves it to the store, where a failed save is
                // rolled back and ignored. If the API call fails, the last saved state is
                // returned; with none saved, the API exception is rethrown.
                int state = _mlocaApi.GetMobileState(useCache);
                lock (_db.Sync)
                {
                    try
                    {
                        _db.BeginTran();
                        _db.UpdateMobileState(state);
                        _db.Commit();
                    }
                    catch
                    {
                        _db.RollBack();
                    }
                }

                return state;
            }
            catch
            {
                int? state = _db.GetMobileState();
                if (!state.HasValue)
                {
                    throw;
                }

                return state.Value;
            }
        }

        public void EditMyNo(string newNo)
        {
            // EditMyNo and EditMyName share one API call, each passing null in the other
            // argument's place.
            _mlocaApi.EditMobile(newNo, null);
        }

        public void EditMyName(string newName)
        {
            _mlocaApi.EditMobile(null, newName);
        }

        // **************************************************************************
        // GPS動作制御
        // **************************************************************************
        public string GetGpsLog()
        {
            // Always writes the header line, then one line per stored position when an uploader
            // exists; before setup or after Stop only the header is returned.
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(PositionAtEx.GetCsvHeader);

            if (_tracer != null)
            {
                var infos = _tracer.GetPositionInfos();
                foreach (var info in infos)
                {
                    sb.AppendLine(info.GetCsvString);
                }
            }

            return sb.ToString();
        }

        public void ClearGpsLog()
        {
            if (_tracer != null)
            {
                _tracer.DeletePositionInfos();
            }
        }

        // **************************************************************************
        // システム通知
        // **************************************************************************
        public void PostMessageRead(string messageId)
        {
            _mlocaApi.PostMessageRead(messageId);
        }

        public void DeleteSavedMaster()
        {
            // Unlike the settings writers, a failure here is rolled back and rethrown to the
            // caller.
            lock (_db.Sync)
            {
                try
                {
                    _db.BeginTran();
                    _db.DeleteMasterAll();
                    _db.Commit();
                }
                catch
                {
                    _db.RollBack();
                    throw;
                }
            }
        }

        public bool IsGpsListening()
        {
            return _tracer != null ? _tracer.IsListening() : false;
        }

        public void PauseGps()
        {
            // Stored as well as applied, so an uploader created by a later setup run starts in the
            // same mode.
            _useLocator = false;
            if (_tracer != null)
            {
                _tracer.Pause();
            }
        }

        public void RestartGps()
        {
            _useLocator = true;
            if (_tracer != null)
            {
                _tracer.Restart();
            }
        }

        private void OnMobileChanged(object sender, IMLocaApiCelint.MobileChangedEventArgs e)
        {
            try
            {
                // Re-raises the client's event with this instance as sender. Exceptions from
                // subscribers are swallowed, so they do not propagate back to the code that raised
                // the client event.
                MobileChanged?.Invoke(this, new IMLoca.MobileChangedEventArgs(e.Mobile));
            }
            catch
            {
            }
        }

        private void OnMGateAddressChanged(object sender, IMLocaApiCelint.MGateAddressChangedEventArgs e)
        {
            try
            {
                // Splits the endpoint into address and port for the public event arguments;
                // subscriber exceptions are swallowed the same way.
                MGateAddressChanged?.Invoke(this, new IMLoca.MGateAddressChangedEventArgs(address: e.Endpoint.Address, port: e.Endpoint.Port));
            }
            catch
            {
            }
        }
    }
}
