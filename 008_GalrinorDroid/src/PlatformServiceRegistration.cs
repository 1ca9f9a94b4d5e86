/*
 * Registers, for each platform interface the shared code fetches through DependencyService, the
 * Android class that serves it. All but two entries register a type, which DependencyService
 * creates itself when the interface is first requested. The last two hand over an instance that
 * the class itself supplies. Register must run before any shared code asks for one of these
 * interfaces, or that request finds nothing.
 */
using Microsoft.Maui.Controls;
using Galrinor.Shared;
using Galrinor.Shared.Devices;
using Galrinor.Shared.MultiProfileSim;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Droid.Devices;
using Galrinor.Droid.Media;
using Galrinor.Droid.MultiProfileSim;

namespace Galrinor.Droid
{
    /// <summary>
    /// Registers the Android head's implementation of each platform service that the shared code
    /// asks DependencyService for. The start calls it once, before the app is built.
    /// </summary>
    public static class PlatformServiceRegistration
    {
        /// <summary>
        /// Each call maps one interface to one implementation, so the order of the lines does not
        /// matter. All of them must be done before the shared code first resolves a service.
        /// </summary>
        public static void Register()
        {
            // Only this entry is written with full namespaces, since its types come from
            // Initializing namespaces that are not imported above.
            DependencyService.Register<Galrinor.Shared.Initializing.IStartup, Galrinor.Droid.Initializing.Startup>();
            DependencyService.Register<IDeviceInfo, DeviceInfo>();
            DependencyService.Register<IApplicationService, ApplicationService>();
            DependencyService.Register<IEntryAlertService, EntryAlertService>();
            DependencyService.Register<IPermissionService, PermissionService>();
            DependencyService.Register<ISignalPlayer, SignalPlayer>();
            DependencyService.Register<IAudioPlayer, AudioPlayer>();
            DependencyService.Register<IShare, Share>();
            DependencyService.Register<ISimManager, SimManager>();
            DependencyService.Register<IHUDProvider, HUDProvider>();
            DependencyService.Register<IRingtoneService, RingtoneService>();
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<IStatusBar, StatusBar>();
            DependencyService.Register<IVideoTranscoder, VideoTranscoder>();
            DependencyService.Register<IPlacemarkPlatformSpecific, PlacemarkPlatformSpecific>();
            // Nothing here creates an instance yet; DependencyService builds each of these types
            // when the interface is first requested through Get.
            DependencyService.Register<ICallNotificationService, CallNotificationService>();
            // These two keep one instance of their own.
            DependencyService.RegisterSingleton<IChatNotificationService>(ChatNotificationService.GetInstance());
            DependencyService.RegisterSingleton<ITalkLogPlayer>(TalkLogPlayer.GetInstance());
        }
    }
}
