/*
 * Relays key-lock and driving-mode changes through one lazily created instance. Callers use the
 * static KeyLoked and DrivingMode with a flag, and each raises the matching On or Off event with
 * that instance as sender. The events are instance events, so subscribers must attach through
 * GetKeyLock(). No state is kept, so repeated calls with the same flag raise the same event again.
 */
using System;

namespace Galrinor.Shared
{
    public class KeyLockUtility
    {
        public enum KeyLockType
        {
            Off,
            All,
            ExcludingPtt
        }
        private static KeyLockUtility _keyLockUtility;
        public event EventHandler KeyLockOn;
        public event EventHandler KeyLockOff;
        public event EventHandler DrivingModeOn;
        public event EventHandler DrivingModeOff;
        private KeyLockUtility()
        {
        }
        public static KeyLockUtility GetKeyLock()
        {
            if (_keyLockUtility == null)
            {
                _keyLockUtility = new KeyLockUtility();
            }
            return _keyLockUtility;
        }
        public static void KeyLoked(bool locked)
        {
            if (locked)
            {
                GetKeyLock().KeyLockOn?.Invoke(GetKeyLock(), new EventArgs());
            }
            else
            {
                GetKeyLock().KeyLockOff?.Invoke(GetKeyLock(), new EventArgs());
            }
        }
        public static void DrivingMode(bool enable)
        {
            if (enable)
            {
                GetKeyLock().DrivingModeOn?.Invoke(GetKeyLock(), new EventArgs());
            }
            else
            {
                GetKeyLock().DrivingModeOff?.Invoke(GetKeyLock(), new EventArgs());
            }
        }
    }
}
