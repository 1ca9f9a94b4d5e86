using Plugin.Galrinor;
using Newtonsoft.Json;
using Plugin.XamarinUtil.Logging;
using Plugin.XamarinUtil;
using System.Net.Http;
using Android.Media;
using Android.App;
using Android.Content;

namespace Plugin.Galrinor
{
    /// <summary>
    /// All behaviour comes from GalrinorBase; this type only binds it to IGalrinor on Android.
    /// </summary>
    public class GalrinorImplementation : GalrinorBase, IGalrinor
    {
    }
}
