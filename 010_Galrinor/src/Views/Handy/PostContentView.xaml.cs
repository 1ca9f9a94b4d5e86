/*
 * Shows one chat post as a list item and provides the view model behind it. The view picks a child
 * view for the post's state (uploading, photo, video or text) and places it in one of two slots.
 * The view model is built either from received content or from an uploader. For received content
 * it may delete a zero-length leftover file, assign a file ID and start a background download.
 * Upload and download events update the Progress text and raise change notifications through the
 * UI dispatcher. Completion handlers unsubscribe themselves, and Dispose removes any handlers that
 * are still attached.
 */
using global::System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Plugin.Chat;
using Plugin.Chat.Models;
using File = Plugin.Chat.Models.File;
using Galrinor.Shared;
using Galrinor.Shared.Resx;

#nullable enable

namespace Galrinor.Views.Handy
{
    /// <summary>
    /// チャット画面のList　Itemのコントロール
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostContentView : ContentViewBase
    {
        /// <summary>
        /// Last bound view model and its content type, compared on each binding change to decide
        /// whether the child view must be rebuilt.
        /// </summary>
        private PostContentViewModel? _vm = null;
        private int _contentType = 0;

        public PostContentView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is PostContentViewModel vm)
            {
                // The type is computed before the equality check, so a rebind with the same view
                // model still rebuilds when its type has changed, for example from Uploading to
                // Picture.
                var contentType = this.GetContentType(vm);

                if (_vm == vm && _contentType == contentType)
                {
                    // 画像再描画防止のためスルー
                    return;
                }

                _vm = vm;
                _contentType = contentType;

                ContentViewBase? newContent = null;

                // NONE (-1) also covers a file that is neither PhotoFile nor VideoFile, so such
                // posts get the text view.
                switch (contentType)
                {
                    case (int)ContentType.Uploading:
                        newContent = new PostContentUploading();
                        break;
                    case (int)ContentType.Picture:
                        newContent = new PostContentPhoto();
                        break;
                    case (int)ContentType.Video:
                        newContent = new PostContentVideo();
                        break;
                    default:
                        newContent = new PostContentText();
                        break;
                }

                // Uploading content goes to loadingContent and everything else to
                // chatMessageContent. The hidden slot is only made invisible and keeps its
                // previous child.
                if (contentType == (int)ContentType.Uploading)
                {
                    this.loadingContent.Content = newContent;
                    this.loadingContent.IsVisible = true;
                    this.chatMessageContent.IsVisible = false;
                }
                else
                {
                    // 画像・動画のみ表示欄を分ける（送信中の画像・動画のキャッシュ破棄向け）
                    this.chatMessageContent.Content = newContent;
                    this.chatMessageContent.IsVisible = true;
                    this.loadingContent.IsVisible = false;
                }
                // The binding context is set after the child is placed in its slot, so the child
                // sees the view model as soon as it is attached.
                newContent.BindingContext = vm;
            }
        }

        /// <summary>
        /// The value 0 is not a member, so the field's initial value of 0 never equals a computed
        /// type.
        /// </summary>
        private enum ContentType
        {
            NONE = -1,
            Uploading = 1,   // アップロード中
            Picture = 2,   // 画像
            Video = 3,   // 動画
        }

        /// <summary>
        /// IsUploading is checked first, so an item that is still uploading shows the uploading
        /// view even if it also has a photo or video file.
        /// </summary>
        private int GetContentType(PostContentViewModel vm)
        {
            if (vm.IsUploading)
            {
                return (int)ContentType.Uploading;
            }

            int type = (int)ContentType.NONE;

            if (vm.File != null) {
                if (vm.File is PhotoFile) {
                    type = (int)ContentType.Picture;
                }
                else if (vm.File is VideoFile) {
                    type = (int)ContentType.Video;
                }
            }

            return type;
        }
    }

    /// <summary>
    /// Wraps either a Content (download path) or an IFileUploader (upload path), and only the
    /// matching constructor's events are subscribed.
    /// </summary>
    public class PostContentViewModel : ViewModelBase, IDisposable
    {
        private Content _content;
        private IFileUploader? _uploader;
        private IFileDownloadProgress? _donwloader;

        /// <summary>
        /// ダウンロード用コンストラクタ
        /// </summary>
        /// <param name="content"></param>
        public PostContentViewModel(Content content)
        {
            _content = content; 

            if (content.File != null)
            {
                // An empty FileId marks a file that has not been sent. A zero-length file at its
                // path is deleted, and a failed delete is only logged, so the ID is still assigned
                // afterwards.
                if (string.IsNullOrEmpty(content.File.FileId))
                {
                    // 一時ファイルを削除
                    //（送信失敗したデータ、誤操作において残ったまま送信できないデータ対策）
                    try
                    {
                        var info = Plugin.XamarinUtil.IO.FilePcl.GetInfo(content.File.Uri.AbsolutePath);
                        if (info != null && info.Length == 0)
                        {
                            // 残っているが有効ではないファイルを削除
                            Plugin.XamarinUtil.IO.FilePcl.Delete(content.File.Uri.AbsolutePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "Lengthゼロのデータ削除に失敗しました。", ex, false);
                    }

                    // ファイルIDが未設定ならここで発行する
                    content.File.UpdateFileId(System.IO.Path.GetFileName(content.File.Uri.AbsolutePath));
                }
                // When the ID was empty it was just derived from the file name of the Uri path, so
                // /cache/abc.jpg gives abc.jpg.
                FileId = content.File.FileId;

                // When this flag is true no download is started, and the file is taken from disk
                // as it is.
                var isMultiProfileSimSubProfileEnable = DependencyService.Get<Galrinor.Shared.MultiProfileSim.ISimManager>().IsMultiProfileSimSubProfileEnable;
                if (isMultiProfileSimSubProfileEnable)
                {
                    // マルチプロファイルSIMのサブスクのプロファイル(loal×global)が変わった時にプロファイルに紐づいたファイルがIMの各機能で取得できないため、ディスクからデータを取得する
                }
                else
                {
                    if (!content.File.Exists())
                    {
                        // まだファイルが無ければダウンロード
                        _donwloader = content.File.DownloadProgress;
                        // Handlers are attached before Download is started on the thread pool, so
                        // early progress events are not missed. Progress shows the plain
                        // downloading text until the first percentage arrives.
                        _donwloader!.ProgressChanged += OnDonwloadProgressChanged;
                        _donwloader!.Completed += OnDonwloadCompleted;
                        string msg = AppResources.Msg_Downloading;
                        Progress = msg;
                        _ = Task.Run(() => content.File.Download());
                    }
                }
            }
        }

        /// <summary>
        /// アップロード用コンストラクタ
        /// </summary>
        /// <param name="uploader"></param>
        public PostContentViewModel(IFileUploader uploader)
        {
            // _content is left null here, so Message, HasMessage, File and IsDownloading
            // dereference it and need UpdateContents to run before they are read.
            _content = null!;
            _uploader = uploader;
            _uploader.ProgressChanged += OnUploadProgressChanged;
            _uploader.Completed += OnUploadCompleted;
        }

        private void OnUploadProgressChanged(object? sender, UploadFileProgressChangedEventArgs e)
        {
            string msg = AppResources.Msg_Uploading;
            // With a ProgressPercentage of 42, this yields the resource text followed by " 42%".
            Progress = msg + " " + e.ProgressPercentage + "%";

            // UI スレッドに制御を戻して再描画
            Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
            {
                OnPropertyChanged(nameof(Progress));
            });
        }

        private void OnUploadCompleted(object? sender, UploadFileCompletedEventArgs e)
        {
            _uploader!.ProgressChanged -= OnUploadProgressChanged;
            _uploader!.Completed -= OnUploadCompleted;
            // FileId is copied from the uploader, but no change notification is raised for it.
            FileId = _uploader.FileId;

            // UI スレッドに制御を戻して再描画
            Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
            {
                // Bindings re-read IsUploading, which now reflects _uploader.IsCompleted.
                OnPropertyChanged(nameof(IsUploading));
            });
        }

        private void OnDonwloadProgressChanged(object? sender, DownloadFileProgressChangedEventArgs e)
        {
            string msg = AppResources.Msg_Downloading;
            Progress = msg + " " + e.ProgressPercentage + "%";

            // UI スレッドに制御を戻して再描画
            Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
            {
                OnPropertyChanged(nameof(Progress));
            });
        }

        private void OnDonwloadCompleted(object? sender, DownloadFileCompletedEventArgs e)
        {
            _donwloader!.ProgressChanged -= OnDonwloadProgressChanged;
            _donwloader!.Completed -= OnDonwloadCompleted;

            // UI スレッドに制御を戻して再描画
            Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
            {
                // IsNotDownloading is derived from IsDownloading, so both are raised. File is
                // raised only when the download succeeded.
                OnPropertyChanged(nameof(IsDownloading));
                OnPropertyChanged(nameof(IsNotDownloading));
                if (e.Success)
                {
                    OnPropertyChanged(nameof(File));
                }
            });
        }

        /// <summary>
        /// Removing a handler that a completion handler has already removed has no effect on an
        /// ordinary event, so Dispose works before or after completion.
        /// </summary>
        public void Dispose()
        {
            if (_uploader != null)
            {
                _uploader.ProgressChanged -= OnUploadProgressChanged;
                _uploader.Completed -= OnUploadCompleted;
            }

            if (_donwloader != null)
            {
                _donwloader!.ProgressChanged -= OnDonwloadProgressChanged;
                _donwloader!.Completed -= OnDonwloadCompleted;
            }
        }

        /// <summary>
        /// Always false for view models built from received content, because they have no uploader.
        /// </summary>
        public bool IsUploading
        {
            get
            {
                if (_uploader != null)
                {
                    return !_uploader.IsCompleted;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false when there is no file, when the file already exists or when there is no
        /// progress object. Otherwise it is true until the download reports completion.
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                if (File == null)
                {
                    return false;
                }
                else if (File.Exists())
                {
                    return false;
                }
                else if (File.DownloadProgress == null)
                {
                    return false;
                }
                else
                {
                    return !File.DownloadProgress.IsCompleted;
                }
            }
        }

        public bool IsNotDownloading
        {
            get
            {
                return !IsDownloading;
            }
        }

        public string? Progress { get; private set; }

        public string Message { get { return _content.Message; } }

        public bool HasMessage
        {
            get
            {
                // Only true when the post has both non-empty text and a file, so a text-only post
                // returns false.
                if (string.IsNullOrEmpty(_content.Message) || _content.File == null) return false; else return true;
            }
        }

        public string? FileId { get; private set; }

        public File? File { get { return _content.File; } }

        /// <summary>
        /// Only the content is replaced. FileId, the download subscription and IsDownloading are
        /// not recomputed or raised here.
        /// </summary>
        public void UpdateContents(Content content)
        {
            _content = content;

			OnPropertyChanged(nameof(Message));
			OnPropertyChanged(nameof(HasMessage));
			OnPropertyChanged(nameof(File));
		}
	}
}
