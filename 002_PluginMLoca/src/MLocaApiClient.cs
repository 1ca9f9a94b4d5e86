/*
 * Talks to a remote service over HTTP and UDP. It fetches and caches the mobile record, its button
 * state, device configuration, file plot settings and the MGate server endpoint, and sends
 * position reports either as JSON over HTTP or as a binary datagram over UDP to that endpoint.
 * Every HTTP call goes through GetHttpClient, which shares one HttpClient and refreshes its
 * Authorization header from the auth object's token before each request. Results are kept in
 * private fields that later calls with useCache read back, and changes are announced through
 * MobileChanged and MGateAddressChanged. Most async methods have a blocking wrapper, and several
 * async methods themselves call the blocking GetMobile or GetMGateAddress.
 */
using Newtonsoft.Json;
using Plugin.MLoca.Models;
using Plugin.MLoca.Models.MGate;
using Plugin.MLoca.Net;
using Plugin.MLoca.Net.Http;
using Plugin.MLoca.Net.Udp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.MLoca
{
    /// <summary>
    /// Cache fields and the shared clients are read and written without locking, so concurrent
    /// calls may overwrite each other's cached results.
    /// </summary>
    public class MLocaApiClient : IMLocaApiCelint
    {
        /// <summary>
        /// Server endpoint with an age limit. IsExpired is true once more than the interval in
        /// seconds has passed since construction or the last ResetCachedTime. With 1800, an
        /// endpoint cached at 10:00:00 is still valid at 10:30:00, because elapsed 1800 is not
        /// greater than 1800, and is expired at 10:30:01.
        /// </summary>
        public class IpEndpoint
        {
            private DateTime _cachedTime = default!;
            private int _cacheInterval = 0;  // Second
            /// <summary>
            /// Address and Port are filled by GetMGateAddressAsync from the ServerInfos response.
            /// </summary>
            public string Address { get; set; } = default!;
            public int Port { get; set; } = 0;
            public bool IsExpired
            {
                get
                {
                    // Uses local DateTime.Now, so a change of the device clock moves the expiry as
                    // well.
                    return (DateTime.Now - _cachedTime).TotalSeconds > _cacheInterval;
                }
            }
            /// <summary>
            /// Setting the time to DateTime.MinValue makes the elapsed time huge, so IsExpired
            /// reads true for any realistic interval and the next GetMGateAddressAsync fetches
            /// again.
            /// </summary>
            public void SetExpire()
            {
                _cachedTime = DateTime.MinValue;
            }
            /// <summary>
            /// A new endpoint counts as valid for cacheInterval seconds from the moment it is
            /// built.
            /// </summary>
            public IpEndpoint(int cacheInterval = 1800)
            {
                _cacheInterval = cacheInterval;
                _cachedTime = DateTime.Now;
            }
            /// <summary>
            /// Used when a refresh fails, so the old endpoint gets a full new interval before the
            /// next fetch attempt.
            /// </summary>
            public void ResetCachedTime()
            {
                _cachedTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Created lazily by GetUdpClient on the first UDP send.
        /// </summary>
        private IUdpClient _udpClient = default!;
        private IMLocaTeamAuth _accountApi;
        /// <summary>
        /// A null or empty id makes GetMobileAsync clear the cached mobile and return null without
        /// sending a request.
        /// </summary>
        private string? _mobileId = default!;
        private IConfiguration _conf;
        /// <summary>
        /// Cached mobile record. The fetch and edit methods set it, and GetMobileAsync returns it
        /// when useCache is true or when a fetch fails.
        /// </summary>
        private Mobile? _mobile = default!;
        /// <summary>
        /// Last known button state; null means unknown, so GetMobileStateAsync must fetch.
        /// UploadButtonStateAsync responses update it too.
        /// </summary>
        private int? _mobileState = default!;
        private DeviceConfiguration _deviceConf = default!;
        /// <summary>
        /// May be supplied by the caller. The constructor marks it expired so it is fetched once,
        /// yet it stays as the fallback if that fetch fails.
        /// </summary>
        private IpEndpoint? _mgateAddress = default!;
        private List<FilePlotSetting>? _filePlotSettings = default!;
        /// <summary>
        /// Holds only 0 or 1 through EmagencyState and is sent as the value of event 0x02 in both
        /// upload methods.
        /// </summary>
        private byte _emagency = 0;
        /// <summary>
        /// Shared, lazily built client; GetHttpClient keeps its Authorization header in step with
        /// the current token.
        /// </summary>
        private HttpClient _httpClient = default!;

        public event EventHandler<IMLocaApiCelint.MGateAddressChangedEventArgs> MGateAddressChanged = default!;
        public event EventHandler<IMLocaApiCelint.MobileChangedEventArgs> MobileChanged = default!;

        /// <summary>
        /// Only the byte value 1 reads as true; the setter writes 1 for true and 0 for false.
        /// </summary>
        public bool EmagencyState
        {
            get
            {
                if (_emagency == 1)
                    return true;
                return false;
            }

            set
            {
                if (value)
                    _emagency = 1;
                else
                    _emagency = 0;
            }
        }


        /// <summary>
        /// Stores the dependencies without making any request; a supplied mobile becomes the cache
        /// that GetMobileAsync(true) returns.
        /// </summary>
        public MLocaApiClient(IConfiguration conf, 
            IMLocaTeamAuth accountApi, 
            string mobileId, 
            IpEndpoint? mgateAddress = null, 
            Mobile? mobile = null)
        {
            _conf = conf;
            _accountApi = accountApi;
            _mobileId = mobileId;
            _mgateAddress = mgateAddress;
            if (_mgateAddress != null)
                _mgateAddress.SetExpire();
            _mobile = mobile;
        }

        /// <summary>
        /// Blocks the calling thread on the async version; GetResult rethrows the original
        /// exception rather than an AggregateException.
        /// </summary>
        public Mobile? GetMobile(bool useCache = true)
        {
            return GetMobileAsync(useCache).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Returns the cache when allowed; otherwise it fetches by _mobileId, caches the result and
        /// raises MobileChanged. If the request or parsing fails while a mobile is cached, that
        /// older record is returned even with useCache false. Only with no cache does the exception
        /// reach the caller.
        /// </summary>
        public async Task<Mobile?> GetMobileAsync(bool useCache = true)
        {
            if (useCache && _mobile != null)
                return _mobile;

            // Handler exceptions are swallowed here, so an exception from a subscriber does not
            // stop the null result.
            if (string.IsNullOrEmpty(_mobileId))
            {
                try
                {
                    _mobile = null;
                    MobileChanged?.Invoke(this, new IMLocaApiCelint.MobileChangedEventArgs(null));
                }
                catch { }
                return null;
            }

            var http = GetHttpClient();

            try
            {
                // Prints the request path to the console; a similar trace line comes before every
                // request in this class.
                Console.WriteLine("DACHECK|@M@|API|" + $"/v1/Mobile?mobileId={_mobileId}");
                var ret = await http.GetAsync($"{_conf.GetMlocaApiBaseUri()}/v1/Mobile?mobileId={_mobileId}").ConfigureAwait(false);
                var str = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);

                // A 404 means no such mobile only when the body parses as an ErrorInfo with code
                // mobileNotFound; any other 404 body falls through to the non-OK check and throws.
                if (ret.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    try
                    {
                        var errInfo = JsonConvert.DeserializeObject<ErrorInfo>(str);
                        if (errInfo != null && errInfo.Code == "mobileNotFound")
                        {
                            _mobile = null;
                            // Unlike the other MobileChanged calls, this one has no try of its
                            // own. A handler exception reaches the outer catch, which rethrows
                            // because _mobile was just cleared.
                            MobileChanged?.Invoke(this, new IMLocaApiCelint.MobileChangedEventArgs(null));
                            return null;
                        }
                    }
                    catch { }
                }

                // The raw response body becomes the exception message.
                if (ret.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(str);

                var template = new {
                    mobileID = string.Empty,
                    mobileNo = string.Empty,
                    mobileType = string.Empty,
                    name = string.Empty,
                    customerCd = string.Empty
                };

                // JSON properties are matched by name to the fields of the template's anonymous
                // type.
                var result = JsonConvert.DeserializeAnonymousType(str, template)!;

                // Replaces the cache even when the record is unchanged, and MobileChanged is
                // raised on every successful fetch.
                _mobile = new Mobile(result.mobileID, result.mobileNo, result.name, result.customerCd) { };

                try
                {
                    MobileChanged?.Invoke(this, new IMLocaApiCelint.MobileChangedEventArgs(_mobile));
                }
                catch { }

                return _mobile;
            }
            catch (Exception)
            {
                if (_mobile != null)
                    return _mobile;
                else
                    throw;
            }
        }

        public Mobile? GetMobileByDeviceId(string deviceId)
        {
            return GetMobileByDeviceIdAsync(deviceId).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Looks up the mobile tied to a device id and stores it as the cached mobile, so later
        /// GetMobile(true) calls return this record. There is no cached fallback: failures are
        /// written to the console and rethrown.
        /// </summary>
        public async Task<Mobile?> GetMobileByDeviceIdAsync(string deviceId)
        {
            var http = GetHttpClient();

            try
            {
                Console.WriteLine("DACHECK|@M@|API|" + $"/v1/Mobile/Device?deviceId={deviceId}");
                var ret = await http.GetAsync($"{_conf.GetMlocaApiBaseUri()}/v1/Mobile/Device?deviceId={deviceId}").ConfigureAwait(false);
                var str = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (ret.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    try
                    {
                        var errInfo = JsonConvert.DeserializeObject<ErrorInfo>(str);
                        if (errInfo != null && errInfo.Code == "mobileNotFound")
                        {
                            // A device that is not found clears the shared cache too, so the next
                            // GetMobile(true) fetches by _mobileId.
                            _mobile = null;
                            MobileChanged?.Invoke(this, new IMLocaApiCelint.MobileChangedEventArgs(null));
                            return null;
                        }
                    }
                    catch { }
                }

                if (ret.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(str);

                var template = new {
                    mobileID = string.Empty,
                    mobileNo = string.Empty,
                    mobileType = string.Empty,
                    name = string.Empty,
                    customerCd = string.Empty
                };

                var result = JsonConvert.DeserializeAnonymousType(str, template)!;

                _mobile = new Mobile(result.mobileID, result.mobileNo, result.name, result.customerCd) { };

                try
                {
                    MobileChanged?.Invoke(this, new IMLocaApiCelint.MobileChangedEventArgs(_mobile));
                }
                catch { }

                return _mobile;
            }
            catch(Exception ex)
            {
                Console.WriteLine("MLocaApiClient|error=" + ex.Message + Environment.NewLine + ex.StackTrace);
                throw;
            }
        }

        public int GetMobileState(bool useCache = true)
        {
            return GetMobileStateAsync(useCache).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Returns -1 when there is no mobile, when it has no id, or when the service reports
        /// mobileNotFound. The cached value may come from this method or from
        /// UploadButtonStateAsync.
        /// </summary>
        public async Task<int> GetMobileStateAsync(bool useCache = true)
        {
            if (useCache && _mobileState.HasValue)
                return (int)_mobileState;

            var http = GetHttpClient();

            try
            {
                // Blocking call inside an async method; it may return the cached mobile or fetch
                // one by _mobileId.
                var mobile = GetMobile(true);
                if(mobile == null || string.IsNullOrEmpty(mobile.Id))
                    return -1;

                Console.WriteLine("DACHECK|@M@|API|" + $"/v1/MobileState/ButtonState?mobileID={mobile.Id}");
                var ret = await http.GetAsync($"{_conf.GetMlocaApiBaseUri()}/v1/MobileState/ButtonState?mobileID={mobile.Id}").ConfigureAwait(false);
                var str = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (ret.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    try
                    {
                        var errInfo = JsonConvert.DeserializeObject<ErrorInfo>(str);
                        if (errInfo != null && errInfo.Code == "mobileNotFound")
                            return -1;
                    }
                    catch { }
                }

                if (ret.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(str);

                var template = new {
                    mobileID = string.Empty,
                    buttonState = string.Empty
                };

                var result = JsonConvert.DeserializeAnonymousType(str, template)!;

                // A missing or non-numeric buttonState makes int.Parse throw, and the cached state
                // then stays as it was.
                _mobileState = int.Parse(result.buttonState);
                return (int)_mobileState;
            }
            catch (Exception)
            {
                throw;
            }
        }


        public DeviceConfiguration? GetDeviceConfiguration(bool useCache = true)
        {
            return GetDeviceConfigurationAsync(useCache).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Any 404 returns null and keeps an earlier cached configuration untouched.
        /// </summary>
        public async Task<DeviceConfiguration?> GetDeviceConfigurationAsync(bool useCache = true)
        {
            if (useCache && _deviceConf != null)
                return _deviceConf;

            var http = GetHttpClient();

            try
            {
                Console.WriteLine("DACHECK|@M@|API|" + "/v1/DeviceConfigurations");
                var ret = await http.GetAsync($"{_conf.GetMlocaApiBaseUri()}/v1/DeviceConfigurations").ConfigureAwait(false);
                var str = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (ret.StatusCode == System.Net.HttpStatusCode.NotFound)
                    return null;

                if (ret.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(str);

                var template = new {
                    bizButtonSetting = new {
                        customerCd = string.Empty,
                        btnCount = 0,
                        btn01Name = string.Empty,
                        btn02Name = string.Empty,
                        btn03Name = string.Empty,
                        btn04Name = string.Empty,
                        btn05Name = string.Empty,
                        btn06Name = string.Empty,
                        btn07Name = string.Empty,
                        btn08Name = string.Empty,
                        btn09Name = string.Empty,
                        btn10Name = string.Empty
                    },
                    optionFuncs = new int[0]
                };

                var result = JsonConvert.DeserializeAnonymousType(str, template)!;

                var bizButtonBody = result.bizButtonSetting;

                _deviceConf = new DeviceConfiguration();
                // The ten button names always fill a ten-entry array in order btn01 to btn10.
                // btnCount is passed on as received.
                _deviceConf.BizButtonSetting = new BizButtonSetting(
                    bizButtonBody.customerCd,
                    bizButtonBody.btnCount,
                    new string[] {
                        bizButtonBody.btn01Name,
                        bizButtonBody.btn02Name,
                        bizButtonBody.btn03Name,
                        bizButtonBody.btn04Name,
                        bizButtonBody.btn05Name,
                        bizButtonBody.btn06Name,
                        bizButtonBody.btn07Name,
                        bizButtonBody.btn08Name,
                        bizButtonBody.btn09Name,
                        bizButtonBody.btn10Name
                    }
                );
                _deviceConf.OptionFuncs = result.optionFuncs;
                return _deviceConf;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Mobile? EditMobile(string newNo, string newName)
        {
            return EditMobileAsync(newNo, newName).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Forces a fresh GetMobile, which can still fall back to the cache, then posts the edit. A
        /// null or empty newNo or newName keeps the current value, so a field cannot be cleared
        /// this way. If no mobile is available at all, reading mobile.Id throws.
        /// </summary>
        public async Task<Mobile?> EditMobileAsync(string newNo, string newName)
        {
            var mobile = GetMobile(false);

            var http = GetHttpClient();

            var content = new StringContent(
                JsonConvert.SerializeObject(new
                {
                    mobileID = mobile!.Id,
                    mobileNo = string.IsNullOrEmpty(newNo) ? mobile!.No : newNo,
                    name = string.IsNullOrEmpty(newName) ? mobile!.Name : newName
                }),
                Encoding.UTF8,
                "application/json");

            Console.WriteLine("DACHECK|@M@|API|" + "/v1.0/Mobile/Edit");
            var ret = await http.PostAsync($"{_conf.GetMlocaApiBaseUri()}/v1.0/Mobile/Edit", content).ConfigureAwait(false);
            var str = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (ret.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception(str);

            var template = new {
                mobileID = string.Empty,
                mobileNo = string.Empty,
                name = string.Empty
            };

            var result = JsonConvert.DeserializeAnonymousType(str, template)!;

            // The edit response carries no customer code, so it is taken from the record fetched
            // before the edit.
            _mobile = new Mobile(result.mobileID, result.mobileNo, result.name, mobile!.CustomerCd) { };

            try
            {
                MobileChanged?.Invoke(this, new IMLocaApiCelint.MobileChangedEventArgs(_mobile));
            }
            catch { }
            return _mobile;
        }

        public int? UploadButtonState(IdentityInfo id, int buttonState, PositionAt pos, Address address)
        {
            return UploadButtonStateAsync(id, buttonState, pos, address).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Posts the button state with the current position as JSON and returns the state the
        /// service sends back. Events are added in a fixed order: button state, GPS status from
        /// pos, then the _emagency byte. The cancellation token covers the POST only, not reading
        /// the response.
        /// </summary>
        public async Task<int?> UploadButtonStateAsync(IdentityInfo id, int buttonState, PositionAt pos, Address address, CancellationToken ct = default)
        {
            var http = GetHttpClient();

            var events = new List<EventDate>();

            events.Add(new EventDate(0x06, Convert.ToByte(buttonState)));
            events.Add(new EventDate(0x07, pos.GpsStatus));
            events.Add(new EventDate(0x02, _emagency));

            // A missing heading is sent as 0, and Convert.ToUInt16 throws OverflowException for a
            // heading or speed outside 0 to 65535.
            var p = new OxA3 {
                MobileId = Convert.ToUInt64(id.DeviceId),
                Address = address,
                Direction = pos.Heading == null ? (ushort)0 : Convert.ToUInt16(pos.Heading.Value),
                Latitude = pos.Latitude,
                Longitude = pos.Longitude,
                Altitude = pos.Altitude,
                GpsTime = pos.Time,
                Speed = Convert.ToUInt16((object)pos.Speed),
                Accuracy = pos.Accuracy,
                Events = new List<EventDate>(events),
                BatteryLevel = pos.BatteryLevel
            };

            var content = new StringContent(JsonConvert.SerializeObject(p), Encoding.UTF8, "application/json");

            Console.WriteLine("DACHECK|@M@|API|" + "/v1.0/MobileState");
            var ret = await http.PostAsync($"{_conf.GetMlocaApiBaseUri()}/v1.0/MobileState", content, ct).ConfigureAwait(false);
            var str = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (ret.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception(str);

            var template = new
            {
                evt = new[] {
                    new { id = string.Empty, val = string.Empty }
                }
            };
            var result = JsonConvert.DeserializeAnonymousType(str, template)!;
            // Takes the first returned event whose id is the string "6" and caches its parsed
            // value. If no event matches, the earlier cached state is returned, which can be null.
            for (var i = 0; i < result.evt.Length; i++)
            {
                if(result.evt[i].id == "6")
                {
                    _mobileState = int.Parse(result.evt[i].val);
                    break;
                }
            }

            return _mobileState;
        }

        /// <summary>
        /// Runs the async call on the thread pool and waits; unlike the other wrappers, a failure
        /// surfaces here as an AggregateException.
        /// </summary>
        public void PostMessageRead(string messageId)
        {
            Task.Run(async () => {
                await PostMessageReadAsync(messageId);
            }).Wait();
        }
        /// <summary>
        /// Marks a message as read for the mobile fetched fresh with GetMobile(false); a non-OK
        /// reply throws with the body text.
        /// </summary>
        public async Task PostMessageReadAsync(string messageId)
        {
            var mobile = GetMobile(false);

            var http = GetHttpClient();

            var content = new StringContent(
                JsonConvert.SerializeObject(new
                {
                    mobileID = mobile!.Id,
                    messageId = messageId
                }),
                Encoding.UTF8,
                "application/json");

            Console.WriteLine("DACHECK|@M@|API|" + "/v1.0/Message/ReadStatus");
            var ret = await http.PostAsync($"{_conf.GetMlocaApiBaseUri()}/v1.0/Message/ReadStatus", content).ConfigureAwait(false);
            var str = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (ret.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception(str);
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task. It resolves the endpoint with
        /// the blocking GetMGateAddress, packs the position into an OxA2 payload, wraps it in a
        /// Notify frame and sends the bytes as one UDP datagram. Any exception is caught and
        /// dropped, including one from a null endpoint when the customer is not found, so the
        /// caller cannot tell whether anything was sent.
        /// </summary>
        public Task UploadLocationAsync(IdentityInfo id, PositionAt pos, Address address)
        {
            try
            {
                var mgateAddr = GetMGateAddress();
                var udp = GetUdpClient();

                var events = new List<EventDate>();

                // Same event order as the button upload, but the first event is code 0x01 with the
                // fixed value 1 instead of the button state.
                events.Add(new EventDate(0x01, Convert.ToByte(1)));
                events.Add(new EventDate(0x07, pos.GpsStatus));
                events.Add(new EventDate(0x02, _emagency));

                var p = new OxA2 {
                    MobileId = Convert.ToUInt64(id.DeviceId),
                    Address = address,
                    Direction = pos.Heading == null ? (ushort)0 : Convert.ToUInt16(pos.Heading.Value),
                    Latitude = pos.Latitude,
                    Longitude = pos.Longitude,
                    Altitude = pos.Altitude,
                    GpsTime = pos.Time,
                    Speed = Convert.ToUInt16((object)pos.Speed),
                    Accuracy = pos.Accuracy,
                    Events = new List<EventDate>(events),
                    BatteryLevel = pos.BatteryLevel
                };

                var datagram = new Notify(0x01, 0x0001, 0x00, PRIORITY.PRIORITY_LOW, p.ToBytes()).ToBytes();
                udp.Send(datagram, datagram.Length, new IPEndPoint(mgateAddr.Address, mgateAddr.Port));

                Plugin.XamarinUtil.Logging.EventLogger.LogTrace("MLocaXamarinSDK", $"Send Location Data To MGate {datagram.Length} bytes");
            }catch(Exception)
            {
            }

            return Task.CompletedTask;
        }

        public IpEndpoint GetMGateAddress()
        {
            return GetMGateAddressAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns the cached endpoint while it is unexpired and otherwise fetches it. A
        /// customerNotFound 404 returns null and leaves the cache alone.
        /// </summary>
        public async Task<IpEndpoint> GetMGateAddressAsync()
        {
            if (_mgateAddress != null && !_mgateAddress.IsExpired)
                return _mgateAddress;

            var http = GetHttpClient();

            try
            {
                Console.WriteLine("DACHECK|@M@|API|" + "/v1/ServerInfos");
                var ret = await http.GetAsync($"{_conf.GetMlocaApiBaseUri()}/v1/ServerInfos").ConfigureAwait(false);
                var str = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (ret.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    try
                    {
                        var errInfo = JsonConvert.DeserializeObject<ErrorInfo>(str);
                        if (errInfo != null && errInfo.Code == "customerNotFound")
                            return null!;
                    }
                    catch { }
                }

                if (ret.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(str);

                var template = new {
                    address = string.Empty,
                    port = 0
                };

                var result = JsonConvert.DeserializeAnonymousType(str, template)!;

                // Each successful fetch builds a new endpoint valid for 1800 seconds and raises
                // MGateAddressChanged, even when address and port did not change.
                _mgateAddress = new IpEndpoint(1800) {
                    Address = result.address,
                    Port = result.port
                };

                try
                {
                    MGateAddressChanged?.Invoke(this, new IMLocaApiCelint.MGateAddressChangedEventArgs(_mgateAddress));
                }
                catch { }

                return _mgateAddress;
            }
            catch (Exception)
            {
                // On failure the old endpoint is reused with its time reset, so no fetch is tried
                // again until its interval runs out. Only when no endpoint exists does the
                // exception reach the caller.
                if (_mgateAddress != null)
                {
                    _mgateAddress.ResetCachedTime();
                    return _mgateAddress;
                }
                else
                    throw;
            }
        }

        public List<FilePlotSetting>? GetFilePlotSettings(bool useCache = true)
        {
            return GetFilePlotSettingsAsync(useCache).GetAwaiter().GetResult();
        }
        /// <summary>
        /// A customerNotFound 404 returns null. A body that deserializes to null leaves the cache
        /// null, so the next call fetches again.
        /// </summary>
        public async Task<List<FilePlotSetting>?> GetFilePlotSettingsAsync(bool useCache = true)
        {
            if (useCache && _filePlotSettings != null)
                return _filePlotSettings;

            var http = GetHttpClient();

            try
            {
                Console.WriteLine("DACHECK|@M@|API|" + "/v1/FilePlotSetting/GetList");
                var ret = await http.GetAsync($"{_conf.GetMlocaApiBaseUri()}/v1/FilePlotSetting/GetList").ConfigureAwait(false);
                var str = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (ret.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    try
                    {
                        var errInfo = JsonConvert.DeserializeObject<ErrorInfo>(str);
                        if (errInfo != null && errInfo.Code == "customerNotFound")
                            return null;
                    }
                    catch { }
                }

                if (ret.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(str);

                var result = JsonConvert.DeserializeObject<List<FilePlotSetting>>(str);

                _filePlotSettings = result;

                return _filePlotSettings;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private HttpClient CreateHttpClient()
        {
            return new HttpClient(new HttpGZipClientHandler());
        }

        /// <summary>
        /// Created on first use and reused for every later datagram.
        /// </summary>
        private IUdpClient GetUdpClient()
        {
            if (_udpClient == null)
                _udpClient = new UdpClientImpl();

            return _udpClient;
        }

        /// <summary>
        /// Creates the shared client on first use, with gzip and deflate decompression and a 30
        /// second timeout. The token is read on every call, and the Authorization header is
        /// replaced only when its first value differs, so a renewed token is in place before the
        /// next request.
        /// </summary>
        private HttpClient GetHttpClient()
        {
            if (_httpClient == null)
            {
                var handler = new HttpClientHandler() {
                    AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
                };
                _httpClient = new HttpClient(handler);
                // HttpClient rejects a Timeout change after its first request, so it is set right
                // after construction.
                _httpClient.Timeout = TimeSpan.FromSeconds(30);

                // On creation the token is read here and again just below; the second read finds
                // the header already present and replaces it only if the token changed between the
                // reads.
                _httpClient.DefaultRequestHeaders.Add("Authorization", _accountApi.GetToken());
            }

            var token = _accountApi.GetToken();
            if (!_httpClient.DefaultRequestHeaders.Contains("Authorization"))
            {
                _httpClient.DefaultRequestHeaders.Add("Authorization", token);
            }
            else if (_httpClient.DefaultRequestHeaders.GetValues("Authorization").FirstOrDefault() != token)
            {
                _httpClient.DefaultRequestHeaders.Remove("Authorization");
                _httpClient.DefaultRequestHeaders.Add("Authorization", token);
            }
            return _httpClient;
        }
    }
}
