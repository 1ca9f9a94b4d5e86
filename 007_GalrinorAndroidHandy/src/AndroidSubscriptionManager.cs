/*
 * Reads active subscription IDs, the details of each one and the default data subscription through
 * Java reflection on the SubscriptionManager system service, and sets the default data
 * subscription the same way. Each helper fetches the service, looks up the method by name and
 * invokes it. At each of three nested levels it logs any Java exception and rethrows it.
 * GetAllActiveSubscriptionInfoList chains the ID list and the per-ID lookup into shared
 * SubscriptionInfo objects. Subscribers to DefaultDataSubIdChanged are notified before the switch
 * is attempted.
 */
using Android.Telephony;
using Java.Lang;
using System;
using System.Collections.Generic;

namespace Galrinor.Android.Handy
{
    public class AndroidSubscriptionManager
    {
        /// <summary>
        /// SIMスロットの変更用イベントハンドラー 
        /// </summary>
        public static EventHandler<EventArgs> DefaultDataSubIdChanged;

        /// <summary>
        /// Handlers are called before the reflective call, with a null sender, so they fire even if
        /// the switch then fails. Any exception a handler throws is ignored.
        /// </summary>
        public static void SetDefaultDataSubId(int subId)
        {
            try
            {   // スロットが変更された  
                AndroidSubscriptionManager.DefaultDataSubIdChanged?.Invoke(null, new EventArgs());
            }
            catch { }

            try
            {
                var subscriptionManager = (SubscriptionManager)Plugin.XamarinUtil.Platform.AppContext.GetSystemService(global::Android.Content.Context.TelephonySubscriptionService);
                try
                {
                    // The lookup passes the primitive int type, so it only matches a
                    // setDefaultDataSubId overload that takes an int. If no such method exists,
                    // the Java exception is caught below.
                    var method = subscriptionManager.Class.GetMethod("setDefaultDataSubId", new Java.Lang.Class[] { Java.Lang.Integer.Type });

                    try
                    {
                        method.Invoke(subscriptionManager, subId);
                    }
                    catch (Java.Lang.Exception ex)
                    {
                        System.Console.WriteLine($"AndroidSubscriptionManager.SetDefaultDataSubId.Invoke error:" + ex.Message);
                        // Rethrowing sends the same exception through the two outer catches as
                        // well. An Invoke failure is therefore logged three times, once under each
                        // label, before it reaches the caller.
                        throw;
                    }
                }
                catch (Java.Lang.Exception ex2)
                {
                    System.Console.WriteLine($"AndroidSubscriptionManager.SetDefaultDataSubId.GetMethod error:" + ex2.Message);
                    throw;
                }
            }
            catch (Java.Lang.Exception ex3)
            {
                System.Console.WriteLine($"AndroidSubscriptionManager.SetDefaultDataSubId.GetSystemService error:" + ex3.Message);
                throw;
            }
        }
        /// <summary>
        /// Returns the array of active subscription IDs, or null when the reflected call returns
        /// null. Errors are logged and rethrown, not turned into null.
        /// </summary>
        static int[] GetActiveSubIdList()
        {
            try
            {
                var subscriptionManager = (SubscriptionManager)Plugin.XamarinUtil.Platform.AppContext.GetSystemService(global::Android.Content.Context.TelephonySubscriptionService);
                try
                {
                    var method = subscriptionManager.Class.GetMethod("getActiveSubscriptionIdList",new Java.Lang.Class[] {});

                    try
                    {
                        var ret = method.Invoke(subscriptionManager);
                        if (ret != null)
                        {
                            // The reflected result arrives as a Java object and is converted to a
                            // managed int array.
                            return (int[])ret;
                        }
                    }
                    catch (Java.Lang.Exception ex)
                    {
                        System.Console.WriteLine($"AndroidSubscriptionManager.GetActiveSubIdList.Invoke error:" + ex.Message);
                        throw;
                    }
                }
                catch (Java.Lang.Exception ex2)
                {
                    System.Console.WriteLine($"AndroidSubscriptionManager.GetActiveSubIdList.GetMethod error:" + ex2.Message);
                    throw;
                }
            }
            catch (Java.Lang.Exception ex3)
            {
                System.Console.WriteLine($"AndroidSubscriptionManager.GetActiveSubIdList.GetSystemService error:" + ex3.Message);
                throw;
            }
            return null;
        }


        /// <summary>
        /// Returns -1 only when the reflected call yields null. Any Java exception is logged and
        /// then propagates, so callers must handle both outcomes.
        /// </summary>
        public static int GetDefaultDataSubscriptionId()
        {
            try
            {
                var subscriptionManager = (SubscriptionManager)Plugin.XamarinUtil.Platform.AppContext.GetSystemService(global::Android.Content.Context.TelephonySubscriptionService);
                try
                {
                    var method = subscriptionManager.Class.GetMethod("getDefaultDataSubscriptionId", new Java.Lang.Class[] { });

                    try
                    {
                        var ret = method.Invoke(subscriptionManager);
                        if (ret != null)
                        {
                            return (int)ret;
                        }
                    }
                    catch (Java.Lang.Exception ex)
                    {
                        System.Console.WriteLine($"AndroidSubscriptionManager.GetDefaultDataSubscriptionId.Invoke error:" + ex.Message);
                        throw;
                    }
                }
                catch (Java.Lang.Exception ex2)
                {
                    System.Console.WriteLine($"AndroidSubscriptionManager.GetDefaultDataSubscriptionId.GetMethod error:" + ex2.Message);
                    throw;
                }
            }
            catch (Java.Lang.Exception ex3)
            {
                System.Console.WriteLine($"AndroidSubscriptionManager.GetDefaultDataSubscriptionId.GetSystemService error:" + ex3.Message);
                throw;
            }

            return -1;
        }

        /// <summary>
        /// Looks up one subscription's details by ID. Returns null when the reflected call yields
        /// null; Java exceptions are logged and rethrown like in the other helpers.
        /// </summary>
        static SubscriptionInfo GetActiveSubscriptionInfo(int subid)
        {
            try
            {
                var subscriptionManager = (SubscriptionManager)Plugin.XamarinUtil.Platform.AppContext.GetSystemService(global::Android.Content.Context.TelephonySubscriptionService);
                try
                {
                    var method = subscriptionManager.Class.GetMethod("getActiveSubscriptionInfo", new Java.Lang.Class[] { Java.Lang.Integer.Type });

                    try
                    {
                        var ret = method.Invoke(subscriptionManager, subid);
                        if (ret != null)
                        {
                            return (SubscriptionInfo)ret;
                        }
                    }
                    catch (Java.Lang.Exception ex)
                    {
                        System.Console.WriteLine($"AndroidSubscriptionManager.GetActiveSubscriptionInfo.Invoke error:" + ex.Message);
                        throw;
                    }
                }
                catch (Java.Lang.Exception ex2)
                {
                    System.Console.WriteLine($"AndroidSubscriptionManager.GetActiveSubscriptionInfo.GetMethod error:" + ex2.Message);
                    throw;
                }
            }
            catch (Java.Lang.Exception ex3)
            {
                System.Console.WriteLine($"AndroidSubscriptionManager.SetDefaultDataSubId.GetSystemService error:" + ex3.Message);
                throw;
            }
            return null;
        }

        /// <summary>
        /// The result is never null. If there is no ID array, the list is empty, and an ID whose
        /// details come back null is left out. Example: IDs {1, 2} where only 2 has details gives a
        /// one-item list. Exceptions from either helper are not caught here.
        /// </summary>
        public static List<Shared.Telephony.SubscriptionInfo> GetAllActiveSubscriptionInfoList()
        {
            var list = new List<Shared.Telephony.SubscriptionInfo>();
            var subIdList = GetActiveSubIdList();
            if (subIdList != null)
            {
                foreach (var subId in subIdList)
                {
                    var info = GetActiveSubscriptionInfo(subId);
                    if (info != null)
                    {
                        // Only the ID, slot index, display name and carrier name are copied into
                        // the shared type.
                        list.Add(new Shared.Telephony.SubscriptionInfo(info.SubscriptionId, info.SimSlotIndex, info.DisplayName, info.CarrierName));
                    }
                }
            }
            return list;
        }
    }
}
