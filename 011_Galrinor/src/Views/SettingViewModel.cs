/*
 * Pairs a PTT button type with its display name as one picker option.
 */
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Views
{
    public class SettingViewModel : ViewModelBase
    {
        public PttHeadsetUtility.PttTypes Type { get; set; }
        public string Name { get; set; }
    }
}
