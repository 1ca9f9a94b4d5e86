/*
 * Picks the talk log for a call and maps call-setting enum values to localized labels,
 * required-input flags and admin permission flags. GetLastTalkLog reads the global user agent,
 * either its default peer for the saved call setting or its TalkLogs list. The other methods are
 * if-chains over an enum that return an empty string or false for any value they do not list.
 */
using System.Linq;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;

namespace Galrinor.Shared;public static class EndCallUtility
{
    /// <summary>
    /// With no mode it builds a log from the default peer, or returns null if there is none. With a
    /// mode it returns the first matching entry of Global.UserAgent.TalkLogs in list order, or null
    /// if none matches.
    /// </summary>
    public static TalkLog GetLastTalkLog(TsuuwaModes? tsuuwaMode = null, bool allCall = false)
    {
        if (tsuuwaMode == null)
        {
            // 通話ボタンで発信する通話設定を取得
            var defPeer = Global.UserAgent.GetDefaultPeer(Settings.GetCallSetting());

            if (defPeer == null)
            {
                return null;
            }
            else
            {
                // Only Mode and No are copied, so this is a new object and not an entry taken from
                // TalkLogs.
                return new TalkLog { Mode = defPeer.Mode, No = defPeer.No };
            }
        }
        else
        {
            // allCall overrides the mode. Any non-null mode, such as Individual, then returns the
            // Group log whose No is "0".
            if (allCall)
            {
                var talk = Global.UserAgent.TalkLogs.Where(p => p.Mode == TsuuwaModes.Group && p.No == "0").FirstOrDefault();
                return talk;
            }
            else
            {
                if (tsuuwaMode == TsuuwaModes.Group)
                {
                    // Group entries with No "0" are skipped so that the all-call log is never
                    // returned as an ordinary group.
                    var talk = Global.UserAgent.TalkLogs.Where(p => p.Mode == tsuuwaMode && p.No != "0").FirstOrDefault();
                    return talk;
                }
                else if (tsuuwaMode == TsuuwaModes.Around)
                {
                    // Around also matches Routes entries. Whichever of the two comes first in
                    // TalkLogs wins.
                    var talk = Global.UserAgent.TalkLogs.Where(p => p.Mode == TsuuwaModes.Around || p.Mode == TsuuwaModes.Routes).FirstOrDefault();
                    return talk;
                }
                else
                {
                    // Every other mode must match exactly.
                    var talk = Global.UserAgent.TalkLogs.Where(p => p.Mode == tsuuwaMode).FirstOrDefault();
                    return talk;
                }
            }
        }
    }

    /// <summary>
    /// 終話呼設定の通話モードの表示名を取得します。
    /// </summary>
    public static string GetCallModeName(CallSettingMode mode)
    {
        if (mode == CallSettingMode.CallTo)
        {
            return AppResources.EndCallSettingPage_CallTo;
        }
        else if (mode == CallSettingMode.CallFrom)
        {
            return AppResources.EndCallSettingPage_CallFrom;
        }
        else if (mode == CallSettingMode.CallAny)
        {
            return AppResources.EndCallSettingPage_CallAny;
        }
        else if (mode == CallSettingMode.Fixed)
        {
            return AppResources.EndCallSettingPage_Fixed;
        }

        // An unlisted mode gets an empty label rather than an exception.
        return string.Empty;
    }

    /// <summary>
    /// 終話呼設定の通話モードの表示名を取得します。
    /// </summary>
    public static string GetCallTypeName(CallFixedSettingType type)
    {
        if (type == CallFixedSettingType.TalkModeAll)
        {
            return AppResources.EndCallSettingPage_TalkModeAll;
        }
        else if (type == CallFixedSettingType.TalkModeDispatcher)
        {
            return AppResources.EndCallSettingPage_TalkModeDispatcher;
        }
        else if (type == CallFixedSettingType.TalkModeDispatcherAll)
        {
            return AppResources.EndCallSettingPage_TalkModeDispatcherAll;
        }
        else if (type == CallFixedSettingType.TalkModeAround)
        {
            return AppResources.EndCallSettingPage_TalkModeAround;
        }
        else if (type == CallFixedSettingType.TalkModeIndividual)
        {
            return AppResources.EndCallSettingPage_TalkModeIndividual;
        }
        else if (type == CallFixedSettingType.TalkModeGroup)
        {
            return AppResources.EndCallSettingPage_TalkModeGroup;
        }
        else if (type == CallFixedSettingType.TalkModeGroupMain)
        {
            return AppResources.EndCallSettingPage_TalkModeGroupMain;
        }
        else if (type == CallFixedSettingType.TalkModeChannel)
        {
            return AppResources.EndCallSettingPage_TalkModeChannel;
        }

        // An unlisted type gets an empty label, so the caller shows nothing for it.
        return string.Empty;
    }

    /// <summary>
    /// 終話呼設定の通話モード（定位置）が必須条件付き項目かどうかを調べます。
    /// </summary>
    public static bool GetRequiredFixedNum(CallFixedSettingType type)
    {
        // These are the same three types that GetFixedNumSubTitle gives labels for. Every other
        // type returns false.
        if (type == CallFixedSettingType.TalkModeIndividual || type == CallFixedSettingType.TalkModeGroup || type == CallFixedSettingType.TalkModeChannel)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 終話呼設定の通話モード定位置を入力する毎のラベル表示名を取得します。
    /// </summary>
    public static string GetFixedNumSubTitle(CallFixedSettingType type)
    {
        if (type == CallFixedSettingType.TalkModeIndividual)
        {
            // The title and suffix are joined with no separator, so any spacing must come from the
            // resource strings.
            return AppResources.EndCallSettingPage_TitleFixedNum + AppResources.EndCallSettingPage_TitleSubIndiv;
        }
        else if (type == CallFixedSettingType.TalkModeGroup)
        {
            return AppResources.EndCallSettingPage_TitleFixedNum + AppResources.EndCallSettingPage_TitleSubGroup;
        }
        else if (type == CallFixedSettingType.TalkModeChannel)
        {
            return AppResources.EndCallSettingPage_TitleFixedNum + AppResources.EndCallSettingPage_TitleSubChannel;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns the admin restriction flag for the type, read fresh from Settings on each call.
    /// </summary>
    public static bool IsEnableCallType(CallFixedSettingType type)
    {
        if (type == CallFixedSettingType.TalkModeAll)
        {
            return Settings.AdminSettings.FunctionRestrictions.TalkModeAll;
        }
        else if (type == CallFixedSettingType.TalkModeDispatcher)
        {
            return Settings.AdminSettings.FunctionRestrictions.TalkModeDispatcher;
        }
        else if (type == CallFixedSettingType.TalkModeDispatcherAll)
        {
            return Settings.AdminSettings.FunctionRestrictions.TalkModeDispatcherAll;
        }
        else if (type == CallFixedSettingType.TalkModeAround)
        {
            return Settings.AdminSettings.FunctionRestrictions.TalkModeAround;
        }
        else if (type == CallFixedSettingType.TalkModeIndividual)
        {
            return Settings.AdminSettings.FunctionRestrictions.TalkModeIndividual;
        }
        else if (type == CallFixedSettingType.TalkModeGroup)
        {
            return Settings.AdminSettings.FunctionRestrictions.TalkModeGroup;
        }
        else if (type == CallFixedSettingType.TalkModeGroupMain)
        {
            // GroupMain shares the TalkModeGroup flag, so turning group off also disables
            // GroupMain.
            return Settings.AdminSettings.FunctionRestrictions.TalkModeGroup;
        }
        else if (type == CallFixedSettingType.TalkModeChannel)
        {
            return Settings.AdminSettings.FunctionRestrictions.TalkModeChannel;
        }

        // An unlisted type counts as not enabled.
        return false;
    }
}   
