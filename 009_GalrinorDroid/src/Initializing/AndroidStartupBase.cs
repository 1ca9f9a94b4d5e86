/*
 * Runs the app's startup sequence once per process. Boot checks the static Status, which every
 * subclass instance shares, and marks it Booting. If a device id is stored, it initializes the
 * Galrinor, Chat and MLoca SDKs in turn. When a license exists, it then hands off to the shared
 * async initializer. An exception anywhere in that sequence is swallowed and puts Status back to
 * None, so a later Boot call can run the whole sequence again.
 */
using System;
using Galrinor.Shared.Initializing;
using Galrinor.Shared.Data.Local;
using Galrinor.Droid.Services;

namespace Galrinor.Droid.Initializing
{
    /// <summary>
    /// 各アプリケーション共通の起動処理を行う
    /// </summary>
    public abstract class AndroidStartupBase : StartupBase
    {
        protected abstract IForegroundServiceSetting GetForegroundSetting();

        /// <summary>
        /// 起動時処理の状態
        /// </summary>
        public static AndroidStartupStatus Status { get; private set; } = AndroidStartupStatus.None;

        /// <summary>
        /// 起動時処理を行う
        /// </summary>
        public void Boot()
        {
            // Status is static, so this guard holds across every instance. Once Booting or any
            // later state is reached, repeat calls return at once.
            if (Status >= AndroidStartupStatus.Booting) return;
            if (Status >= AndroidStartupStatus.Booting) return;

            Plugin.XamarinUtil.Logging.EventLogger.LogStartMedhot("AndroidInitializer.Boot");

            // Status is set before any work starts, so a nested or repeated Boot during
            // initialization returns early. If the device id is empty, nothing is initialized, yet
            // Status stays Booting.
            Status = AndroidStartupStatus.Booting;
            try
            {
                if (!string.IsNullOrEmpty(Settings.DeviceId))
                {
                    InitializeSdks();

                    if (StartupBase.HasLicense())
                    {
                        StartupBase.StartInitializeAsync(this);
                    }
                }
            }
            catch
            {
                // Only an exception resets the state. The exception itself is swallowed, so
                // callers of Boot never see it.
                Status = AndroidStartupStatus.None;
            }

            Plugin.XamarinUtil.Logging.EventLogger.LogEndMedhot("Initializer.Boot");
        }

        /// <summary>
        /// Each SDK block logs its own error and rethrows, so Boot's catch sees the first failure
        /// and no later SDK is started.
        /// </summary>
        private static void InitializeSdks()
        {
            try
            {
                // The Galrinor SDK is tied to the stored device id, which Boot has already checked
                // is non-empty.
                Plugin.Galrinor.CrossGalrinor.Current.Initialize(AppConfiguration.GetIntance(), Settings.DeviceId);
            }
            catch (Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "GalrinorSDK Initialize Error", ex, addStackTrace: false);
                // Rethrowing stops the SDKs that follow from starting; the order is Galrinor, then
                // Chat, then MLoca.
                throw;
            }

            try
            {
                var chatApiBaseUri = AppConfiguration.GetIntance().GetChatApiBaseUri();
                var settings = new Plugin.Chat.ChatSettings(new ChatUtils.ChannelNameConverter(), new ChatUtils.UserNameConverter());
                // The default avatar is an image embedded in the Galrinor.Shared assembly,
                // addressed through a resource URI.
                settings.DefaultProfileImage = new Uri("resource://Galrinor.Shared.Images.profile.png?assembly=Galrinor.Shared");
                Plugin.Chat.CrossChat.Current.Initialize(chatApiBaseUri, settings);
            }
            catch (Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "ChatSDK Initialize Error", ex, addStackTrace: false);
                throw;
            }

            try
            {
                var sealevelpressure = 83.33333333333333;
                Plugin.MLoca.CrossMLoca.Current.Initialize(AppConfiguration.GetIntance(),
                    Settings.DeviceId, false, 100, sealevelpressure, Settings.GpsLocatorEnabled);
            }
            catch (Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MLocaSDK Initialize Error", ex, addStackTrace: false);
                throw;
            }
        }
    }
}
