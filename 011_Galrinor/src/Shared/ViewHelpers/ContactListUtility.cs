/*
 * Builds the filtered lists of groups, peer terminals and chat users for the contact list. The
 * display modes come from Settings and the data from Global.UserAgent and Global.ChatWorkspace.
 * GetGroups and GetUserAgents each apply an admin-restriction check, then a UI-version check, then
 * a mode-specific filter. GetChatGroups and GetChatUsers call them when Settings.KittingFmtVersion
 * is above 1. Most rejected cases return null rather than an empty sequence, so callers must check
 * for null. Where a result is sorted, codes are compared as integers parsed from Cd.
 */
using Plugin.Chat.Models;
using Plugin.Galrinor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Shared.ViewHelpers
{
    public static class ContactListUtility
    {
        /// <summary>
        /// グループ表示の絞込値
        /// </summary>
        public enum ViewMode
        {
            /// <summary>
            /// With an empty or "1" UiVersion, GetGroups returns null when the group mode has this
            /// value.
            /// </summary>
            None = 0,
            //全表示
            All = 1,
            //参加のみ
            Joined = 2,
            //本務のみ
            Main = 3,
            //カスタム(新規設定)
            Custom = 4,
        }

        /// <summary>
        /// グループ一覧を取得
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Group> GetGroups(bool refresh = false)
        {
            // Group lists are suppressed when the format version is above 1 or the layout is
            // Phone, unless the TalkModeGroup flag is set. For example, format 2 with the flag
            // false returns null before any view mode is read.
            if ((Settings.KittingFmtVersion > 1 || ViewSettings.Layout == GalrinorViewLayouts.Phone) && !Settings.AdminSettings.FunctionRestrictions.TalkModeGroup)
            {
                //Fmt2以降のハンディの場合は管理者設定
                return null;
            }

            // ハンディレイアウト版の場合は設定値が「無効」の場合は空リストを返す
            if (String.IsNullOrEmpty(Settings.UiVersion) || Settings.UiVersion == "1")
            {
                // Only these UI versions stop here on mode None. For other UiVersion values, None
                // falls through the mode checks to the final else branch, which also yields null.
                if (Settings.ContactListGroupViewMode == (int)ViewMode.None)
                {
                    // 「無効なら空リスト」
                    return null;
                }
            }

            var userAgent = Global.UserAgent;
            // Without a current UserAgent there is nothing to query, so null is returned before
            // any group fetch.
            if (userAgent == null)
            {
                return null;
            }

            // Main mode needs only the agent's own groups, so it returns before GetAllGroups is
            // called. The result is a one-element array, or null when there is no main group.
            if (Settings.ContactListGroupViewMode == (int)ViewMode.Main)
            {
                // 本務のみ
                var main = userAgent.GetMyGroup(refresh);
                return main.Main == null ? null : new[] { main.Main };
            }

            var all = userAgent.GetAllGroups(refresh);//UserAgentで取得する
            // A missing or empty full list returns null for the All, Joined and Custom modes
            // alike.
            if (all == null || all.Count() == 0)
            {
                return null;
            }

            // Codes are compared as integers, so "10" sorts after "9". A code int.Parse cannot
            // read raises an exception when the result is enumerated, because OrderBy is deferred.
            if (Settings.ContactListGroupViewMode == (int)ViewMode.All)
            {
                //全表示
                return all.OrderBy(o => int.Parse(o.Cd));
            }
            else if (Settings.ContactListGroupViewMode == (int)ViewMode.Joined)
            {
                //参加のみ
                var joind = userAgent.GetMyGroup(refresh);

                // Collects the main group's code and every sub group's code. A main group with an
                // empty code is left out, while sub codes are added as they are.
                var inGroups = new List<string>();
                if (joind.Main != null && !string.IsNullOrEmpty(joind.Main.Cd))
                {
                    inGroups.Add(joind.Main.Cd);
                }
                foreach (var sub in joind.Subs)
                {
                    inGroups.Add(sub.Cd);
                }

                // Entries with a null code are dropped before the numeric sort, so only joined
                // groups that have a code reach int.Parse.
                return all.Where(p => p != null && p.Cd != null && inGroups.Contains(p.Cd)).OrderBy(o => int.Parse(o.Cd));
            }
            else if (Settings.ContactListGroupViewMode == (int)ViewMode.Custom)
            {
                // カスタム
                var joind = userAgent.GetMyGroup(refresh);
                // Keeps only groups whose code appears in Settings.CustomGroupNos, ordered
                // numerically.
                return all.Where(p => p != null && p.Cd != null && Settings.CustomGroupNos.Contains(p.Cd)).OrderBy(o => int.Parse(o.Cd));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// UserAgent一覧を取得
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<UserAgent> GetUserAgents(bool refresh = false)
        {
            // Same gate as GetGroups but keyed on TalkModeIndividual, so group and individual
            // lists can be restricted separately.
            if ((Settings.KittingFmtVersion > 1 || ViewSettings.Layout == GalrinorViewLayouts.Phone) && !Settings.AdminSettings.FunctionRestrictions.TalkModeIndividual)
            {
                //Fmt2以降のハンディの場合は管理者設定
                return null;
            }

            // ハンディレイアウト版の場合は設定値が「無効」の場合は空リストを返す
            if (String.IsNullOrEmpty(Settings.UiVersion) || Settings.UiVersion == "1")
            {
                // Personal mode 0 is the disabled value. The later checks treat 1 to 4 as all,
                // joined, main and custom, matching the ViewMode numbers used for groups.
                if (Settings.ContactListPersonalViewMode == 0)
                {
                    // 「無効なら空リスト」
                    return null;
                }
            }

            var ua = Global.UserAgent;
            if (ua == null)
            {
                return null;
            }

            var all = ua.OtherAgents(refresh);

            if (Settings.ContactListPersonalViewMode == 1)
            {
                // Mode 1 returns OtherAgents as fetched, with no filter and no sort.
                return all;
            }
            else if (Settings.ContactListPersonalViewMode == 4)
            {
                // Matches each agent's code text against Settings.CustomGalrinorNos and sorts
                // numerically. For example, codes 12 and 3 come out as 3, 12.
                return all.Where(p => p != null && Settings.CustomGalrinorNos.Contains(p.Cd.ToString())).OrderBy(o => int.Parse(o.Cd.ToString()));
            }
            else
            {
                // Modes 2 and 3 need the full group list. If it is missing or empty, both return
                // null even though their filters read only GetMyGroup.
                var allGroups = ua.GetAllGroups(refresh);//UserAgentで取得する
                if (allGroups == null || allGroups.Count() == 0)
                {
                    return null;
                }

                if (Settings.ContactListPersonalViewMode == 2)
                {
                    //参加のみ
                    var myGroup = ua.GetMyGroup(refresh);

                    var inUas = new List<string>();
                    if (myGroup.Main != null && !string.IsNullOrEmpty(myGroup.Main.Cd))
                    {
                        // Seeds the set with the main group's member codes, excluding null codes
                        // and the agent's own code.
                        inUas = myGroup.Main.Members.Select(p => p.Cd).Where(p => p != null && p != ua.MyCd.ToString()).ToList();
                    }
                    foreach (var sub in myGroup.Subs)
                    {
                        // Each sub group's member codes are unioned in, so a member found in
                        // several groups appears once.
                        inUas = sub.Members.Select(p => p.Cd).Union(inUas).ToList();
                    }

                    // The result keeps the order of OtherAgents; this mode applies no numeric
                    // sort.
                    return all.Where(p => p != null && inUas.Contains(p.Cd.ToString()));
                }
                else if (Settings.ContactListPersonalViewMode == 3)
                {
                    //本分のみ
                    var myGroup = ua.GetMyGroup(refresh);

                    var inUas = new List<string>();
                    if (myGroup.Main != null && !string.IsNullOrEmpty(myGroup.Main.Cd))
                    {
                        // Only main-group members count. With no main group the set stays empty,
                        // so the result is an empty sequence rather than null.
                        inUas = myGroup.Main.Members.Select(p => p.Cd).ToList();
                    }

                    return all.Where(p => p != null && inUas.Contains(p.Cd.ToString()));
                }
                else
                {
                    // Any other personal mode value, for example 5, yields null.
                    return null;
                }
            }
        }

        /// <summary>
        /// 自分のメインサブグループ一覧を取得
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Group> GetChatGroups(bool refresh = false, bool voipRefresh = false)
        {
            if ((Settings.KittingFmtVersion > 1 || ViewSettings.Layout == GalrinorViewLayouts.Phone) && !Settings.AdminSettings.FunctionRestrictions.TalkModeGroup)
            {
                //Fmt2以降のハンディの場合は管理者設定
                return null;
            }

            // The own groups are read with voipRefresh. The main group is inserted at index 0,
            // ahead of the subs in their given order.
            var myGroup = Global.UserAgent.GetMyGroup(voipRefresh);
            var groups = myGroup.Subs != null ? myGroup.Subs.ToList() : new Group[] { }.ToList();
            var mainGroup = myGroup.Main;
            if (mainGroup != null)
            {
                groups.Insert(0, mainGroup);
            }

            List<Group> list = null;
            // For format versions above 1, the list built above is replaced by the mode-filtered
            // GetGroups output. A null from GetGroups becomes an empty list.
            if (Settings.KittingFmtVersion > 1)
            {
                // IMESH配備ＦＭＴ2.0以降の場合はGetGroupsから取得する
                list = GetGroups()?.ToList() ?? new List<Group>();
            }
            else
            {
                list = groups;
            }
            return list.ToArray();
        }

        /// <summary>
        /// MLocaユーザー情報一覧を取得
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Plugin.Chat.Models.User> GetChatUsers(bool refresh = false, bool voipRefresh = false)
        {
            // Terminal candidates come from the mode-filtered GetUserAgents for format versions
            // above 1, otherwise from every other agent. A null result is replaced by an empty
            // list.
            var allTerminals = Settings.KittingFmtVersion > 1 ? GetUserAgents(voipRefresh) : Global.UserAgent.OtherAgents(voipRefresh);
            if (allTerminals == null)
            {
                allTerminals = new List<UserAgent>();
            }

            var team = Global.ChatWorkspace.Team;
            // A failed cache refresh is logged and ignored, so the users below are read from
            // whatever the team already holds.
            if (refresh)
            {
                try
                {
                    team.RefreshCaches();
                }
                catch (Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", "キャッシュの更新に失敗しました。" + ex.Message + ", " + ex.StackTrace);
                }
            }
            var allUsers = team.GetUsers();
            if (allUsers == null)
            {
                allUsers = new List<Plugin.Chat.Models.User>();
            }

            var result = new List<Plugin.Chat.Models.User>();

            try
            {
                // Chat users whose Id starts with "MLOCA-", excluding the own user, are added to
                // the result first, in the team's order.
                var otherUsers = allUsers.Where(p => p != null && p.Id != null && p.Id != Global.ChatWorkspace.Me.Id && p.Id.StartsWith("MLOCA-"));
                if (otherUsers != null)
                {
                    foreach (var user in otherUsers)
                    {
                        // In Custom mode only ids listed in Settings.CustomMLocaUsers are kept.
                        // Any other mode keeps every matching user.
                        if (Settings.ContactListMLocaUserViewMode == (int)ViewMode.Custom)
                        {
                            // カスタム
                            if (!Settings.CustomMLocaUsers.Contains(user.Id))
                            {
                                continue;
                            }
                        }

                        if (user != null)
                            result.Add(user);
                    }
                }
            }
            catch (Exception ex)
            {
                // 強制ログアウト端末のuserIdのみが取得できる場合があり、4桁のIDと大文字のMの時にエラーになる
                Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", "Userのフィルタリングに失敗しました。" + ex.Message + ", " + ex.StackTrace);
                // If filtering throws, the users gathered so far are returned and the terminal
                // part is skipped.
                return result;
            }

            // When individual talk is restricted by this gate, only the MLoca users are returned.
            if ((Settings.KittingFmtVersion > 1 || ViewSettings.Layout == GalrinorViewLayouts.Phone) && !Settings.AdminSettings.FunctionRestrictions.TalkModeIndividual)
            {
                //Fmt2以降のハンディの場合は管理者設定
                return result;
            }

            // Maps agent id text to chat user. Only terminals with an entry here can be added to
            // the result.
            var uaIds = ChatUtils.GetUserAgentIds(allUsers);
            if (uaIds == null)
            {
                uaIds = new Dictionary<string, Plugin.Chat.Models.User>();
            }

            try
            {
                // vpt端末一覧（MLocaユーザではないもの）+ 自分
                var terminals = allTerminals.Where(p => p != null && uaIds.ContainsKey(p.Id.ToString()));
                var array = new List<UserAgent>();
                foreach (var ele in terminals)
                {
                    if (ele != null)
                        array.Add(ele);
                }
                // Terminals are ordered with CommonUtil.UserAgentCompare, and their chat users are
                // then appended after the MLoca users.
                array.Sort(CommonUtil.UserAgentCompare);
                foreach (var ua in array)
                {
                    if (ua != null && uaIds.ContainsKey(ua.Id.ToString()) && uaIds[ua.Id.ToString()] != null)
                    {
                        result.Add(uaIds[ua.Id.ToString()]);
                    }
                }
            }
            catch (Exception ex)
            {
                // 未登録端末の場合はfullnameが取得できず4桁以外になり、取得のたびにエラーが発生するためそのまま表示することにする。
                Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", "Userのソートに失敗しました。" + ex.Message + ", " + ex.StackTrace);
                // A throw in the sort returns only the MLoca users. A throw during the append loop
                // returns whatever was appended before it.
                return result;
            }

            return result;
        }
    }
}
