using Android.App;
using Android.Content;
using Android.OS;

namespace Galrinor.Droid
{
    /// <summary>
    /// 起動画面: the launcher, which hands the launch (with its extras) on to MainActivity.
    /// </summary>
    [Activity(Label = "iMESH", MainLauncher = true, NoHistory = true, Theme = "@style/Theme.Handy")]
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
