/*
 * Holds the settings for automatic profile switching, with defaults set in the constructor, along
 * with an event-args class wrapping one settings object. Equals(AutoProfileSettings) compares all
 * thirteen properties by value, and Copy makes a field-by-field clone, so a copy can be edited and
 * then compared with the original.
 */
using System;

namespace Galrinor.Shared.MultiProfileSim
{
    public class AutoProfileSettingChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The private setter fixes the reference after construction, but the settings object it
        /// points to stays mutable.
        /// </summary>
        public AutoProfileSettings Setting { get; private set; }
        public AutoProfileSettingChangedEventArgs(AutoProfileSettings setting)
        {
            Setting = setting;
        }
    }
    public class AutoProfileSettings
    {
        public enum slot_values
        {
            /// <summary>
            /// Zero-based, so each number is one less than the slot in its name.
            /// </summary>
            Slot1 = 0,
            Slot2 = 1
        }

        public enum cycle_values
        {
            Sec30 = 30,
            Sec60 = 60,
            Sec180 = 180,
            Sec300 = 300,
            Sec600 = 600
        }

        /// <summary>
        /// Each number here is 1000 times the figure in the member's name, for example Sec2 = 2000,
        /// unlike cycle_values, where the number equals the figure.
        /// </summary>
        public enum timeout_values
        {
            Sec1 = 1000,
            Sec2 = 2000,
            Sec4 = 4000,
            Sec10 = 10000
        }

        public enum fault_values
        {
            Count1 = 1,
            Count3 = 3,
            Coun5 = 5,
            Count10 = 10
        }

        /// <summary>
        /// The hour members equal their hour count. Next0oclock, Next2oclock and NotReset use 100,
        /// 102 and 999, so for those three the number is not an hour count.
        /// </summary>
        public enum reset_values
        {
            After1Hour = 1,
            After3Hour = 3,
            After6Hour = 6,
            After12Hour = 12,
            Next0oclock = 100,
            Next2oclock = 102,
            NotReset = 999
        }

        public slot_values Slot { get; set; }
        public string Address1 { get; set; }
        public int Port1 { get; set; }
        public string Address2 { get; set; }
        public int Port2 { get; set; }
        public cycle_values Cycle { get; set; }
        public timeout_values Timeout { get; set; }
        public fault_values Fault { get; set; }
        public reset_values Reset { get; set; }
        public bool Startup { get; set; }
        public bool Debug { get; set; }
        public bool AutoSwitch { get; set; }
        public bool OutArea { get; set; }

        /// <summary>
        /// A new instance is a complete default set: Slot1, both address and port pairs, Sec30,
        /// Sec2, Count3 and NotReset, with Startup, AutoSwitch and OutArea true and Debug false.
        /// </summary>
        public AutoProfileSettings()
        {
            Slot = slot_values.Slot1;
            Address1 = "8.8.8.8";
            Port1 = 53;
            Address2 = "1.1.1.1";
            Port2 = 53;
            Cycle = cycle_values.Sec30;
            Timeout = timeout_values.Sec2;
            Fault = fault_values.Count3;
            Reset = reset_values.NotReset;
            Startup = true;
            Debug = false;
            AutoSwitch = true;
            OutArea = true;
        }
        /// <summary>
        /// This stays reference equality, so only calls typed as AutoProfileSettings reach the
        /// value comparison; a call through an object reference compares identity.
        /// </summary>
        public override bool Equals(object obj) => base.Equals(obj);

        public bool Equals(AutoProfileSettings p)
        {
            if (p == null)
            {
                return false;
            }

            if (ReferenceEquals(this, p))
            {
                return true;
            }

            // The runtime types must match exactly, so a derived-class instance never equals a
            // base instance, even when every property is equal.
            if (GetType() != p.GetType())
            {
                return false;
            }
            // Addresses are compared with ==, which is ordinal and case-sensitive.
            return (Slot == p.Slot) &&
                (Address1 == p.Address1) && (Port1 == p.Port1) &&
                (Address2 == p.Address2) && (Port2 == p.Port2) &&
                (Cycle == p.Cycle) &&
                (Timeout == p.Timeout) &&
                (Fault == p.Fault) &&
                (Reset == p.Reset) &&
                (Startup == p.Startup) &&
                (Debug == p.Debug) &&
                (AutoSwitch == p.AutoSwitch) &&
                (OutArea == p.OutArea);
        }
        public AutoProfileSettings Copy()
        {
            // MemberwiseClone is shallow, but every property is an enum, int, bool or string, so
            // the copy shares nothing mutable with the original.
            return (AutoProfileSettings)this.MemberwiseClone();
        }
    }

}
