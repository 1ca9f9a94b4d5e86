using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Plugin.MLoca;

namespace Galrinor
{
    public static class MLocaProviderExtensions
    {
        /// <summary>
        /// Offers the app's MLoca plugin (CrossMLoca.Current) to the MAUI services.
        /// </summary>
        public static MauiAppBuilder UseGalrinorMLocaProvider(this MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<IMLoca>(_ => CrossMLoca.Current);
            return builder;
        }
    }
}
