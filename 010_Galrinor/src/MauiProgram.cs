/*
 * Builds the MAUI application. It first initializes the shared utility and UI globals. It then
 * registers the startup argument and a lazily created IApp as singletons. Finally it configures
 * the localization provider, the App class, fonts, effects, handlers and compatibility renderers,
 * and builds the app.
 */
using System;
using System.Collections.Generic;
using FFImageLoading;
using FFImageLoading.Maui;
using Microsoft.Maui.Controls.Compatibility.Hosting;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using Plugin.XamarinUtil;
using Plugin.MLoca;
using Galrinor.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace Galrinor
{
	public static class MauiProgram
	{
		/// <param name="startupArgument">What the app was started with (the start hands it on); App's constructor takes it.</param>
		public static MauiApp CreateMauiApp(StartupArgument startupArgument = null)
		{
            // Both initializers run before the builder exists, so their setup is in place while
            // services and App are configured.
            CrossXamarinUtil.Init();

            UIGlobal.Initialize();

            var buildEffects = new Dictionary<Type, Type>();
            var buildRenderers = new Dictionary<Type, Type>();
            var buildHandlers = new Dictionary<Type, Type>();

            var builder = MauiApp.CreateBuilder();
            // App(StartupArgument, Lazy<IApp>): the start's argument and this build's IApp.
            builder.Services.AddSingleton(startupArgument ?? new StartupArgument());
            // The Lazy defers AppHandy.GetInstance until its Value is first read, instead of
            // calling it during the build.
            builder.Services.AddSingleton(new Lazy<IApp>(AppHandy.GetInstance));
            builder
                .UseGalrinorMLocaProvider()
				.UseMauiApp<App>()
                .ConfigureFonts(fonts =>
                {
                    // The second argument is the alias by which each font family is referenced.
                    fonts.AddFont("materialdesignicons-webfont.ttf", "MaterialDesignIcons");
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                })
                .ConfigureEffects(effects =>
                {
                    foreach (var kvp in buildEffects)
                        effects.Add(kvp.Key, kvp.Value);
                })
                .ConfigureMauiHandlers(handlers =>
                {
                    foreach (var kvp in buildRenderers)
                        handlers.AddCompatibilityRenderer(kvp.Key, kvp.Value);

                    foreach (var kvp in buildHandlers)
                        handlers.AddHandler(kvp.Key, kvp.Value);
                });

            return builder.Build();
		}
	}
}
