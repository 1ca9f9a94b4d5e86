/*
 * Exposes the plugin's geolocation availability and enabled flags, read on each access.
 */
using System.Text.Json;
using Microsoft.Maui.Graphics;
using Plugin.XamarinUtil;

namespace Galrinor.Shared;public class Geolocation
{
    public static bool IsAvailable => Plugin.XamarinUtil.Geolocation.IsAvailable;
    public static bool IsEnabled => Plugin.XamarinUtil.Geolocation.IsEnabled;
}
