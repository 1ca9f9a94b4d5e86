/*
 * Pairs a press chattering mode with its display name as one option for the press-delay picker.
 */
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Views
{
    public class ChatteringSettingViewModel : ViewModelBase
    {
        public PttHeadsetUtility.ChatteringModes Modes { get; set; }
        public string Name { get; set; }
    }
}
