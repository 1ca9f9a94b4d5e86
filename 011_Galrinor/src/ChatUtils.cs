/*
 * Maps chat identifiers to the names the app shows, and keeps chat channel membership in step with
 * the signed-in user's groups and agents. The two nested converters turn user and channel IDs into
 * display names. They look up agents and groups through Shared.Global.UserAgent and chat users
 * through the workspace team, and the layout in Shared.ViewSettings picks the format. In the IM530
 * layout, channel names come back as several lines that GetChannelDisplayStringFor530 splits
 * apart. Group channels are found by a search key built from the customer code and group code, and
 * SyncSubscribeChannels joins and leaves them under a shared static lock. Direct channels are
 * reached by turning an agent ID into a chat user ID with CreateChatUserId, while the remaining
 * static helpers read group, operator, MLoca and location data.
 */
using Plugin.Chat;
using Plugin.Chat.Models;
using Channel = Plugin.Chat.Models.Channel;
using Plugin.MLoca;
using Plugin.MLoca.Models;



using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;
using System.Linq;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;

namespace Galrinor
{
    public class ChatUtils
    {
        //名称変換
        public class UserNameConverter : IUserDiaplayNameConverter
        {
            /// <summary>
            /// Read from resources once, when the converter is built. When IsHandyViewLayout is set
            /// it is shown for any user that can't be resolved; other layouts show the raw user ID
            /// instead.
            /// </summary>
            private string UnknownUserName = AppResources.Chat_UnknownName;

            /// <summary>
            /// Resolves a name through an ordered chain: type "A" users first, then the signed-in
            /// chat user, then IDs that name an agent, then the name passed in. With
            /// IsHandyViewLayout set and Layout IM530, a type "A" user shows the admin name
            /// resource. With IsHandyViewLayout clear and Layout Phone, the same user shows an
            /// empty string. A type "A" user reaches the own-user check only when neither condition
            /// holds.
            /// </summary>
            public string ConvertTo(string userId, string userName, string type)
            {
                string myUserName = (Galrinor.Shared.ViewSettings.IsHandyViewLayout) ? AppResources.Chat_MyName : AppResources.Phone_Chat_MyName;
                string unknownUserName = (Galrinor.Shared.ViewSettings.IsHandyViewLayout) ? UnknownUserName : userId;

                if (type == "A" && Galrinor.Shared.ViewSettings.IsHandyViewLayout)
                {
                    return (Galrinor.Shared.ViewSettings.Layout == GalrinorViewLayouts.IM530) ? AppResources.Chat_AdminUserName : userName;
                }
                else if (type == "A" && Galrinor.Shared.ViewSettings.Layout == GalrinorViewLayouts.Phone)
                {
                    return "";
                }
                else if (Shared.Data.Local.Settings.ChatUserId == userId)
                {
                    return myUserName;
                }
                else
                {
                    // With no agent data loaded, every remaining user gets the unknown name, even
                    // IDs that don't start with "GALRINOR".
                    if (Galrinor.Shared.Global.UserAgent == null)
                        return unknownUserName;
                    var idItems = userId.Split('-');
                    // IDs of the form "GALRINOR-<agentId>" are resolved through the known agents. Any
                    // other ID shows the name passed in.
                    if (idItems.Length >= 2 && idItems[0] == "GALRINOR")
                    {
                        var agents2 = Shared.Global.UserAgent.OtherAgents(false);
                        // The agent is matched by comparing Id.ToString() with the second segment.
                        // "GALRINOR-42" and "GALRINOR-42-us" both look for an agent whose Id
                        // prints as "42", and later segments are ignored.
                        var agent2 = agents2?.FirstOrDefault(p => p.Id.ToString() == idItems[1]);
                        if (agent2 != null)
                        {
                            return Shared.ViewUtils.GetUserDisplayName(agent2, false);
                        }
                        else
                            return unknownUserName;
                    }
                    else
                        return userName;
                }
            }
        }

        /// <summary>
        //チャネルの名称変換を行います
        /// </summary>
        public class ChannelNameConverter : IChannelDiaplayNameConverter
        {
            // "DM"の代わりにチャネル名に表示される
            private string unitChannelTitle = null;
            /// <summary>
            /// Both titles start null, are read from resources on the first ConvertTo call, and are
            /// then reused for the converter's lifetime.
            /// </summary>
            private string personalChannelTitle = null;
            
            /// <summary>
            /// Chooses between the one-line form and the IM530 multi-line form by layout alone.
            /// channelId is passed along, but neither method reads it.
            /// </summary>
            public string ConvertTo(string channelId, string channelName, string type, string searchKey, string[] directMemberIds)
            {
                if (unitChannelTitle == null)
                {
                    unitChannelTitle = AppResources.Chat_UnitChannel;
                }
                if (personalChannelTitle == null)
                {
                    personalChannelTitle = AppResources.ChatPage_TabTitle_Personal;
                }

                var dispName = string.Empty;
                if (!(Galrinor.Shared.ViewSettings.Layout == GalrinorViewLayouts.IM530))
                {
                    dispName = ConvertToBase(channelId, channelName, type, searchKey, directMemberIds);
                }
                else
                {
                    dispName = ConvertTo_Im530Multiline(channelId, channelName, type, searchKey, directMemberIds);
                }
                return dispName;
            }

            /// <summary>
            /// Returns a one-line name and falls back to the channelName passed in whenever a
            /// lookup finds nothing or the type isn't handled. "P" names come from the group whose
            /// code is the fourth search-key segment for this customer. "D" names come from the
            /// first member other than the signed-in user. "U" always gets a read-only resource and
            /// ignores channelName.
            /// </summary>
            public string ConvertToBase(string channelId, string channelName, string type, string searchKey, string[] directMemberIds)
            {
                if (Galrinor.Shared.Global.UserAgent == null)
                    return channelName;
                if (type == "P")
                {
                    if (searchKey == null)
                        return channelName;
                    var keys = searchKey.Split('/');
                    // Keys with more than four segments also pass, and only the first four are
                    // read. For "GALRINOR/C1/G/12" with customer C1 and group 12 named "Sales",
                    // Handy gives "[12]Sales" and other layouts give "Sales".
                    if (keys.Length >= 4)
                    {
                        if (keys[0] == "GALRINOR" && keys[1] == Shared.Global.UserAgent.MyCustomerCd && keys[2] == "G")
                        {
                            var groups = Shared.Global.UserAgent.GetAllGroups(false);
                            var group = groups?.FirstOrDefault(p => p.Cd == keys[3]);
                            if (group != null)
                            {
                                // A group whose name is just its code shows the group label
                                // instead: in Handy, the label, a colon and "12"; elsewhere, the
                                // label directly followed by "12".
                                if (group.Cd == group.Name)
                                {
                                    string colon = (Galrinor.Shared.ViewSettings.Layout == GalrinorViewLayouts.Handy) ? ":" : "";
                                    return Shared.Resx.AppResources.Label_Group + colon + group.Cd;
                                }
                                else
                                {
                                    var ret2 = (Galrinor.Shared.ViewSettings.Layout == GalrinorViewLayouts.Handy) ? $"[{group.Cd}]{group.Name}" : $"{group.Name}";

                                    return ret2;
                                }
                            }
                            // Code "0" is the synthetic all-users group joined by
                            // SyncSubscribeChannels. It gets its own resource name, but only when
                            // no real group carries that code.
                            if (keys[3] == "0")
                            {
                                return Shared.Resx.AppResources.Galrinor_GroupZero_Name;
                            }
                        }
                    }
                    return channelName;
                }

                if (type == "D") //   "D"= def chat dialog
                {
                    // Returns on the first member that isn't the signed-in user, so a direct
                    // channel is named after the other party. If the array is empty or every
                    // member is the signed-in user, the loop ends and channelName is returned.
                    foreach (var id in directMemberIds)
                    {
                        if (id == Shared.Data.Local.Settings.ChatUserId)
                            continue;
                        var idItems = id.Split('-');
                        if (idItems.Length >= 2 && idItems[0] == "GALRINOR")
                        {
                            if (Shared.Global.UserAgent != null)
                            {
                                var agents2 = Shared.Global.UserAgent.OtherAgents(false);
                                var agent2 = agents2?.FirstOrDefault(p => p.Id.ToString() == idItems[1]);
                                if (agent2 != null)
                                {
                                    // When an agent's display name equals its code, the unit
                                    // channel title is put in front, such as the title followed by
                                    // "105". Otherwise the formatted agent name is used.
                                    if (agent2.Cd.ToString() == agent2.DisplayName)
                                    {
                                        return unitChannelTitle + agent2.DisplayName;
                                    }
                                    else
                                    {
                                        return Shared.ViewUtils.GetUserDisplayName(agent2, false);
                                    }
                                }
                            }
                            return channelName;
                        }
                        else
                        {
                            // Members whose IDs don't start with "GALRINOR", such as the "MLOCA-"
                            // members read by GetLatestMLocaUser, are looked up as chat users in
                            // the workspace team.
                            if (Shared.Global.ChatWorkspace != null)
                            {
                                var team = Shared.Global.ChatWorkspace.Team;
                                var user = team.GetUser(id);
                                if (user != null)
                                {
                                    return user.DisplayName;
                                }
                            }
                            return channelName;
                        }
                    }
                    return channelName;
                }

                // Read only channel
                if (type == "U")
                {
                    // Handy gets its own resource, and every other layout gets the Phone resource.
                    var channelNameStr =  (Galrinor.Shared.ViewSettings.Layout == GalrinorViewLayouts.Handy)
                        ? Shared.Resx.AppResources.Chat_ReadOnlyChannelName : Shared.Resx.AppResources.Phone_Chat_ReadOnlyChannelName;
                    return channelNameStr;
                }

                return channelName;

            }

            private string ConvertTo_Im530Multiline(string channelId, string channelName, string type, string searchKey, string[] directMemberIds)
            {
                if (Galrinor.Shared.Global.UserAgent == null)
                    return string.Empty;

                string spc = " ";
                // グループのとき
                if (type == "P")
                {
                    if (searchKey == null)
                        return string.Empty;
                    var keys = searchKey.Split('/');
                    if (keys.Length >= 4)
                    {
                        if (keys[0] == "GALRINOR" && keys[1] == Shared.Global.UserAgent.MyCustomerCd && keys[2] == "G")
                        {
                            var groups = Shared.Global.UserAgent.GetAllGroups(false);
                            var group = groups?.FirstOrDefault(p => p.Cd == keys[3]);
                            if (group != null)
                            {
                                var retDisplayName = string.Empty;
                                if (group.Cd == group.Name)
                                {
                                    retDisplayName = Shared.Resx.AppResources.Label_Group + spc + group.Cd;
                                    // 折り返し
                                    retDisplayName += $"{Environment.NewLine}{ Shared.Resx.AppResources.Label_Group}{spc}{group.Cd}";

                                    return retDisplayName;
                                }
                                retDisplayName = $"[{group.Cd}]{spc}{group.Name}";
                                // 折り返し
                                retDisplayName += $"{Environment.NewLine}{ Shared.Resx.AppResources.Label_Group}{spc}[{group.Cd}]{Environment.NewLine}{group.Name}";

                                return retDisplayName;
                            }
                            if (keys[3] == "0")
                            {
                                // 折り返し
                                return $"{Shared.Resx.AppResources.Galrinor_GroupZero_Name}{Environment.NewLine}{Shared.Resx.AppResources.Galrinor_GroupZero_Name}";
                            }
                        }
                    }
                    return $"{channelName}{Environment.NewLine}{channelName}";
                }

                if (type == "D") //   "D"= def chat dialog
                {
                    foreach (var id in directMemberIds)
                    {
                        if (id == Shared.Data.Local.Settings.ChatUserId)
                            continue;
                        var idItems = id.Split('-');
                        if (idItems.Length >= 2 && idItems[0] == "GALRINOR")
                        {
                            if (Shared.Global.UserAgent != null)
                            {
                                string retDispName = string.Empty;
                                var agents2 = Shared.Global.UserAgent.OtherAgents(false);
                                var agent2 = agents2?.FirstOrDefault(p => p.Id.ToString() == idItems[1]);
                                if (agent2 != null)
                                {
                                    var retDisplayName = "";
                                    // An agent whose display name equals its code, say 105, gives
                                    // two lines. The first is "[105] " followed by the formatted
                                    // name; the second is the personal tab title, a space and "
                                    // [105]".
                                    if (agent2.Cd.ToString() == agent2.DisplayName)
                                    {
                                        retDisplayName = "[" + agent2.Cd.ToString() + "]" + spc + Shared.ViewUtils.GetUserDisplayName(agent2, false); ;

                                        // 折り返し
                                        retDisplayName += $"{Environment.NewLine}{personalChannelTitle}{spc}{" [" + agent2.Cd.ToString() + "]"}";
                                        return retDisplayName;

                                    }
                                    else
                                    {
                                        // 折り返し
                                        retDisplayName = Shared.ViewUtils.GetUserDisplayName(agent2, false);
                                        retDisplayName += $"{Environment.NewLine}{personalChannelTitle}{spc}{ "[" + agent2.Cd.ToString() + "]" }";
                                        // Other agents get three lines: the formatted name, the
                                        // personal title with "[105]", and GetUserDisplayName
                                        // called with true as its second argument.
                                        retDisplayName += $"{Environment.NewLine}{Shared.ViewUtils.GetUserDisplayName(agent2, true)}";

                                        return retDisplayName;
                                    }
                                }
                            }
                            return $"{channelName}{Environment.NewLine}{channelName}";
                        }
                        else
                        {
                            if (Shared.Global.ChatWorkspace != null)
                            {
                                var team = Shared.Global.ChatWorkspace.Team;
                                var user = team.GetUser(id);
                                if (user != null)
                                {
                                    // 折り返し
                                    return user.DisplayName + Environment.NewLine + user.DisplayName;
                                }
                            }
                            return $"{channelName}{Environment.NewLine}{channelName}";
                        }
                    }
                    return $"{channelName}{Environment.NewLine}{channelName}";
                }

                // Read only channel
                if (type == "U")
                {
                    // Both lines use the Phone resource because this private method is only called
                    // from ConvertTo when the layout is IM530.
                    var channelNameStr = Shared.Resx.AppResources.Phone_Chat_ReadOnlyChannelName + Environment.NewLine + Shared.Resx.AppResources.Phone_Chat_ReadOnlyChannelName;
                    return channelNameStr;
                }

                return $"{channelName}{Environment.NewLine}{channelName}";

            }
        }

        /// <summary>
        /// Code of the synthetic all-users group. SyncSubscribeChannels always joins its channel
        /// and never leaves it, GetGroupChatChannelList skips it, and GetGroupChatChannelAllUser
        /// fetches it.
        /// </summary>
        public const string GROUP_CD_SUBSCRIBE_ALL = "0";
        /// <summary>
        /// MLoca message ID that PostMLocaMessageRead never reports as read.
        /// </summary>
        public const string SOS_MESSAGEID = "SOS";
        /// <summary>
        /// One static lock shared by every SyncSubscribeChannels call, so two syncs never join or
        /// leave channels at the same time.
        /// </summary>
        readonly static object _subscribeLock = new object();

        /// <summary>
        /// Maps each mode to its settings label. A value outside the four named members, such as a
        /// stored integer outside 0 to 3, gives an empty string.
        /// </summary>
        public static string GetMLocaUserModeName(MLocaUserSettingMode mode)
        {
            if (mode == MLocaUserSettingMode.SendTo)
                return AppResources.MLocaUserSettingPage_SendTo;
            else if (mode == MLocaUserSettingMode.RecieveFrom)
                return AppResources.MLocaUserSettingPage_RecieveFrom;
            else if (mode == MLocaUserSettingMode.Any)
                return AppResources.MLocaUserSettingPage_Any;
            else if (mode == MLocaUserSettingMode.Fixed)
                return AppResources.MLocaUserSettingPage_Fixed;
            else
                return string.Empty;
        }

        /// <summary>
        /// Makes the joined group channels match the user's groups. The target set is the sub
        /// groups, the main group and the synthetic group "0". Each target channel that its search
        /// key doesn't find is created as a public channel and joined, and existing channels are
        /// joined only when missing from JoinedChannels. Joined "P" channels for this customer
        /// whose code isn't a target are then left. groupRefresh is only forwarded to GetMyGroup.
        /// </summary>
        public static void SyncSubscribeChannels(bool groupRefresh = false)
        {
            lock (_subscribeLock)
            {
                EventLogger.LogTrace("iMESH", "ChatUtils.SyncSubscribeChannels() start.");
                var ws = Shared.Global.ChatWorkspace;
                if (ws == null)
                    return;
                // Group channels are found by a search key of the form "GALRINOR/<customer>/G/<cd>".
                // For example, customer "C1" and group "12" give "GALRINOR/C1/G/12".
                var baseKey = "GALRINOR/" + Shared.Global.UserAgent.MyCustomerCd + "/G/";
                var chatTeam = ws.Team;

                var chatJoinedChs = chatTeam.JoinedChannels;
                var myGroup = Shared.Global.UserAgent.GetMyGroup(groupRefresh);
                // A null Subs becomes an empty list, so the Add calls below always have a list to
                // grow.
                List<Group> targetGroups = myGroup.Subs != null ? myGroup.Subs.ToList() : new Group[0].ToList();
                var main = myGroup.Main;
                if (main != null)
                {
                    targetGroups.Add(main);
                }
                // 全員呼び出し用　--------------------------------
                var tmpgroup = new Group();
                // The synthetic group carries only a code, and both loops below match groups by
                // code alone.
                tmpgroup.Cd = GROUP_CD_SUBSCRIBE_ALL;
                targetGroups.Add(tmpgroup);//★全員呼び出し

                foreach (var g in targetGroups)
                {
                    var chName = baseKey + g.Cd;
                    var ch1 = chatTeam.GetChannelBySearchKey(chName);
                    if (ch1 == null)
                    {
                        ch1 = chatTeam.CreatePublicChannel(chName, chName);
                        chatTeam.Join(ch1);
                        EventLogger.LogTrace("iMESH", "ChatUtils.SyncSubscribeChannels() chatTeam.Join(newCreate) ch=" + ch1.DisplayName + " Id=" + ch1.Id);
                    }
                    else
                    {
                        if (!chatJoinedChs.Any(p => p.Id == ch1.Id))
                        {
                            chatTeam.Join(ch1);
                            EventLogger.LogTrace("iMESH", "ChatUtils.SyncSubscribeChannels() chatTeam.Join ch=" + ch1.DisplayName + " Id=" + ch1.Id);
                        }
                    }
                }

                // Channels to leave are gathered first and left after the loop, so no Leave call
                // runs while chatJoinedChs is being enumerated.
                var leaveChannels = new List<Channel>();
                foreach (var ch in chatJoinedChs)
                {
                    if (ch.Type != ChannelType.P)
                        continue;
                    if (string.IsNullOrEmpty(ch.SearchKey))
                        continue;
                    var keys = ch.SearchKey.Split('/');
                    // Only keys with exactly four segments, "GALRINOR/<customer>/G/<cd>", count as
                    // group channels. Any other shape stays joined.
                    if (keys.Length != 4)
                        continue;
                    // The third segment isn't compared here, so any four-segment key with this
                    // customer code counts. A joined "GALRINOR/C1/G/7" is left once group 7 is no
                    // longer a target.
                    if (keys[0] != "GALRINOR" || keys[1] != Shared.Global.UserAgent.MyCustomerCd)
                        continue;
                    if (keys[3] == GROUP_CD_SUBSCRIBE_ALL)
                        continue;
                    var t = targetGroups.Any((p) => p.Cd == keys[3]);
                    if (!t) leaveChannels.Add(ch);


                }
                foreach (var vm in leaveChannels)
                {
                    chatTeam.Leave(vm);
                    EventLogger.LogTrace("iMESH", "ChatUtils.SyncSubscribeChannels() leave ch=" + vm.DisplayName);
                }
                EventLogger.LogTrace("iMESH", "ChatUtils.SyncSubscribeChannels() end. count=" + chatTeam.JoinedChannels.Count);
            }
        }

        /// <summary>
        /// 直近のMLoca送受信を行ったユーザのチャットユーザIDを取り出します
        /// </summary>
        /// <returns></returns>
        public static string GetLatestMLocaUser()
        {
            // Stays empty unless a matching post is found, so no MLoca channels, no matching posts
            // or an early exception all give an empty string.
            string latestUserAgentId = string.Empty;
            // The stored integer is cast straight to the enum, which ties its meaning to the
            // declaration order of MLocaUserSettingMode.
            var mode = (MLocaUserSettingMode)Settings.MLocaUserMode;
            string ret;
            if (mode == MLocaUserSettingMode.Fixed)
                ret = Settings.MLocaUserFixedUserId;
            else
            {
                try
                {
                    var ws = Shared.Global.ChatWorkspace;
                    var chatTeam = ws.Team;

                    // Selects posts by direction: RecieveFrom keeps posts from others, SendTo
                    // keeps the signed-in user's own posts, and Any keeps all. Posts without a
                    // user never match.
                    Func<Post, bool> getLambda = (p) =>
                    {
                        if (p == null || p.User == null)
                            return false;

                        var userId = ws.Me.Id;
                        switch (mode)
                        {
                            case MLocaUserSettingMode.RecieveFrom:
                                return p.User.Id != userId;
                            case MLocaUserSettingMode.SendTo:
                                return p.User.Id == userId;
                            case MLocaUserSettingMode.Any:
                                return true;
                        }
                            
                        return false;
                    };

                    // Only direct channels with a member ID starting with "MLOCA-" are scanned.
                    // The ID is upper-cased before the compare, so "mloca-7" matches too.
                    var chanels = chatTeam.JoinedChannels.Where(p => p.Type == ChannelType.D &&
                    (null != p.DirectMemberIds.Where(q => q.ToUpper().StartsWith("MLOCA-")).FirstOrDefault()));
                    var latestTime = DateTimeOffset.MinValue;
                    foreach (var ch in chanels)
                    {
                        try
                        {
                            // Each channel contributes its newest matching post. A channel wins
                            // only if that post is strictly newer than the best so far, so on
                            // equal times the channel seen first is kept. An exception inside one
                            // channel only skips that channel.
                            var targetPost = ch.Posts.Where(getLambda).OrderByDescending(p => p.Time).FirstOrDefault();
                            if (targetPost != null && targetPost.Time > latestTime)
                            {
                                var id = ch.DirectMemberIds.Where(p => p.ToUpper().StartsWith("MLOCA-")).FirstOrDefault();
                                if (string.IsNullOrEmpty(id))
                                    continue;
                                latestTime = targetPost.Time;

                                latestUserAgentId = id;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }

                // An exception outside the per-channel try still returns whatever ID was found
                // before it. A null workspace throws before any channel is read, so it gives an
                // empty string.
                ret = latestUserAgentId;
            }

            return ret;
        }

        /// <summary>
        /// Settings store these as integers, RecieveFrom 0 through Fixed 3 by declaration order.
        /// Inserting or reordering members changes what stored settings mean.
        /// </summary>
        public enum MLocaUserSettingMode
        {
            RecieveFrom,
            SendTo,
            Any,
            Fixed
        }

        public static string GetChannelDisplayStringFor530(string src, int lineNumber = -1)
        {

            string[] spl = { Environment.NewLine };
            var items = src.Split(spl, StringSplitOptions.None);
            if (lineNumber > 0)
            {
                if (lineNumber == 2)
                    return items.Length > 2 ? items[2] : (items.Length > 1 ? items[1] : string.Empty);
                else
                    return items.Length > 2 ? items[1] : string.Empty;
            }
            else
            {
                return items[0];
            }
        }

        /// <summary>
        /// グループに対応するチャットグループを取得します
        /// </summary>
        /// <param name="groupCd"></param>
        /// <returns></returns>
        public static Channel GetGroupChatChannel(string groupCd)
        {
            // Builds the same search key as SyncSubscribeChannels but only looks it up, without
            // creating or joining the channel. A group not yet synced therefore gives whatever
            // GetChannelBySearchKey returns for an unknown key.
            var chatTeam = Shared.Global.ChatWorkspace.Team;
            var chName = "GALRINOR/" + Shared.Global.UserAgent.MyCustomerCd + "/G/" + groupCd;
            var ch1 = chatTeam.GetChannelBySearchKey(chName);
            return ch1;
        }

        /// <summary>
        /// Resolves group codes to channels in input order. It leaves out code "0" and any code
        /// whose lookup gives null, so the result can be shorter than groupCds.
        /// </summary>
        public static List<Channel> GetGroupChatChannelList(string[] groupCds, bool refresh)
        {
            EventLogger.LogTrace("iMESH", " ChatUtils.GetGroupChatChannelList start groupCds count=" + (groupCds == null ? -1: groupCds.Length));
            var chatChannnels = new List<Channel>();
            
            foreach (var groupCd in groupCds)
            {
                if (GROUP_CD_SUBSCRIBE_ALL == groupCd)
                {
                    EventLogger.LogTrace("iMESH", "ChatUtils.GetGroupChatChannelList  channel <<SKIPPED>> (ZERO) Cd=" + groupCd);
                    continue;
                }
                var ch = ChatUtils.GetGroupChatChannel(groupCd);
                if (ch == null)
                {
                    EventLogger.LogTrace("iMESH", "ChatUtils.GetGroupChatChannelList channel <<SKIPPED>> ch null groupCd=" + groupCd);
                    continue;
                }
                chatChannnels.Add(ch);
                EventLogger.LogTrace("iMESH", "ChatUtils.GetGroupChatChannelList channel add. dispname=" + ch.DisplayName + ":id=" + ch.Id + " groupCd=" + groupCd);
            }
            EventLogger.LogTrace("iMESH", " ChatUtils.GetGroupChatChannelList end ret count=" + (chatChannnels == null ? -1 : chatChannnels.Count));
            return chatChannnels;
        }

        public static List<Channel> GetGalrinorNosChatChannelList(string[] galrinorNos)
        {
            EventLogger.LogTrace("iMESH", "ChatUtils.GetGalrinorNosChatChannelList start galrinorNos count=" + (galrinorNos == null ? -1 : galrinorNos.Length));
            var chatChannnels = new List<Channel>();
            // Each code is matched against the agent's Cd text, mapped to that agent's Id, and
            // passed to GetPersonalChatChannel, which may create the channel. The user's own code,
            // unknown codes and null channels are skipped, so the result keeps input order but may
            // be shorter.
            var agents = Shared.Global.UserAgent.OtherAgents(false);
            string myCd = Shared.Global.UserAgent.MyCd.ToString();

            foreach (var galrinorNo in galrinorNos)
            {

                if (myCd == galrinorNo)
                {
                    EventLogger.LogTrace("iMESH", "ChatUtils.GetGalrinorNosChatChannelList channel <<SKIPPED>> (myCd) Cd=" + galrinorNo);
                    continue;
                }
                
                var agent = agents.FirstOrDefault((p) => p.Cd.ToString() == galrinorNo);
                if (agent == null)
                {
                    EventLogger.LogTrace("iMESH", "ChatUtils.GetGalrinorNosChatChannelList channel <<SKIPPED>> agent null galrinorNo=" + galrinorNo);
                    continue;
                }
                string userAgentId = agent.Id.ToString();
                var ch = ChatUtils.GetPersonalChatChannel(userAgentId);
                if (ch == null)
                {
                    EventLogger.LogTrace("iMESH", "ChatUtils.GetGalrinorNosChatChannelList channel <<SKIPPED>> ch null galrinorNo=" + galrinorNo);
                    continue;
                }
                chatChannnels.Add(ch);
                EventLogger.LogTrace("iMESH", "ChatUtils.GetGalrinorNosChatChannelList channel add. dispname=" + ch.DisplayName + ":id=" + ch.Id + " galrinorNo=" + galrinorNo);
            }
            EventLogger.LogTrace("iMESH", "ChatUtils.GetGalrinorNosChatChannelList end ret count=" + (chatChannnels == null ? -1 : chatChannnels.Count));
            return chatChannnels;
        }

        /// <summary>
        /// メイン画面のトップ画面で固定で表示するグループトークの全員
        /// </summary>
        public static Channel GetGroupChatChannelAllUser()
        {
            // Returns the channel for group "0", the all-users channel that SyncSubscribeChannels
            // keeps joined.
            return GetGroupChatChannel(GROUP_CD_SUBSCRIBE_ALL);
        }

        /// <summary>
        /// ユーザのUserAgentのIDに対応するダイレクトチャットチャネルを返却します
        /// </summary>
        /// <param name="userAgentId">ユーザエージェントID</param>
        /// <returns></returns>
        public static Channel GetPersonalChatChannel(string userAgentId)
        {
            Team chatTeam = Shared.Global.ChatWorkspace.Team;
            // The agent ID is first mapped to a chat user ID, which in JP may or may not carry the
            // region suffix. The direct channel between that user and the signed-in user is then
            // looked up or created.
            string chatUserId = CreateChatUserId(userAgentId);
            Channel chatChannel = null;
            try
            {
                chatChannel = chatTeam.GetOrCreateDirectChannel(chatUserId, Shared.Global.ChatWorkspace.Me.Id);
            }
            catch(Exception ex)
            {
                EventLogger.LogError("iMESH", ex.Message, ex);
                // 主に存在しないユーザIDを指定した時に発生するが、通信エラー(Appcenterが大丈夫か気になる)や、運用時にコードを間違った時に発生する
                // ここでは例外を消して次を保持、呼び出し元ではnullを見て対応する仕組みにしているもよう
            }

            return chatChannel;
        }
        public static Channel GetPersonalChatChannel2(string chatUserId)
        {
            // Same as GetPersonalChatChannel but takes a finished chat user ID, so
            // CreateChatUserId and its region suffix logic are skipped.
            Team chatTeam = Shared.Global.ChatWorkspace.Team;
            Channel chatChannel = null;
            try
            {
                chatChannel = chatTeam.GetOrCreateDirectChannel(chatUserId, Shared.Global.ChatWorkspace.Me.Id);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", ex.Message, ex);
                // 主に存在しないユーザIDを指定した時に発生するが、通信エラー(Appcenterが大丈夫か気になる)や、運用時にコードを間違った時に発生する
                // ここでは例外を消して次を保持、呼び出し元ではnullを見て対応する仕組みにしているもよう
            }

            return chatChannel;
        }

        /// <summary>
        /// 自分のチャットユーザー名を返却する。名前がコードと異なり、まだ含まれていない場合は先頭に[コード]を付ける
        /// </summary>
        /// <returns>The my chat user name with code.</returns>
        public static string GetMyChatUserNameWithCode()
        {
            // With MyCd 42, the name "Ops" becomes "[42] Ops". A name that is exactly "42" is kept
            // as is, and "Ops [42]" is kept because it already holds the pattern. For "GALRINOR"
            // IDs the agent's MyName is the starting name.
            var me = Shared.Global.ChatWorkspace.Me;
            var meId = me.Id;
            var meName = me.DisplayName;
            if (Shared.Global.UserAgent == null) return meName;
            var ids = meId.Split('-');
            if (ids.Length >= 2 && ids[0] == "GALRINOR")
            {
                // For GALRINOR users the agent's own name replaces the chat display name.
                meName = Shared.Global.UserAgent.MyName;
            }
            var pattern = "[" + Shared.Global.UserAgent.MyCd.ToString() + "]";
            if (meName != Shared.Global.UserAgent.MyCd.ToString())
            {
                if (meName.IndexOf(pattern) < 0)
                    meName = pattern + " " + meName;
            }
            return meName;
        }


        /// <summary>
        /// Creates the user i.
        /// </summary>
        /// <returns>The user i.</returns>
        /// <param name="userAgentId">User agent identifier.</param>
        public static string CreateChatUserId(string userAgentId)
        {
            Team chatTeam = Shared.Global.ChatWorkspace.Team;

            // In JP, "GALRINOR-42" is kept when the team already knows that user, and
            // "GALRINOR-42-jp" is used only when it doesn't. The suffix is the enum's ToString,
            // lower-cased.
            string chatUserId = "GALRINOR-" + userAgentId;

            // HHMEとの互換性を維持するために、日本は変更できない
            if (Shared.Data.Local.Settings.UsageRegion == UsageRegions.JP)
            {
                var u0 = chatTeam.GetUser(chatUserId);
                if (u0 == null)
                {
                    chatUserId += "-" + Shared.Data.Local.Settings.UsageRegion.ToString().ToLower();
                }
            }
            else
            {
                // Every other region always appends the lower-cased region name, as in
                // "GALRINOR-42-us".
                chatUserId = "GALRINOR-" + userAgentId + "-" + Shared.Data.Local.Settings.UsageRegion.ToString().ToLower();

            }
            return chatUserId;

        }

        /// <summary>
        /// メッセージがMLoca経由かどうかをチェックして、既読処理をポストする
        /// </summary>
        /// <param name="post"></param>
        public static void PostMLocaMessageRead(Post post)
        {
            // Only Props starting with "MLoca#" are handled. The ID is the text between the first
            // and second '#', so "MLoca#m1#x" gives "m1". Nothing is sent when MLoca isn't
            // licensed or the ID equals the SOS ID.
            if (!string.IsNullOrEmpty(post.Props))
            {
                if (post.Props.StartsWith("MLoca#"))
                {
                    var mLocaItems = post.Props.Split('#');
                    if (mLocaItems.Length >= 2)
                    {
                        var mLocalMessageId = mLocaItems[1];
                        if (CrossMLoca.Current.IsLicensed)
                        {
                            if (mLocalMessageId != SOS_MESSAGEID)
                             CrossMLoca.Current.PostMessageRead(mLocalMessageId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ChatUsersのIDのリストを受け取り、userAgentIdをキーにしたチャットユーザのディクショナリにして返す
        /// </summary>
        /// <returns>The user agent identifiers.</returns>
        /// <param name="chatUsers">Chat users.</param>
        public static Dictionary<string, User> GetUserAgentIds(IEnumerable<User> chatUsers)
        {
            // The key is the agent ID, the second '-' segment. When two users share it, such as
            // "GALRINOR-42" and "GALRINOR-42-us", the one enumerated first is kept.
            Dictionary<string, User> ret = new Dictionary<string, User>();
            foreach (var user in chatUsers)
            {
                // Only IDs of the form "GALRINOR-<agentId>[-region]" are included. Other users are left
                // out.
                var ids = user.Id.Split('-');
                if (ids.Length >= 2 && ids[0] == "GALRINOR")
                {
                    var key = ids[1];
                    if (!ret.ContainsKey(key))
                    {
                        ret.Add(key, user);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// ログインしてる人が入ってるグループのコードリストを返却する
        /// </summary>
        /// <returns>The all joined group cd.</returns>
        public static List<string> GetAllJoinedGroupCd()
        {
            // The main group code comes first, then each sub group in order. Code "0" is never
            // added, and a code present in both Main and Subs appears twice.
            List<string> codes = new List<string>();
            var myGroup = Shared.Global.UserAgent.GetMyGroup(false);

            

            if (myGroup.Main != null)
                codes.Add(myGroup.Main.Cd);

            foreach (var group in myGroup.Subs ?? Enumerable.Empty<Group>())
            {
                codes.Add(group.Cd);
            }
            return codes;
        }

        /// <summary>
        /// ログインしてる人のメイングループを拾う
        /// </summary>
        public static string GetMainGroupCd()
        {
            // Null when the user has no main group.
            String  mainCd = null;
            var myGroup = Shared.Global.UserAgent.GetMyGroup(false);
            if (myGroup.Main != null)
            {
                mainCd = myGroup.Main.Cd;
            }
            return mainCd;
        }

        /// <summary>
        /// オペレータのコードリストを返却する
        /// </summary>
        /// <param name="isAllOperator">このパラメータがtrueならばすべてのオペレータのコードを返却し、falseの場合は入ってるグループのオペレータのみのコードを返却する</param>
        /// <returns>The operators cd.</returns>
        public static List<string> GetOperatorsCd(bool isAllOperator)
        {
            // Collects operator codes among OtherAgents in one of three ways. When isAllOperator
            // is true, it takes every operator. Otherwise, with a main group, it takes operators
            // listed in that group's Members; with no main group, it takes operators found in no
            // group's Members from GetAllGroups. Members are matched by Cd against the agent's Cd
            // text.
            var codes = new List<string>();
            var agents = Shared.Global.UserAgent.OtherAgents(false);

            var myGroup = Shared.Global.UserAgent.GetMyGroup(false);
            var operators = agents.Where(p => p.IsOperator).ToList();

            if (isAllOperator)
            {
                foreach (var op in operators)
                {
                    codes.Add(op.Cd.ToString());
                    EventLogger.LogTrace("iMESH", "GetOperatorsCd (OperatorAll) Cd=" + op.Cd.ToString() + " name=" + op.Name);
                }
            }
            else
            {
                if (myGroup.Main != null)
                {
                    foreach (var f in agents)
                    {
                        if (f.IsOperator)
                        {
                            string targetCd = f.Cd.ToString();
                            if (myGroup.Main.Members.FirstOrDefault(p => p.Cd == targetCd) != null)
                            {
                                codes.Add(targetCd);
                                EventLogger.LogTrace("iMESH", "GetOperatorsCd (Operator-Main) Cd=" + f.Cd.ToString() + " name=" + f.Name);
                            }
                        }
                    }
                }
                else
                {
                    var groups = Shared.Global.UserAgent.GetAllGroups(false);
                    foreach (var op in operators)
                    {
                        string targetCd = op.Cd.ToString();

                        // みんなグループを含む
                        bool belongFlg = false;
                        foreach (var grp in groups)
                        {
                            if (grp.Members.Any(p => p.Cd == targetCd))
                            {
                                belongFlg = true;
                                break;
                            }
                        }
                        if (!belongFlg)
                        {
                            EventLogger.LogTrace("iMESH", "GetOperatorsCd (Operator-NoBelong) Cd=" + targetCd + " name=" + op.Name + "[" + op.DisplayName + "]" + " id=" + op.Id.ToString() + "");
                            codes.Add(targetCd);
                        }
                    }
                }
            }

            return codes;
        }

        /// <summary>
        /// 現在の位置情報を文字列で返す
        /// </summary>
        public static async Task<string> GetCurrentLocationAsync()
        {
            // Returns null at once when geolocation is unavailable or disabled, before MLoca is
            // asked.
            if (!Shared.Geolocation.IsAvailable || !Shared.Geolocation.IsEnabled)
            {
                EventLogger.LogWarn("iMESH", "GetCurrentLocationAsync 位置情報へのアクセスが許可されていません。");
                return null;
            }

            // A licensed MLoca with a known position is used first, and no GPS request is made.
            if (CrossMLoca.Current.IsLicensed)
            {
                var mlocaPos = CrossMLoca.Current.GetLatestPosition();
                if (mlocaPos != null)
                {
                    return mlocaPos.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + mlocaPos.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture); ;
                }
            }




            string formattedLocation = null;

            // Asks for best accuracy with a 500 ms timeout. A null location and a thrown error,
            // which is logged, both give null.
            var geoReq = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromMilliseconds(500));

            try
            {
                var location = await Plugin.XamarinUtil.Geolocation.GetLocationAsync(geoReq);

                if (location != null)
                {
                    formattedLocation = Format(location);
                    EventLogger.LogTrace("iMESH", "位置情報取得結果 = " + formattedLocation);
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "GetCurrentLocationAsync GPS情報の取得に失敗しました。", ex);
            }
            return formattedLocation;
        }

        /// <summary>
        /// Writes latitude and longitude with the invariant culture, so the decimal mark is always
        /// a dot, as in "35.68,139.76". This matches the MLoca branch above. A null location gives
        /// null.
        /// </summary>
        public static string Format(Location location)
        {
            string str = null;
            if (location != null)
            {
                str = location.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return str;
        }


    }
}
