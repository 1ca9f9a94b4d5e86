/*
 * Sets up the shared EventLogger and writes the app start record. InitEventLogger may run on every
 * launch: Init and adapter registration happen only while EventLogger is not yet initialized, but
 * the Source fields are rewritten from Settings on every call.
 */
using System;
using Amazon.CognitoIdentity;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Shared.Logging
{

    /// <summary>
    /// イベントログ補助クラス
    /// </summary>
    public static class EventLogHelper
    {
        /// <summary>
        /// ログアダプターを登録して作成する
        /// アプリケーションの起動後に毎回実行するが、初期化処理は一度のみ実行する
        /// </summary>
        public static void InitEventLogger(string productName, bool useFirehose = false)
        {
            // Guarding on IsInitialized keeps repeat calls from adding the adapters again.
            if (!EventLogger.IsInitialized)
            {
                bool enableEmbryoTrace = true;

                EventLogger.Init(
                    new EventLogSource
                    {
                        ProductName = productName
                    },
                    enableEmbryoTrace);

                EventLogger.AddAdapter(new DefaultEventLogAdapter());

                // The Firehose adapter can only be added on the first initialization, so a later
                // call with useFirehose true does not add it.
                if (useFirehose)
                {
                    EventLogger.AddAdapter(new FirehoseEventLogAdapter());
                }
            }

            // VPTアプリケーションが毎回生成する可能性があるためここでも設定する
            EventLogger.Source.ProductName = productName;
            // Device and customer ids are read from Settings on each call, so calling again after
            // those settings change updates the source.
            EventLogger.Source.DeviceId = Settings.DeviceId;
            EventLogger.Source.OrgId = Settings.CustomerCd;
        }

        /// <summary>
        /// アプリケーション起動ログの書き込みを行う
        /// </summary>
        /// <param name="firmwareVersionString"></param>
        public static void WriteStartupLog(string firmwareVersionString)
        {
            long? mobileId = null;
            // A null or empty id leaves MobileId null. A non-numeric value makes Convert.ToInt64
            // throw out of WriteStartupLog.
            if (!string.IsNullOrEmpty(Settings.MlocaMobileId))
            {
                mobileId = Convert.ToInt64(Settings.MlocaMobileId);
            }

            // UserAgentCd is cast to uint before it goes into the nullable field, so that field is
            // always set.
            EventLogger.LogStartApp(new ProductInfo
            {
                Mloca = new ProductInfo.MLocaInfo
                {
                    MobileId = mobileId,
                },
                Galrinor = new ProductInfo.GalrinorInfo
                {
                    UserAgentCd = (uint)Settings.UserAgentCd
                },
                Chat = new ProductInfo.ChatInfo
                {
                    UserId = Settings.ChatUserId
                },
            }, firmwareVersionString);
        }
    }
}
