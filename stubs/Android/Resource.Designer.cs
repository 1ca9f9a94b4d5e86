// Stand-in for the resource designer that the Android build generates (Resource, ResourceConstant,
// the ids the code uses), with ids numbered as aapt2 numbers them (0x7fTTnnnn). Raw resources are
// the files Resources/raw/<name>.* beside the program (Android.Content.Res.Resources); layouts are
// built by Android.Views.LayoutInflater from the ids listed there.
namespace _Microsoft.Android.Resource.Designer
{
	public partial class Resource : ResourceConstant
	{
	}

	public partial class ResourceConstant
	{
		public partial class Drawable
		{
			public const int app_icon = 0x7f080000;
			public const int notification_icon = 0x7f080001;
			public const int notify = 0x7f080002;
		}

		public partial class Id
		{
			public const int btnCancel = 0x7f090000;
			public const int btnOK = 0x7f090001;
			public const int editText = 0x7f090002;
			public const int lblMessage = 0x7f090003;
			public const int lblTitle = 0x7f090004;
		}

		public partial class Layout
		{
			public const int OkCancelDialogLayout = 0x7f0c0000;
			public const int OkCancelTitleDialogLayout = 0x7f0c0001;
			public const int TextDialogLayout = 0x7f0c0002;
			public const int rounded_button = 0x7f0c0003;
			public const int rounded_button2 = 0x7f0c0004;
		}

		public partial class Raw
		{
			public const int _00 = 0x7f100000;
			public const int _01 = 0x7f100001;
			public const int _02 = 0x7f100002;
			public const int _03 = 0x7f100003;
			public const int _04 = 0x7f100004;
			public const int _05 = 0x7f100005;
			public const int _06 = 0x7f100006;
			public const int _07 = 0x7f100007;
			public const int _08 = 0x7f100008;
			public const int _09 = 0x7f100009;
			public const int channel = 0x7f10000a;
			public const int chat = 0x7f10000b;
			public const int emr = 0x7f10000c;
			public const int group = 0x7f10000d;
			public const int issei = 0x7f10000e;
			public const int k_channel = 0x7f10000f;
			public const int k_group = 0x7f100010;
			public const int k_issei = 0x7f100011;
			public const int k_kobetsu = 0x7f100012;
			public const int k_shirei = 0x7f100013;
			public const int k_shuhen = 0x7f100014;
			public const int kobetsu = 0x7f100015;
			public const int kome = 0x7f100016;
			public const int monitoring = 0x7f100017;
			public const int phone = 0x7f100018;
			public const int sharp = 0x7f100019;
			public const int shirei = 0x7f10001a;
			public const int shuhen = 0x7f10001b;
			public const int sig01 = 0x7f10001c;
			public const int sig02 = 0x7f10001d;
			public const int sig06 = 0x7f10001e;

			/// <summary>The name of an id of this type, or null.</summary>
			public static string NameOf(int id) => IdNames.NameOf(typeof(Raw), id);
		}
	}

	static class IdNames
	{
		public static string NameOf(System.Type type, int id) =>
			type.GetFields().FirstOrDefault(f => f.IsLiteral && f.FieldType == typeof(int) && (int)f.GetRawConstantValue() == id)?.Name;
	}
}
