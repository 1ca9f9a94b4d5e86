/*
 * Pairs a key-up chattering mode with its display name as one option for the release-delay picker.
 */
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Views
{
    public class KeyUpChatteringSettingViewModel : ViewModelBase
    {
        public PttHeadsetUtility.KeyUpChatteringModes Modes { get; set; }
        public string Name { get; set; }
    }
}
