// Stand-in for the Xam.Plugin.Media package (photo and video picking and capture). The handset here
// has no camera and no gallery picker: the camera is not available, and every pick or capture ends
// as the package ends one the user cancels, with null. A cancelled token throws as the package does.
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
	public static class CrossMedia
	{
		static readonly Lazy<IMedia> implementation = new Lazy<IMedia>(() => new MediaImplementation());

		public static IMedia Current => implementation.Value;
	}

	public class MediaImplementation : IMedia
	{
		public bool IsInitialized { get; private set; }
		public bool IsCameraAvailable => false;
		public bool IsTakePhotoSupported => true;
		public bool IsPickPhotoSupported => true;
		public bool IsTakeVideoSupported => true;
		public bool IsPickVideoSupported => true;

		public Task<bool> Initialize()
		{
			IsInitialized = true;
			return Task.FromResult(true);
		}

		public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default) => Cancelled(token);
		public Task<MediaFile> PickVideoAsync(CancellationToken token = default) => Cancelled(token);
		public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default) => Cancelled(token);
		public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options, CancellationToken token = default) => Cancelled(token);

		static Task<MediaFile> Cancelled(CancellationToken token)
		{
			token.ThrowIfCancellationRequested();
			return Task.FromResult<MediaFile>(null);
		}
	}
}

namespace Plugin.Media.Abstractions
{
	public interface IMedia
	{
		bool IsCameraAvailable { get; }
		bool IsTakePhotoSupported { get; }
		bool IsPickPhotoSupported { get; }
		bool IsTakeVideoSupported { get; }
		bool IsPickVideoSupported { get; }
		Task<bool> Initialize();
		Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
		Task<MediaFile> PickVideoAsync(CancellationToken token = default);
		Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
		Task<MediaFile> TakeVideoAsync(StoreVideoOptions options, CancellationToken token = default);
	}

	public class PickMediaOptions
	{
	}

	public class StoreMediaOptions
	{
		public string Directory { get; set; }
		public string Name { get; set; }
	}

	public class StoreCameraMediaOptions : StoreMediaOptions
	{
	}

	public class StoreVideoOptions : StoreCameraMediaOptions
	{
	}

	/// <summary>A picked or captured file.</summary>
	public sealed class MediaFile : IDisposable
	{
		public string Path { get; }
		public void Dispose() { }
	}
}
