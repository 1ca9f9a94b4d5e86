/*
 * Keeps one lazily built instance that loads every group, the user's main and sub groups and the
 * server's group limits from Global.UserAgent, then labels each group in _groupInfo as main, sub
 * or unassigned. Public static members read those labels and build OK/Cancel dialogs, and each
 * dialog factory first refreshes from the server and then copies display arrays into static
 * fields. The dialog callbacks change _groupInfo through SetSubGroup and SetMainGroup, send the
 * result with SetGroup, store the main code in Settings and broadcast MainGroupChanged and
 * MyGroupChanged through MessagingCenter. On failure they restore _groupInfo from the static
 * copies and rethrow. Because the copies are static and shared, a callback depends on the arrays
 * from the most recent dialog creation, and index i in _groupInfo, _allGroupList and
 * _subGroupSelect always names the same group.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Plugin.Galrinor.Models;
using Galrinor.Screens;
using Galrinor.Views;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;

namespace Galrinor.Shared
{
    /// <summary>
    /// グループ情報を管理するクラス
    /// </summary>
    public class GroupManager
    {
        /// <summary>
        /// With PublicationOnly, racing threads may each run CreateInstance but only one result is
        /// kept, and an exception from CreateInstance is not cached, so the next access tries
        /// again.
        /// </summary>
        private static Lazy<GroupManager> _lazyInstance;           // GroupListManager一個のみ生成する

        //ユーザー端末で持ってる情報
        private Group[] _allGroups;  // ALL群情報
        /// <summary>
        /// After ConfigInfo runs, this array also holds the main group, so it lists every group the
        /// user belongs to.
        /// </summary>
        private Group[] _myGroups;   // 自分が所属する副群
        private Group _myMainGroup;   // 自分が所属する主群
        /// <summary>
        /// Parallel to _allGroups: entry i wraps _allGroups[i], in ascending numeric Cd order, and
        /// carries its assignment type.
        /// </summary>
        private GroupInfo[] _groupInfo;

        //サーバー固有情報 
        private static GroupList _groupList;     // グループリスト

        //画面表示のための情報
        private static string[] _groupNames_for_SetMain; //主群に表示するグループ名
        /// <summary>
        /// Index into _groupNames_for_SetMain, not into _groupInfo; -1 when no listed group is
        /// main, 0 when only the placeholder text is shown.
        /// </summary>
        private static int _mainGroupIdx_for_SetMain = -1;      //表示する主群indoex
        /// <summary>
        /// Filled by GetSubGroup with one display name per _groupInfo entry, in the same order.
        /// </summary>
        private static string[] _allGroupList;          //副群画面のグループ名
        /// <summary>
        /// Checkbox state at dialog creation (true for main and sub groups); the callbacks reuse it
        /// as the rollback copy.
        /// </summary>
        private static bool[] _subGroupSelect;           //副群画面に設定する選択情報
        /// <summary>
        /// Index into _groupInfo of the main group when GetSubGroup took the snapshot. SetSubGroup
        /// records it again when it clears the main flag, and rollbacks restore it.
        /// </summary>
        private static int _mainGroupIdx_for_NotContains = -1;   //主群設定画面からキャンセルボタンが押された時のindex

        /// <summary>
        /// インスタンス取得
        /// </summary>
        private static GroupManager Instance
        {
            get
            {
                // The first access runs Initialize, which reads group data without forcing a
                // server refresh.
                return _lazyInstance.Value;
            }
        }

        /// <summary>
        /// コンストラクタ（遅延）
        /// </summary>
        static GroupManager()
        {
            // Creation is deferred until Instance is first read, so no group data is loaded before
            // a static member needs it.
            _lazyInstance = new Lazy<GroupManager>(CreateInstance, LazyThreadSafetyMode.PublicationOnly);
        }

        /// <summary>
        /// コンストラクタ（遅延で呼出される）
        /// </summary>
        /// <returns></returns>
        private static GroupManager CreateInstance()
        {
            var mgr = new GroupManager();
            // Initialize passes no refresh flag, so the first load uses whatever UserAgent returns
            // without refresh.
            mgr.Initialize();
            return mgr;
        }

        /// <summary>
        /// GroupListManagerクラスのインスタンスを初期化する
        /// </summary>
        private void Initialize()
        {
            // グループ情報を取得する
            LoadGroupInfo();
            // 表示用のデータを設定する
            ConfigInfo();
        }

        /// <summary>
        /// 更新情報を反映する
        /// </summary>
        private void UpdateInfo()
        {
            // Any exception in the refresh, the parse or the Settings write falls back to a
            // non-refresh load; ConfigInfo then rebuilds _groupInfo on both paths, discarding any
            // in-memory changes.
            try
            {
                // グループ情報を取得する
                LoadGroupInfo(true);

                // A missing main group or empty Cd maps to 0, otherwise the code is parsed, e.g.
                // Cd "12" gives 12; the dialog callbacks use the same rule.
                int mainGroupCd = (_myMainGroup != null && !string.IsNullOrEmpty(_myMainGroup.Cd)) ? int.Parse(_myMainGroup.Cd) : 0;

                // The notification goes out only when the stored code differs, e.g. stored 12 and
                // refreshed 0 sends it.
                if (Settings.MainGroupCd != mainGroupCd)
                {
                    Settings.MainGroupCd = mainGroupCd;

                    // 主群の設定でMain群が変更されたとき
                    try
                    {
                        // A failing subscriber is logged here so it does not reach the outer catch
                        // and trigger a reload.
                        MessagingCenter.Send<string>("GroupManager", "MainGroupChanged");
                    }
                    catch (System.Exception ex)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MessagingCenter.Send(MainGroupChanged) Failed.", ex);
                    }
                }
            }
            catch
            {
                // サーバー通信に失敗した場合DBのデータ読みだし
                LoadGroupInfo();
            }

            // 表示用のデータを設定する
            ConfigInfo();
        }
        /// <summary>
        /// グループ情報を取得する
        /// </summary>
        /// <param name="refresh">Trueの場合には、サーバー情報をロードする</param>
        private void LoadGroupInfo(bool refresh = false)
        {
            // 全グループ情報
            _allGroups = Global.UserAgent.GetAllGroups(refresh).OrderBy(p => int.Parse(p.Cd)).ToArray();

            // 個人割り当て情報
            GroupSettingInfo groupinfo = Global.UserAgent.GetMyGroup();
            // Only the sub groups; ConfigInfo adds the main group afterwards.
            _myGroups = groupinfo.Subs;
            _myMainGroup = groupinfo.Main;

            // サーバー固有情報
            _groupList = Global.UserAgent.GetGroupList();
        }
        /// <summary>
        /// 表示用のデータを設定する
        /// </summary>
        private void ConfigInfo()
        {
            // ConfigInfo expects _myGroups to hold only the sub groups returned by LoadGroupInfo,
            // so it must follow each load.
            if (_myMainGroup != null)
            {
                // 自分のグループリスト：主群＋副群
                _myGroups = _myGroups.Concat(new[] { _myMainGroup }).OrderBy(p => p.Cd).ToArray();
            }
            else
            {
                // Sorting _myGroups does not affect _groupInfo, whose order comes from _allGroups.
                _myGroups = _myGroups.OrderBy(p => p.Cd).ToArray();
            }
   
            //　表示用の定数情報
            _groupInfo = new GroupInfo[_allGroups.Length];
            // Example: all Cds "1","2","3", main "2", subs ["3"] gives types Unassigned,
            // MainGroup, SubGroup.
            for (int i = 0; i < _allGroups.Length; i++)
            {
                _groupInfo[i] = new GroupInfo();
                _groupInfo[i].group = _allGroups[i];
                // 自分グループリストに当てはまる群があると
                if (_myGroups.Where(n => n.Cd == _allGroups[i].Cd).Count() > 0)
                {
                    // 主群の場合
                    if (_myMainGroup != null && _allGroups[i].Cd == _myMainGroup.Cd)
                        _groupInfo[i].groupType = GroupInfo.GroupType.MainGroup;
                    else
                        _groupInfo[i].groupType = GroupInfo.GroupType.SubGroup;
                }
                else
                {
                    _groupInfo[i].groupType = GroupInfo.GroupType.Unassigned;
                }
            }
        }

        /// <summary>
        /// 表示形式に当てはまるグループ名を取得する
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public static string GetDisplayGroupName(Group group)
        {
            // Null gives an empty string instead of throwing.
            if (group == null) return string.Empty;

            // When Name equals Cd the label is Label_Group plus the code, e.g. Cd "5" and Name
            // "5"; otherwise it is "5", a newline, then the name. SetMainGroup matches groups by
            // this string.
            string groupName = group.Name;
            // 名前がない場合はコードを表示する
            if (group.Cd == group.Name)
                return AppResources.Label_Group + group.Cd;
            return  group.Cd + System.Environment.NewLine + groupName;
        }
        /// <summary>
        /// 主群情報
        /// </summary>
        public static Group MyMainGroup
        {
            get
            {
                GroupInfo Info;
                try
                {
                    // Returns the first MainGroup entry; any exception, including one from
                    // building the instance, yields null.
                    Info = Instance._groupInfo.Where(p => p.groupType == GroupInfo.GroupType.MainGroup).FirstOrDefault();
                    if (Info != null)
                        return Info.group;
                    else
                        return null;
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// 副群情報
        /// </summary>
        public static Group[] MyGroups
        {
            get
            {
                Group[] Infolists;
                try
                {
                    // Main and sub groups in _groupInfo order; an empty array replaces any
                    // exception.
                    Infolists = Instance._groupInfo.Where(p => p.groupType != GroupInfo.GroupType.Unassigned).Select(p => p.group).ToArray();
                }
                catch
                {
                    Infolists = new Group[0];
                }
                return Infolists;
            }
        }
        /// <summary>
        /// グループの全体を設定するためのダイアログを作る
        /// </summary>
        /// <returns></returns>
        public static OkCancelDialogPage CreateMyGroupSettingDialog()
        {
            // サーバとの通信　群情報を更新
            Instance.UpdateInfo();

            //　表示するデータを作成する
            GetSubGroup();
            // The view gets the static copies, and its Selected array is read back in
            // OnGroupSettingDialogResult with the same indexing as _groupInfo.
            GroupSettingContentView groupSetting = new GroupSettingContentView(_allGroupList, _subGroupSelect);

            // 表示
            return new OkCancelDialogPage(
                title: AppResources.Phone_MyGroupSettingPage_Title,
                message: string.Empty,
                content: groupSetting,
                callback: OnGroupSettingDialogResult
                );
        }

        /// <summary>
        /// メインのグループを変更するダイアログを作る
        /// </summary>
        /// <returns></returns>
        public static OkCancelDialogPage CreateMainGroupSettingDialog()
        {

            // サーバとの通信　群情報を更新
            Instance.UpdateInfo();

            // Uses the callback for a direct main change, where sub groups are left as they are.
            return CreateMainGroupSettingDialog(callback: OnMainGroupSettingDialogResult1);
        }


        /// <summary>
        /// メインのグループを変更するダイアログを作る
        /// </summary>
        /// <param name="callback">ダイアログ終了時のコールバック</param>
        /// <returns></returns>
        private static OkCancelDialogPage CreateMainGroupSettingDialog(Func<OkCancelDialogPageResult, Task> callback)
        {
            //　表示するデータを作成する
            GetMainGroup();
            // Only assigned groups are listed, so the picker index differs from the _groupInfo
            // index.
            MainGroupSettingContentView mainGroupSetting = new MainGroupSettingContentView(_groupNames_for_SetMain, _mainGroupIdx_for_SetMain);

            return new OkCancelDialogPage(
                title: AppResources.Phone_MainGroupSettingPage_Title,
                message: string.Empty,
                content: mainGroupSetting,
                callback: callback
                );
        }

        /// <summary>
        /// グルーピング設定ダイアログ終了時のコールバック
        /// </summary>
        /// <param name="dialogResult"></param>
        private static async Task OnGroupSettingDialogResult(OkCancelDialogPageResult dialogResult)
        {
            // キャンセルボタンを押された場合は何もしない
            if (dialogResult.PressedButtonType == OkCancelDialogPagePressedButton.Cancel)
            {
                // Nothing has been changed yet, so cancel needs no rollback.
                return;
            }

            // 選大情報
            GroupSettingContentView myGroupSettingView = (GroupSettingContentView)dialogResult.ContentView;
            
            // One flag per _groupInfo entry, in the same order.
            bool[] selectList = myGroupSettingView.Selected;
            // 主群が含まれているか
            bool isContainsMainGroup = IsContainsMainGroup(selectList);

            //副群の数を取得
            var selectedCount = selectList.Count(p => p);
            // 設定時の取得数チェック
            if (selectedCount > _groupList.MaxJoinGroupCount){
                // 副群が取得数多い場合警告　主群はユーザーデータから飛ばしておくのでDBは樹
                string message = string.Format(Shared.Resx.AppResources.Msg_GroupSetting_Over, _groupList.MaxJoinGroupCount);
                // The count includes the main group when it stays checked, e.g. a limit of 3 with
                // four boxes checked shows this toast.
                DependencyService.Get<IEntryAlertService>().ShowToast(message, ViewSettings.Layout == GalrinorViewLayouts.Phone);

                // ロールバック
                if (isContainsMainGroup == false)
                {
                    SetSubGroup(_subGroupSelect, true, true);
                }
                SetSubGroup(_subGroupSelect, true);
                // Thrown before the try below, so the server call and notifications are skipped.
                throw new Exception(message);
            }

            try
            {
                // With the main group unchecked, every entry including the old main becomes Sub or
                // Unassigned by its checkbox, leaving no main until the main-group dialog
                // completes; with it checked, the main entry keeps its type.
                SetSubGroup(selectList, isContainsMainGroup);

                // 主群が含まれていないかつ、変更しようとしている場合、主群設定ダイアログを作る
                if (!isContainsMainGroup && Array.IndexOf(selectList, true) >= 0)
                {
                    // オブジェクトのスレッドセーフがないため、ディスパッチャで呼出す
                    OkCancelDialogPage mainGrpDialog =
                        CreateMainGroupSettingDialog(callback: OnMainGroupSettingDialogResult2);
                    // The dialog is built now, while _groupInfo has no main, so its preselected
                    // index is -1; the server call waits for OnMainGroupSettingDialogResult2. If
                    // no box is checked at all, this branch is skipped and the empty selection is
                    // sent below.
                    Application.Current.Dispatcher.Dispatch(async () =>
                    {
                        // ダイアログ表示が安定する為 １０ミリスレッドを待つ
                        await Task.Delay(10);
                        await Application.Current.MainPage.Navigation.PushModalAsync(mainGrpDialog);
                    });
                }
                else　// 主群設定ダイアログがない場合は
                {
                    //　ローディングダイアログを表示する
                    DependencyService.Get<ViewHelpers.IHUDProvider>().ShowProgress();
                    bool success = false;
                    try
                    {
                        // サーバーに送信
                        await Task.Run(() =>
                        {
                            // Runs off the UI thread; MyGroups and MyMainGroup read _groupInfo
                            // after SetSubGroup changed it.
                            Global.UserAgent.SetGroup(MyGroups, MyMainGroup);
                            Global.UserAgent.GetMe(true);

                            // チャンネルを設定する
                            ChatUtils.SyncSubscribeChannels();
                        });
                        success = true;
                    }
                    catch (System.Exception ex)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "グループ設定中に予期しないエラーが発生しました。", ex);
                        // The finally dismisses the progress HUD first, then the outer catch shows
                        // the error toast and rolls back.
                        throw;
                    }
                    finally
                    {
                        DependencyService.Get<ViewHelpers.IHUDProvider>().Dismiss();
                    }

                    // Settingクラスのデータを設定する
                    int mainGroupCd = (MyMainGroup != null && !string.IsNullOrEmpty(MyMainGroup.Cd)) ? int.Parse(MyMainGroup.Cd) : 0;
                    // Same code rule as in UpdateInfo, with 0 when no main group remains.
                    Settings.MainGroupCd = mainGroupCd;

                    // 主群の設定でMain群が変更されたとき
                    try
                    {
                        // Each broadcast has its own try, so a failing subscriber neither blocks
                        // the other message nor triggers the rollback.
                        MessagingCenter.Send<string>("GroupManager", "MainGroupChanged");
                    }
                    catch (Exception ex)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MessagingCenter.Send(MainGroupChanged) Failed.", ex);
                    }
                    // 副群の設定が変更されたとき
                    try
                    {
                        MessagingCenter.Send<string>("GroupManager", "MyGroupChanged");
                    }
                    catch (Exception ex)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MessagingCenter.Send(MyGroupChanged) Failed.", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers SetSubGroup, building the main-group dialog and the server call.
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "GroupSettingManager.OnGroupSettingDialogResult() Failed.", ex);

                //　失敗用のダイアログを作る
                DependencyService.Get<IEntryAlertService>().ShowToast(Shared.Resx.AppResources.Msg_GroupSetting_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);

                // The snapshot and main marking are restored first, then SetSubGroup with true
                // leaves MainGroup entries alone. Both steps use the snapshot from the latest
                // GetSubGroup.
                if (isContainsMainGroup == false)
                {
                    SetSubGroup(_subGroupSelect, true, true);
                }
                SetSubGroup(_subGroupSelect, true);

                // Rethrown so the dialog's caller also sees the failure.
                throw;
            }
        }

        /// <summary>
        /// 主群の設定ダイアログが終了したとき
        /// </summary>
        /// <param name="dialogResult"></param>
        private static async Task OnMainGroupSettingDialogResult1(OkCancelDialogPageResult dialogResult)
        {
            // キャンセルボタンを押された場合は何もしない
            if (dialogResult.PressedButtonType == OkCancelDialogPagePressedButton.Cancel)
            {
                // No state was changed, so cancel just returns.
                return;
            }
            MainGroupSettingContentView mainGroupSettingView =
                (MainGroupSettingContentView)dialogResult.ContentView;
            // Listpicker.GroupIndexに当てはまるGroupNamesの情報で選ぶ
            int selectedIndex = mainGroupSettingView.SelectedIndex;

            // 主群が変わった場合
            if (selectedIndex != _mainGroupIdx_for_SetMain)
            {
                // Skipped when the picker still shows the index GetMainGroup chose, so an
                // unchanged choice sends nothing.
                try
                {
                    await DoSaveMainGroupAsync(selectedIndex);
                }
                catch (System.Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "GroupSettingManager.OnMainGroupSettingDialogResult1() Failed.", ex);
                    // ロールバック
                    foreach (GroupInfo info in Instance._groupInfo.Where(p => p.groupType == GroupInfo.GroupType.MainGroup))
                    {
                        // Rollback demotes every entry marked main, then restores the old main by
                        // its display name; with no old main (-1) none is restored.
                        info.groupType = GroupInfo.GroupType.SubGroup;
                    }
                    if (_mainGroupIdx_for_SetMain >= 0)
                    {
                        SetMainGroup(_mainGroupIdx_for_SetMain);
                    }

                    // Rethrown after the in-memory state is restored.
                    throw;
                }
            }
        }

        /// <summary>
        /// 主群の設定ダイアログが終了したとき
        /// </summary>
        /// <param name="dialogResult"></param>
        private static async Task OnMainGroupSettingDialogResult2(OkCancelDialogPageResult dialogResult)
        {
            // キャンセルボタンを押された場合
            if (dialogResult.PressedButtonType == OkCancelDialogPagePressedButton.Cancel)
            {
                // Cancel undoes the change SetSubGroup made before this dialog opened: rollback
                // mode sets every entry from _subGroupSelect and then re-marks
                // _mainGroupIdx_for_NotContains as main. Nothing was sent to the server.
                SetSubGroup(_subGroupSelect, true,true);
                return;
            }

            MainGroupSettingContentView mainGroupSettingView =
               (MainGroupSettingContentView)dialogResult.ContentView;
            // Listpicker.GroupIndexに当てはまるGroupNamesの情報で選ぶ
            int selectedIndex = mainGroupSettingView.SelectedIndex;

            try
            {
                // Failures are rolled back below before rethrowing.
                await DoSaveMainGroupAsync(selectedIndex);
            }
            catch (System.Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "GroupSettingManager.OnMainGroupSettingDialogResult2() Failed.", ex);
                // Here the main marking is reverted before the checkbox state, and the rollback in
                // SetSubGroup then restores the snapshot and the original main group.
                SetMainGroup(_mainGroupIdx_for_SetMain);
                SetSubGroup(_subGroupSelect, true,true);

                // Rethrown after both the main marking and the checkbox state are restored.
                throw;
            }
        }

        /// <summary>
        /// 主群をセットしてサーバへ送信
        /// </summary>
        /// <param name="selectedIndex"></param>
        /// <returns></returns>
        private static async Task DoSaveMainGroupAsync(int selectedIndex)
        {
            // Applied before the server call so MyGroups and MyMainGroup include the new choice;
            // this call is outside the try, so its failure shows no toast.
            SetMainGroup(selectedIndex);
            try
            {
                //　ローディングダイアログを表示する
                DependencyService.Get<ViewHelpers.IHUDProvider>().ShowProgress();
                // The inner finally dismisses the HUD before the outer catch shows a toast.
                try
                {
                    // サーバーに送信
                    await Task.Run(() =>
                    {
                        // Sends the full membership, not only the main group, then refreshes the
                        // user and channel subscriptions.
                        Global.UserAgent.SetGroup(MyGroups, MyMainGroup);
                        Global.UserAgent.GetMe(true);

                        // チャンネルを設定する
                        ChatUtils.SyncSubscribeChannels();
                    });
                }
                finally
                {
                    DependencyService.Get<ViewHelpers.IHUDProvider>().Dismiss();
                }

                // Settingクラスのデータを設定する
                int mainGroupCd = (MyMainGroup != null && !string.IsNullOrEmpty(MyMainGroup.Cd)) ? int.Parse(MyMainGroup.Cd) : 0;
                // 0 when no main group is set, otherwise the parsed Cd.
                Settings.MainGroupCd = mainGroupCd;

                // 主群の設定でMain群が変更されたとき
                try
                {
                    MessagingCenter.Send<string>("GroupManager", "MainGroupChanged");
                }
                catch (System.Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MessagingCenter.Send(MainGroupChanged) Failed.", ex);
                }
                // 副群の設定が変更されたとき
                try
                {
                    MessagingCenter.Send<string>("GroupManager", "MyGroupChanged");
                }
                catch (System.Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MessagingCenter.Send(MyGroupChanged) Failed.", ex);
                }
            }
            catch (Exception ex)
            {
                // Logs and shows a toast only; the calling dialog callback performs the rollback
                // after the rethrow.
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "グループ設定中に予期しないエラーが発生しました。", ex);
                DependencyService.Get<IEntryAlertService>().ShowToast(Shared.Resx.AppResources.Msg_MainGroupSetting_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                throw;
            }
        }
        /// <summary>
        /// 画面表示用のグループ名を作る
        /// </summary>
        private static void GetMainGroup()
        {
            // Example: types [Unassigned, MainGroup, SubGroup] give count 2, names [name of group
            // 2, name of group 3] and index 0.
            int count = Instance._groupInfo.Where(p => p.groupType != Shared.GroupInfo.GroupType.Unassigned).Count();

            _groupNames_for_SetMain = new string[count];
            // Reset so a stale index is not kept when no listed group is main.
            _mainGroupIdx_for_SetMain = -1;
            // 群の名前と群のインデックスを格納
            int idx = 0;
            foreach (GroupInfo info in Instance._groupInfo)
            {
                // 主群設定につかう
                // 副群と未割り当ての場合は選択しない
                if (info.groupType != GroupInfo.GroupType.Unassigned)
                {
                    _groupNames_for_SetMain[idx] = GetDisplayGroupName(info.group);
                    if (info.groupType == GroupInfo.GroupType.MainGroup)
                    {
                        _mainGroupIdx_for_SetMain = idx;
                    }
                    idx++;
                }
            }
            // 主群の数が0である場合、主群がありませんの文章を出す.
            if (_groupNames_for_SetMain.Length == 0)
            {
                // The only choice is the placeholder text, preselected at index 0.
                _groupNames_for_SetMain = new string[] { AppResources.GroupSettingPage_Label_MainGroupNoChoice };
                _mainGroupIdx_for_SetMain = 0;
            }
        }

        /// <summary>
        /// 副群リスト
        /// </summary>
        private static void GetSubGroup()
        {
            // リスト作り
            _allGroupList = new string[Instance._groupInfo.Length];
            // 選択リスト
            _subGroupSelect = new bool[Instance._groupInfo.Length];

            // 表示する群と選択情報を作る
            int idx = 0;
            // Reset before the scan so it stays -1 when no group is main.
            _mainGroupIdx_for_NotContains = -1;
            foreach (GroupInfo info in Instance._groupInfo)
            {
                // 全体の群を表示
                _allGroupList[idx] = GetDisplayGroupName(info.group);
                if (info.groupType == GroupInfo.GroupType.MainGroup)
                {
                    _mainGroupIdx_for_NotContains = idx;
                }
                // 主群か副群であるとき
                if (info.groupType != GroupInfo.GroupType.Unassigned)
                {
                    // Main and sub groups are both checked, so the main group counts as a selected
                    // membership.
                    _subGroupSelect[idx] = true;
                }
                else
                {
                    _subGroupSelect[idx] = false;
                }
                idx++;
            }
        }

        /// <summary>
        /// 私用する主群
        /// </summary>
        /// <param name="newMainGroupIdx"></param>
        private static void SetMainGroup(int newMainGroupIdx)
        {
            // Matches groups by display name because picker indexes cover only assigned groups and
            // do not line up with _groupInfo.
            foreach (GroupInfo info in Instance._groupInfo)
            {
                // 主群割り当てなしの場合
                if (newMainGroupIdx == -1)
                {
                    info.groupType = GroupInfo.GroupType.SubGroup;
                    continue;
                }

                // 主群
                if (newMainGroupIdx >= 0 &&
                    _groupNames_for_SetMain[newMainGroupIdx] == GroupManager.GetDisplayGroupName(info.group))
                {
                    // Checked before the old-main test, so choosing the current main again keeps
                    // it main.
                    info.groupType = GroupInfo.GroupType.MainGroup;
                    continue;
                }
                // 前の主群     
                if (_mainGroupIdx_for_SetMain >= 0 &&
                    _groupNames_for_SetMain[_mainGroupIdx_for_SetMain] == GroupManager.GetDisplayGroupName(info.group))
                {
                    // The previous main becomes a sub group; entries matching neither name keep
                    // their type.
                    info.groupType = GroupInfo.GroupType.SubGroup;
                    continue;
                }

            }

        }
        
        /// <summary>
        /// 私用する副群
        /// </summary>
        /// <param name="groupSelect"></param>
        /// <param name="isContainsMainGroup">主群が含まれているか</param>
        private static void SetSubGroup(bool[] groupSelect, bool isContainsMainGroup = true, bool isRollBack= false)
        {
            // idx moves in step with _groupInfo, so groupSelect needs at least _groupInfo.Length
            // entries or indexing throws.
            int idx = 0;
            // 群の名前とインデックスを格納
            foreach (GroupInfo info in Instance._groupInfo)
            {
                // Main unchecked: records where the main group was, then sets every entry purely
                // by its checkbox.
                if (isContainsMainGroup == false)
                {
                    // 副群とチェックしているところが主群になるとき
                    if (info.groupType == GroupInfo.GroupType.MainGroup)
                    {
                        _mainGroupIdx_for_NotContains = idx;
                    }

                    // 副群に設定
                    if (groupSelect[idx] == true)
                    {
                        info.groupType = GroupInfo.GroupType.SubGroup;
                    }
                    else　// 割り当てなし
                    {
                        info.groupType = GroupInfo.GroupType.Unassigned;
                    }

                }
                else
                {
                    // 主群の場合は副群に合わせない（ロールバック時を除く）
                    if (isRollBack || info.groupType != GroupInfo.GroupType.MainGroup)
                    {
                        // Outside rollback, main entries keep their type; in rollback every entry
                        // takes its checkbox value first.
                        if (groupSelect[idx])
                        {
                            info.groupType = GroupInfo.GroupType.SubGroup;
                        }
                        else
                        {
                            info.groupType = GroupInfo.GroupType.Unassigned;
                        }
                    }
                    // Re-marks the remembered main after its checkbox value was applied, so it
                    // ends as MainGroup.
                    if (isRollBack && idx == _mainGroupIdx_for_NotContains)
                    {
                        info.groupType = GroupInfo.GroupType.MainGroup;
                    }
                }
                idx++;
            }
        }

        /// <summary>
        /// 主群が入っているか
        /// </summary>
        /// <param name="groupSelect"></param>
        private static bool IsContainsMainGroup(bool[] groupSelect)
        {
            // Reports the checkbox of the first main entry; returns false when no entry is main.
            int idx = 0;
            foreach (GroupInfo info in Instance._groupInfo)
            {
                // 主群
                if (info.groupType == GroupInfo.GroupType.MainGroup)
                {
                    // 主群をみたとき　チェックがあるかどうか
                    if (groupSelect[idx])
                        return true;
                    return false;
                }
            idx++;
            }
            // ありえないパターン
            return false;
        }
    }

    /// <summary>
    /// グループ情報クラス
    /// </summary>
    public class GroupInfo
    {
        // グループの設定
        public enum GroupType
        {
            Unassigned,     //  割り当てなし
            MainGroup,      //  主群
            SubGroup        //　副群
        }
        /// <summary>
        /// Refers to an element of _allGroups from the last load.
        /// </summary>
        public Group group { get; set; }
        // グループの設定
        public GroupType groupType { get; set; }
    }
}
