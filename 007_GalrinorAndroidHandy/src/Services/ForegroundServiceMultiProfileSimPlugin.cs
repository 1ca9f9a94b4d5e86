/*
 * Watches connectivity on a multi-profile SIM and asks for a profile switch when reachability
 * probes keep failing or a switch-back time has passed. StartAsync registers the default network
 * callback and a phone state listener on the main looper, subscribes to setting changes and
 * schedules RestartProc. RestartProc arms a one-shot timer that, unless a later call supersedes
 * it, rebuilds the server list and starts StartAutoProfileProc with a fresh cancellation token.
 * That loop polls every 10 or 30 seconds; on the main profile it probes the servers over TCP once
 * per cycle and launches ProfileSwitchActivity when failures reach the limit. Stop and setting
 * changes end the loop through _cts and void pending timers through _restartMarker.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Java.IO;
using Java.Lang;
using Newtonsoft.Json;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Galrinor.Droid.Services;
using Galrinor.Shared.MultiProfileSim;



namespace Galrinor.Android.Handy.Services {
	/// <summary>
	/// マルチプロファイルサービス
	/// </summary>
	public class ForegroundServiceMultiProfileSimPlugin : ConnectivityManager.NetworkCallback, IForegroundServicePlugin {
		private Service _service = null;	
		private CancellationTokenSource _cts = null;
		/// <summary>
		/// Time the loop started or the last cycle ended; the cycle length is measured from here.
		/// </summary>
		private DateTime _lastCycleTime = DateTime.MinValue;
		/// <summary>
		/// Time of the latest RestartProc call; a timer starts the loop only if the marker still
		/// equals its own, and Stop sets MaxValue so every pending timer backs off.
		/// </summary>
		private DateTime _restartMarker = DateTime.MinValue;
		private object _restartLock = new object();
		/// <summary>
		/// Index of the last probed entry in _servers/_ports; -1 makes the next probe start at 0.
		/// </summary>
		private int _currentIndex = -1;
		/// <summary>
		/// _servers and _ports are parallel lists built from Address1/Port1 and Address2/Port2, so
		/// they hold zero to two entries.
		/// </summary>
		private List<string> _servers = new List<string>();
		private List<int> _ports = new List<int>();
		private AutoProfileSettings _setting = null;
		private ConnectivityManager _connectivityManager = null;
		private Network _currentNetwork = null;
		private Ping _sender = null;
		private TelephonyManager _telephonyManager = null;
		private MyPhoneStateListener _phoneStateListener = null;
		/// <summary>
		/// Consecutive rounds in which both probes failed; it resets on any success and after a
		/// switch is requested.
		/// </summary>
		private int _faultCount = 0;
		/// <summary>
		/// Consecutive checks that found no multi-profile SIM; the loop returns once this exceeds
		/// 2.
		/// </summary>
		private int _MultiprofileSimNotFounded = 0;


		public static void LogTrace(string message) {

			System.Console.WriteLine($"MULTIPROF TRACE {message}");
			EventLogger.LogTrace("iMESH", $"MULTIPROF {message}");
		}

		public static void LogInfo(string message) {

			System.Console.WriteLine($"MULTIPROF INFO {message}");
			EventLogger.LogInfo("iMESH", $"MULTIPROF {message}");
		}

		/// <summary>
		/// The message is logged at warn level and the stack trace separately at trace level.
		/// </summary>
		public static void LogWarn(System.Exception ex) {

			System.Console.WriteLine($"MULTIPROF WARN {ex.Message}");
			EventLogger.LogWarn("iMESH", $"MULTIPROFSVC {ex.Message}");
			LogTrace(ex.StackTrace);
		}


		/// <summary>
		/// Stores the reported default network so IsWifiConnected can inspect it later; OnLost
		/// stores its argument the same way.
		/// </summary>
		public override void OnAvailable(Network network) {

			_currentNetwork = network;

			if (_currentNetwork == null) {
				LogTrace("ConnectivityManager.NetworkCallback.OnAvailable：network is null.");

			} else {

				var networkInfo = _connectivityManager.GetNetworkInfo(_currentNetwork);

				if (networkInfo == null) {
					LogTrace("ConnectivityManager.NetworkCallback.OnAvailable：networkInfo is null.");

				} else {
					LogTrace($"ConnectivityManager.NetworkCallback.OnAvailable：Type={networkInfo.TypeName}, Subtype={networkInfo.SubtypeName}, Reason={networkInfo.Reason}");
				}
			}

			base.OnAvailable(network);
		}


		public override void OnLost(Network network) {

			_currentNetwork = network;

			if (_currentNetwork == null) {
				LogTrace("ConnectivityManager.NetworkCallback.OnLost：network is null.");

			} else {

				var networkInfo = _connectivityManager.GetNetworkInfo(_currentNetwork);

				if (networkInfo == null) {
					LogTrace("ConnectivityManager.NetworkCallback.OnLost：networkInfo is null.");

				} else {
					LogTrace($"ConnectivityManager.NetworkCallback.OnLost：Type={networkInfo.TypeName}, Subtype={networkInfo.SubtypeName}, Reason={networkInfo.Reason}");
				}
			}

			base.OnLost(network);
		}


		/// <summary>
		/// 開始
		/// </summary>
		public void StartAsync(Service service) {

			try {

				LogTrace("サービス開始処理：開始");

				// サービスの保存
				_service = service;

				// マルチプロセスサービス開始
				Handler mainHandler = new Handler(service.MainLooper);
				// The callback and telephony manager are set up later on the main looper, so they
				// may not exist when the rest of StartAsync runs; the loop only starts after
				// RestartProc's delay.
				mainHandler.Post(() => {
					try {

						_connectivityManager = service.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
						_connectivityManager.RegisterDefaultNetworkCallback(this);

					} catch (System.Exception ex) {

						LogWarn(ex);
					}
					// This sits outside the inner try, so it runs even if callback registration
					// failed.
					_telephonyManager = CreateNewTelephonyManager(service);
				});

				// SIM管理取得
				var simManager = Microsoft.Maui.Controls.DependencyService.Get<ISimManager>();
				// Stop removes this handler again.
				simManager.OnAutoProfileSettingChanged += OnAutoProfileSettingChanged;

				// ダミーの場合は確認メッセージ
				if (!simManager.IsMultiProfileSim) {

					// The miss is counted and a reload is requested, but setup goes on so the loop
					// can check again.
					LogInfo("マルチプロファイルSIMではない");

					// 不検知を記録
					_MultiprofileSimNotFounded++;

					// SIMの再読み込み
					Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() => {
						try {
							simManager.ReloadSIM();
						} catch {
						}
					});
				}

				// マルチプロファイルSIM設定情報
				_setting = simManager.AutoProfileSetting;

				// 手動切り替え検知開始処理の待機（切り替え操作後切り方が変わったことを読み込むためのタメ、後でシステムに聞きに行くので適当でOK）
				RestartProc(30);

			} catch (System.Exception ex) {

				LogWarn(ex);
			}

			LogTrace("サービス開始処理：終了");
		}


		/// <summary>
		/// 停止
		/// </summary>
		public void Stop(Service service) {

			LogTrace("サービス停止処理：開始");

			try {

				// Each teardown step has its own try, so a failure here, for example on a null
				// manager, does not skip the later steps.
				_connectivityManager.UnregisterNetworkCallback(this);
				_connectivityManager.Dispose();
				_connectivityManager = null;

			} catch (System.Exception ex) {

				LogWarn(ex);
			}

			try {

				_telephonyManager.Dispose();
				_telephonyManager = null;

			} catch (System.Exception ex) {

				LogWarn(ex);
			}

			// 待機中の開始タイマーを無効にする
			lock (_restartLock) {
				// MaxValue is later than every marker a timer captured, so all pending timers
				// cancel themselves.
				_restartMarker = DateTime.MaxValue;
			}

			// 非同期処理にキャンセルを送信
			if ((_cts != null) && (!_cts.IsCancellationRequested)) {
				_cts.Cancel();
			}

			try {

				// SIM管理取得
				var simManager = Microsoft.Maui.Controls.DependencyService.Get<ISimManager>();

				// イベント登録解除
				simManager.OnAutoProfileSettingChanged -= OnAutoProfileSettingChanged;

			} catch {

				// 何もしない
			}

			LogTrace("サービス停止処理：終了");
		}


		/// <summary>
		/// 手動 or 配信で切り替え指定に変わった
		/// </summary>
		private void OnAutoProfileSettingChanged(object sender, AutoProfileSettingChangedEventArgs e) {

			// Replaces _setting, cancels the running loop and schedules a new start 10 seconds
			// later.
			LogTrace("自動切り替え設定の変更処理：開始");

			// 自動切り替え設定の保存
			_setting = e.Setting;

			// 非同期処理にキャンセルを送信
			if ((_cts != null) && (!_cts.IsCancellationRequested)) {
				_cts.Cancel();
			}

			// 開始処理の延期
			RestartProc(10);

			LogTrace("自動切り替え設定の変更処理：終了");
		}


		/// <summary>
		/// 動的切り替え対象検索・自動切り替え・疎通確認開始をスケジュールする
		/// </summary>
		private void RestartProc(int delaysec) {

			lock (_restartLock) {

				// 設定なしか異常時の処理終了
				if (_setting == null) {

					LogInfo("開始をキャンセル：自動切り替え設定なし");
					// With no setting nothing is scheduled, and the loop stays stopped until a
					// setting change arrives.
					return;
				}

				LogInfo($"自動切り替え設定：{JsonConvert.SerializeObject(_setting)}");
				LogTrace($"{delaysec}秒後に開始します");

				// 開始命令しか来ないので、間に合わないように後ろに移動する
				_restartMarker = DateTime.Now;
				// Each call keeps its own start time. Example: calls at t=0 s and t=3 s arm two
				// timers; when the first fires, the marker is 3 s later than its copy, so only the
				// second timer starts the loop.
				var markTime = _restartMarker;

				// 一定時間待って疎通を開始する
				var timer = new System.Timers.Timer(delaysec * 1000);
				// Elapsed runs on a pool thread outside _restartLock, so the marker comparison is
				// made without the lock.
				timer.Elapsed += (s, e) => {
					try {
						// 開始時間が最終変更時間より過去
						if ((_restartMarker - markTime).TotalMilliseconds > 0.0){

							LogInfo($"開始をキャンセル：別のスレッドから開始されている");
							return;
						}

						// 状態初期化
						_currentIndex = -1;
						_servers = new List<string>();
						_ports = new List<int>();
						// Empty addresses are skipped, so with neither set both lists stay empty.
						if (!string.IsNullOrEmpty(_setting.Address1)) {
							_servers.Add(_setting.Address1);
							_ports.Add(_setting.Port1);
						}
						if (!string.IsNullOrEmpty(_setting.Address2)) {
							_servers.Add(_setting.Address2);
							_ports.Add(_setting.Port2);
						}
						_lastCycleTime = DateTime.Now;
						_faultCount = 0;

						// A new source for each start; Stop and OnAutoProfileSettingChanged cancel
						// the previous one before a restart.
						_cts = new CancellationTokenSource();

						// 切り替えプロセス開始（非同期に逃がすがべき等でないので、キャンセル済みでも走れない）
						StartAutoProfileProc(_cts.Token);

					} catch (System.Exception ex) {

						LogWarn(ex);
					}
				};
				// Fires once; each RestartProc call makes its own timer.
				timer.AutoReset = false;
				timer.Start();
			}
		}


		/// <summary>
		/// 目的の場所に到着・切り戻し時刻により切り替えを依頼する
		/// </summary>
		private async Task StartAutoProfileProc(CancellationToken token) {

			LogTrace("自動切り替え処理：開始");

			// The loop body uses blocking waits on token-aware delays, so a cancelled delay shows
			// up as an AggregateException wrapping the cancellation.
			await Task.Run(() => {

				while (true) {

					// 自動切り戻しチェック
					try {

						// マルチプロファイルSIM管理取得
						var resetTime = Microsoft.Maui.Controls.DependencyService.Get<ISimManager>().GetResetTime();

						// 切り戻し待ち
						if (resetTime.HasValue) {

							// 永続定数
							var FollingCycle = 30;

							// While a switch-back time is set, the loop polls every 30 seconds;
							// otherwise it polls every 10.1 seconds, or exits if AutoSwitch is
							// off.
							Task.Delay(TimeSpan.FromMilliseconds(FollingCycle * 1000), token).Wait();

						// 切り替えしない
						} else if (!_setting.AutoSwitch) {

							LogInfo("自動切り替え処理：自動切り替えしない");

							// 終了
							break;

						// 次切り替えまで
						} else {

							// 永続定数
							var FollingCycle = 10;

							// 10秒 + 100ミリ秒
							Task.Delay(TimeSpan.FromMilliseconds(FollingCycle * 1000 + 100), token).Wait();
						}

					} catch (AggregateException e) {

						// キャンセルしたら終了する
						if (e.InnerExceptions.FirstOrDefault(p => p is OperationCanceledException) != null) {

							LogInfo($"自動切り替え処理：キャンセルされた（1）");
							break;

						} else {

							// 別のエラーは通常のキャッチへ送る
							throw e;
						}

					} catch (System.Exception ex) {

						// Other failures in the wait step are logged, and the pass goes on without
						// the delay.
						LogWarn(ex);
					}

					// 基地局情報の更新を依頼する
					RequestCellInfoUpdate(_service, _telephonyManager);

					// ダミーの場合は確認メッセージ
					var simManager = Microsoft.Maui.Controls.DependencyService.Get<ISimManager>();
					if (!simManager.IsMultiProfileSim) {

						LogInfo("マルチプロファイルSIMではなくなっている");

						// 不検知を記録
						_MultiprofileSimNotFounded++;

						// The counter is not reset by a restart, and StartAsync also increments
						// it; counts 1 and 2 trigger a SIM reload, and the third consecutive miss
						// ends the loop.
						if (_MultiprofileSimNotFounded > 2) {

							LogInfo("マルチプロファイルSIMではないのでサービス停止");
							return;
						}

						// SIMの再読み込み
						Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() => {
							try {
								simManager.ReloadSIM();
							} catch {
							}
						});

					} else {

						// 不検知フラグをクリアする
						_MultiprofileSimNotFounded = 0;


						// 切り戻し日時が指定されているとき
						var resetTime = simManager.GetResetTime();

						if (resetTime.HasValue) {

							LogInfo($"切り戻しの判定：開始（予定時刻={resetTime}）");

							// 予定時刻を超えた
							if (DateTime.Now > resetTime) {

								// 切り替え時刻を初期化する
								simManager.SetLastSwitchTime(DateTime.Now);

								// プロファイルを切り替える
								Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() => {

									// 自动切换
									var mainActivity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;

									// mode 1 asks ProfileSwitchActivity to switch back and mode 0
									// to switch away; the last switch time is set just before (now
									// for switch-back, null for switch-away).
									var intent = new Intent(mainActivity, typeof(ProfileSwitchActivity));

									// 切戻に設定
									intent.PutExtra("mode", 1);

									mainActivity.StartActivity(intent);
								});
							}

						// メインプロファイルだと思うとき
						} else if (simManager.IsMainProfile) {

							// 切り替え周期がきた
							var cycleTime = (DateTime.Now - _lastCycleTime).TotalMilliseconds;
							// Cycle is in seconds. Example: with Cycle 60, a round runs once at
							// least 60000 ms have passed, which with the 10.1-second poll is about
							// every sixth pass.
							if ((cycleTime) >= ((int)_setting.Cycle * 1000)) {

								// wifi接続していない
								if (!IsWifiConnected()) {

									// 屋外起動判定
									if (!_setting.OutArea || IsNetworkRanged()) {

										LogInfo($"切り替えの判定：開始（経過時間={cycleTime}, サイクル={((int)_setting.Cycle * 1000)}）");

										// Round-robin over the servers. With two entries and index
										// -1, the first probe uses 0; after a failure it waits one
										// second and tries 1, and the next round starts again from
										// 0. With no servers the indexing throws, the general
										// catch logs it, and no switch is ever requested.
										try {

											// IPアドレスを選択する
											_currentIndex = (_currentIndex >= _servers.Count - 1) ? 0 : (_currentIndex + 1);


											// 指定したIPアドレスにつながるなら
											if (Connect(_servers[_currentIndex], _ports[_currentIndex], (int)_setting.Timeout)) {

												_faultCount = 0;

											} else {

												Task.Delay(TimeSpan.FromMilliseconds(1000), token).Wait();

												_currentIndex = (_currentIndex >= _servers.Count - 1) ? 0 : (_currentIndex + 1);

												if (!Connect(_servers[_currentIndex], _ports[_currentIndex], (int)_setting.Timeout)) {

													// A round counts as failed only when both probes in
													// it failed.
													_faultCount++;

													LogInfo($"疎通確認(全体)：失敗（失敗回数={_faultCount}/{(int)_setting.Fault}）");

												} else {

													_faultCount = 0;
												}
											}

											// Checked after probing, so a cancel during the
											// connect attempts ends the loop before any switch is
											// requested.
											token.ThrowIfCancellationRequested();

											// 指定回数を超えたので切り替えする
											if (_faultCount >= (int)_setting.Fault) {

												simManager.SetLastSwitchTime(null);

												_faultCount = 0;

												Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() => {

													// 自動切り替え
													var mainActivity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;

													var intent = new Intent(mainActivity, typeof(ProfileSwitchActivity));

													// 切断に設定
													intent.PutExtra("mode", 0);

													mainActivity.StartActivity(intent);
												});
											}

										} catch (TaskCanceledException) {

											LogInfo($"自動切り替え処理：キャンセルされた（2）");
											break;

										} catch (OperationCanceledException) {

											LogInfo($"自動切り替え処理：キャンセルされた（3）");
											break;

										} catch (AggregateException e) {

											// キャンセルしたら終了する
											if (e.InnerExceptions.FirstOrDefault(p => p is OperationCanceledException) != null) {

												LogInfo($"自動切り替え処理：キャンセルされた（4）");
												break;

											} else {

												// 別のエラーは通常のキャッチへ送る
												throw e;
											}

										} catch (System.Exception ex) {

											LogWarn(ex);
										}
									}
								}

								// 次サイクル用の時刻保存
								_lastCycleTime = DateTime.Now;
							}
						}
					}
				}
			}, token);

			LogTrace("自動切り替え処理：終了");
		}


		/// <summary>
		/// Runs the system ping binary once with a deadline in whole seconds (2500 ms becomes -w
		/// 2); the result is false if any output line contains "100%" or anything is written to
		/// stderr.
		/// </summary>
		private bool Ping(string address, int timeoutmsec) {

			try {

				// command
				var cmd = new string[] { "/system/bin/ping", "-c", "1", "-t", "255", "-w", $"{timeoutmsec / 1000}", address };

				// execute
				var p = Runtime.GetRuntime().Exec(cmd);

				// read out stream
				var overallPing = true;
				string s;
				var stdError = new BufferedReader(new InputStreamReader(p.InputStream));
				while ((s = stdError.ReadLine()) != null) {

					if (s.Contains("100%")) {
						overallPing = false;
					}
				}

				// read error stream
				stdError = new BufferedReader(new InputStreamReader(p.ErrorStream));
				while ((s = stdError.ReadLine()) != null) {

					overallPing = false;
				}

				LogTrace($"疎通確認({address})：結果={overallPing}");
				return overallPing;

			} catch (System.Exception ex) {

				LogWarn(ex);
			}

			return false;
		}


		/// <summary>
		/// Races the connect against a delay of timeoutmsec; when the delay finishes first, the
		/// thrown SocketException turns the result false.
		/// </summary>
		private async Task<bool> ConnectAsync(string address, int port, int timeoutmsec) {

			var ret = true;

			try {

				using (var tcpClient = new TcpClient()) {

					try {
						// タイムアウトと、タイムアウトしたらエラー
						var connectAsync = tcpClient.ConnectAsync(address, port);
						if (await Task.WhenAny(connectAsync, Task.Delay(timeoutmsec)) != connectAsync) {
							throw new SocketException(10060);
						}

					} catch (System.Exception ex) {

						ret = false;
						LogWarn(ex);
					}

					tcpClient.Close();
					tcpClient.Dispose();
				}

			} catch { }

			LogTrace($"疎通確認({address})：結果={ret}");
			return ret;
		}


		/// <summary>
		/// Blocking probe used by the loop: Wait returns false on timeout and rethrows a failed
		/// connect, so the result is true only if the connection to address:port completes in time.
		/// </summary>
		private bool Connect(string address, int port, int timeoutmsec) {

			var ret = true;

			try {

				using (var tcpClient = new TcpClient()) {

					try {

						// The connect attempt is waited on for at most timeoutmsec; on timeout
						// the result becomes false through a SocketException.
						tcpClient.SendTimeout = timeoutmsec;
						if (!tcpClient.ConnectAsync(address, port).Wait(timeoutmsec)) {
							throw new SocketException(10060);
						}

					} catch (System.Exception ex) {

						ret = false;
						LogWarn(ex);
					}

					tcpClient.Close();
					tcpClient.Dispose();
				}

			} catch { }

			LogTrace($"疎通確認({address})：結果={ret}");
			return ret;

		}


		/// <summary>
		/// wifi接続中か
		/// </summary>
		private bool IsWifiConnected() {

			// Uses the network last stored by the callbacks; missing info or any exception counts
			// as not on Wi-Fi, so probing goes ahead.
			try {

				// wifi接続なら疎通確認しない
				var networkInfo = _connectivityManager.GetNetworkInfo(_currentNetwork);

				// Wi-Fi接続確認
				if (networkInfo != null) {

					var isWifi = ((networkInfo.Type == ConnectivityType.Wifi) && networkInfo.IsConnected);

					if (isWifi) {
						LogInfo($"Wifi接続判定：{isWifi}. Type={networkInfo.Type.ToString()}, IsConnected={networkInfo.IsConnected}");
					}

					return isWifi;
				}

			} catch (System.Exception ex) {

				LogWarn(ex);
			}

			return false;
		}


		/// <summary>
		/// 圏内判定
		/// </summary>
		private bool IsNetworkRanged() {

			// A null, empty or unregistered cell list counts as out of range. Only the first
			// registered cell is judged, because each branch leaves the loop after it. The
			// threshold is -115 dBm for LTE and -105 dBm for CDMA, WCDMA and GSM; an LTE cell at
			// -110 dBm is in range, a WCDMA cell at -110 is not.
			var inarea = false;

			try {

				var networkType = _telephonyManager.NetworkType;
				var allInfo = GetCellInfos();

				// 取れないときは圏外扱い
				if (allInfo == null) {

					LogInfo($"通信圏内判定：{inarea}. CellInfo is null, networkType:{networkType}");
					return inarea;
				}

				// 0件なら圏外扱い
				if (allInfo.Count == 0) {

					LogInfo($"通信圏内判定：{inarea}. CellInfo count 0, networkType:{networkType}");
					return inarea;
				}

				// 接続先不定
				if (!allInfo.Any(p => p.IsRegistered)) {

					LogInfo($"通信圏内判定：{inarea}. CellInfo not registered, networkType:{networkType}");
					return inarea;
				}

				// 接続先検索
				foreach (var indi in allInfo.Where(p => p.IsRegistered)) {

					// Cdmaならdbm
					if (indi is CellInfoCdma cdma) {

						// -105dbm以上なら圏内
						if (cdma.CellSignalStrength.Dbm >= -105) {

							inarea = true;
						}

						// 圏内なら終了
						if (inarea) {

							break;
						}

						LogInfo($"通信圏内判定：{inarea}(Cdma). IsRegistered={indi.IsRegistered}. Type={networkType}, Level={cdma.CellSignalStrength.Level}, Dbm={cdma.CellSignalStrength.Dbm}, Asu={cdma.CellSignalStrength.AsuLevel}");
						break;
					}

					// Wcdma
					if (indi is CellInfoWcdma wcdma) {

						if (wcdma.CellSignalStrength.Dbm >= -105) {

							inarea = true;
						}

						if (inarea) {

							break;
						}

						LogInfo($"通信圏内判定：{inarea}(Wcdma). IsRegistered={indi.IsRegistered}. Type={networkType}, Level={wcdma.CellSignalStrength.Level}, Dbm={wcdma.CellSignalStrength.Dbm}, Asu={wcdma.CellSignalStrength.AsuLevel}");
						break;
					}

					// Lte
					if (indi is CellInfoLte lte) {

						if (lte.CellSignalStrength.Dbm >= -115) {

							inarea = true;
						}

						if (inarea) {

							break;
						}

						LogInfo($"通信圏内判定：{inarea}(Lte). IsRegistered={indi.IsRegistered}. Type={networkType}, Level={lte.CellSignalStrength.Level}, Dbm={lte.CellSignalStrength.Dbm}, Asu={lte.CellSignalStrength.AsuLevel}");
						break;
					}

					// Gsm
					if (indi is CellInfoGsm gsm) {

						if (gsm.CellSignalStrength.Dbm >= -105) {

							inarea = true;
						}

						if (!inarea) {

							break;
						}

						LogInfo($"通信圏内判定：{inarea}(Gsm).IsRegistered={indi.IsRegistered}. Type={networkType}, Level={gsm.CellSignalStrength.Level}, Dbm={gsm.CellSignalStrength.Dbm}, Asu={gsm.CellSignalStrength.AsuLevel}");
						break;
					}

					LogInfo($"通信圏内判定：{inarea}(Unknown). IsRegistered={indi.IsRegistered}. Type={networkType}");
					break;
				}


			} catch (System.Exception ex) {

				LogWarn(ex);
			}

			return inarea;
		}




		/// <summary>
		/// Only logs data connection state changes; the instance is kept in _phoneStateListener
		/// while it is registered.
		/// </summary>
		private class MyPhoneStateListener : PhoneStateListener {

			public override void OnDataConnectionStateChanged([GeneratedEnum()] DataConnectionStatus state, [GeneratedEnum()] NetworkType networkType) {

				LogTrace($"PhoneStateListener.OnDataConnectionStateChanged：state={state}, networkType={networkType}");
				base.OnDataConnectionStateChanged(state, networkType);
			}
		}


		/// <summary>
		/// Virtual so a subclass can supply the manager; a failed Listen call is logged and the
		/// manager is still returned.
		/// </summary>
		public virtual TelephonyManager CreateNewTelephonyManager(Service svc) {

			var mgr = svc.GetSystemService(Context.TelephonyService) as TelephonyManager;

			try {
				_phoneStateListener = new MyPhoneStateListener();
				mgr.Listen(_phoneStateListener, PhoneStateListenerFlags.DataConnectionState);

			} catch (System.Exception ex) {

				LogWarn(ex);
			}

			return mgr;
		}


		/// <summary>
		/// Does nothing here; it is a virtual hook called on every loop pass.
		/// </summary>
		public virtual void RequestCellInfoUpdate(Service svc, TelephonyManager tm) {
		}


		/// <summary>
		/// Virtual source of cell info for IsNetworkRanged; a null result counts as out of range.
		/// </summary>
		public virtual IList<CellInfo> GetCellInfos() {

			return _telephonyManager.AllCellInfo;
		}
	}
}
