using System;
using Android.App;
using Android.Runtime;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace Galrinor.Droid
{
    /// <summary>
    /// アプリケーション: registers the platform services once, then builds the MAUI app, whose App
    /// takes its start-up argument from MainActivity.
    /// </summary>
    [Application]
    public class MainApplication : MauiApplication
    {
        public override void OnCreate()
        {
            PlatformServiceRegistration.Register();
            base.OnCreate();
        }

        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp(MainActivity.GetStartupArgument());
    }
}
