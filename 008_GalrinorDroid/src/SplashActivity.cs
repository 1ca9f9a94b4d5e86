using Android.App;
using Android.Content;
using Android.OS;

namespace Galrinor.Droid
{
    /// <summary>
    /// The launcher activity: shows the splash theme while the app starts and hands on to
    /// MainActivity, with the extras it was started with.
    /// </summary>
    [Activity(Name = "jp.renvero.imesh.type.m.SplashActivity", Theme = "@style/Theme.SplashHandy", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var intent = new Intent(this, typeof(MainActivity));
            if (Intent?.Extras != null)
            {
                intent.PutExtras(Intent.Extras);
            }
            StartActivity(intent);
            Finish();
        }
    }
}
