/*
 * Pairs an SPP device mode code with its display name as a picker option.
 */
using Galrinor.Shared;

namespace Galrinor.Views
{
    public class SppSettingViewModel : ViewModelBase
    {
        public PttSettings Cd { get; set; }
        public string Name { get; set; }
    }
}
