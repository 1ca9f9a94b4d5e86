/*
 * Hosts the chat posting area: a slot whose content can be switched and that holds a post-input
 * view, plus a row of function buttons that pick or capture photos and videos. The constructor
 * registers the buttons and the input view. When a ChatViewModel becomes the binding context, its
 * tap events are re-raised from this view, and the button row is shown only if both the model and
 * its input model allow posting. Each media button takes the shared Global.MediaSemaphoreSlim,
 * cancelling and freeing any media operation still holding it, and runs the pick or capture with
 * Global.MediaCts as its token. It then releases the slot and, on the UI dispatcher, asks for a
 * comment and either hands the file path to the view model or deletes the file.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Plugin.XamarinUtil.Logging;
using Plugin.Media;
using Plugin.Media.Abstractions;

using Galrinor;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;
using Galrinor.Shared.MultiProfileSim;

namespace Galrinor.Views.Handy
{
    public partial class ChatView : ContentViewBase
    {
        /// <summary>
        /// サムネイルがクリックされたときに発生するイベント.
        /// </summary>
        public EventHandler<VideoTappedEventArgs> VideoTapped;
        /// <summary>
        /// 画像がタップされたときに発生するイベント.
        /// </summary>
        public EventHandler<PhotoTappedEventArgs> PhotoTapped;

        /// <summary>
        /// Postの表示レイアウト情報を保持する.
        /// </summary>
        private ChatViewLayouts _viewLayout = ChatViewLayouts.BoardToast;

        /// <summary>
        /// 機能ボタンに合わせて切り替えて表示するView.
        /// </summary>
        private Dictionary<string, View> _functionViews = new Dictionary<string, View>();

        /// <summary>
        /// View見切り替え用ViewModel.
        /// </summary>
        private ChatViewModel _vm = null;

        /// <summary>
        /// ViewModelとイベントの紐づけの解除 + 取得したViewModelとイベントの紐づけを行うメソッド.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any binding context that is not a ChatViewModel, including null, leaves the current
            // subscriptions and _vm untouched.
            var vm = this.BindingContext as ChatViewModel;
            if (vm == null)
            {
                return;
            }

            // 同じやつはBindしない
            if (vm == _vm)
            {
                // Rebinding the same model would subscribe the handlers a second time, so each tap
                // would then be raised twice.
                return;
            }

            {
                // Photoのを用意しておく
                var photo = _functionViews["message"];
                // The constructor registers the "message" entry before any binding context can
                // arrive, so this lookup finds the PostInputView, whose visibility then follows
                // PostInputViewModel.CanPost.
                photo.BindingContext = vm.PostInputViewModel;
                photo.SetBinding(View.IsVisibleProperty, "CanPost");
                // vm.CanPost is read once at bind time; only the input model's CanPost is bound,
                // so a false outer value just hides the input view at this point.
                if (vm.CanPost == false)
                {
                    photo.IsVisible = false;
                }
            }

            // Handlers come off the previous model before attaching to the new one, so a replaced
            // model no longer forwards taps; _vm is assigned last so the old reference is still
            // reachable here.
            if (_vm != null)
            {
                _vm.VideoTapped -= this.Vm_VideoTapped;
                _vm.PhotoTapped -= this.Vm_PhotoTapped;
            }

            vm.VideoTapped += this.Vm_VideoTapped;
            vm.PhotoTapped += this.Vm_PhotoTapped;

            // The row shows only when both flags are true, e.g. vm.CanPost true with
            // PostInputViewModel.CanPost false hides the whole function row.
            bool isShow = vm.CanPost == true && vm.PostInputViewModel.CanPost == true;
            SwitchFunction(isShow);

            _vm = vm;
        }

        /// <summary>
        /// Widgetの表示レイアウト情報.
        /// </summary>
        public ChatViewLayouts ViewLayout
        {
            get { return _viewLayout; }
            // The setter only stores a changed value; no property notification or relayout is
            // raised from here.
            set
            {
                if (_viewLayout != value)
                {
                    _viewLayout = value;
                }
            }
        }

        /// <summary>
        /// 機能ボタンに合わせて切り替えて表示するViewを追加する.
        /// </summary>
        /// <param name="key">表示ID</param>
        /// <param name="view">表示View</param>
        public void AddFunctionView(string key, View view)
        {
            // Dictionary.Add throws ArgumentException when the key is already present, so each key
            // can be registered only once.
            _functionViews.Add(key, view);
        }

        /// <summary>
        /// 機能ボタンに合わせて切り替えて表示するViewに切り替える.
        /// </summary>
        /// <param name="key">表示ID</param>
        public void SwithFunctionView(string key)
        {
            // An unregistered key is ignored and the slot keeps whatever content it already shows.
            if (_functionViews.ContainsKey(key))
            {
                // Replacing Content takes the previous view out of the slot, but it stays in the
                // dictionary for later switches.
                this.postFunctionSpace.Content = _functionViews[key];
            }
        }

        /// <summary>
        /// 機能ボタンを追加する.
        /// </summary>
        /// <param name="icon">ボタンのアイコン</param>
        /// <param name="command">ボタンクリック時に送信するコマンド</param>
        public void AddFunction(ImageSource icon, ICommand command)
        {
            // Buttons are appended in call order, which the constructor uses to fix the row as
            // photo, video, camera, video camera.
            this.postFunctionButtons.AddButton(icon, command);
        }

        /// <summary>
        /// 機能ボタンの表示を切り替える.
        /// </summary>
        /// <param name="isVisible">表示/非表示</param>
        public void SwitchFunction(bool isVisible)
        {
            // The container and the button control's own visibility are switched together, keeping
            // the two in step.
            this.postFunctionLayout.IsVisible = isVisible;
            this.postFunctionButtons.SwitchVisibleButton(isVisible);
        }

        /// <summary>
        /// 動画がタップされたときに呼ばれるハンドラ.
        /// </summary>
        private void Vm_VideoTapped(object sender, VideoTappedEventArgs e)
        {
            // Re-raised with this view as sender, so subscribers of the view need not hold the
            // view model.
            VideoTapped?.Invoke(this, e);
        }

        /// <summary>
        /// 画像がタップされたときに呼ばれるハンドラ.
        /// </summary>
        private void Vm_PhotoTapped(object sender, PhotoTappedEventArgs e)
        {
            // Same forwarding as for video, with this view as the sender.
            PhotoTapped?.Invoke(this, e);
        }

        #region 機能ボタン

        /// <summary>
        /// Builds the gallery photo command; CanExecute follows the plugin's pick support, and
        /// exceptions are caught and logged because nothing awaits the async lambda that Command
        /// runs.
        /// </summary>
        private ICommand CreatePhotoCommand()
        {
            return new Command(
                async (nothing) =>
                {
                    try
                    {
                        await FunctionPhotoAsync();
                    }
                    catch (Exception ex)
                    {
                        // The exception is only logged; the user gets no message from this
                        // command.
                        EventLogger.LogError(
                            "iMESH", "ChatView.PhotoCommand Failed.", ex);
                    }
                },
                (nothing) =>
                {
                    return CrossMedia.Current.IsPickPhotoSupported;
                }
            );
        }

        /// <summary>
        /// Same shape as the photo command, gated on video picking support.
        /// </summary>
        private ICommand CreateVideoCommand()
        {
            return new Command(
                async (nothing) =>
                {
                    try
                    {
                        await FunctionVideoAsync();
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError(
                            "iMESH", "ChatView.VideoCommand Failed.", ex);
                    }
                },
                (nothing) =>
                {
                    return CrossMedia.Current.IsPickVideoSupported;
                }
            );
        }

        /// <summary>
        /// Camera capture needs both take-photo support and an available camera.
        /// </summary>
        private ICommand CreateCameraCommand()
        {
            return new Command(
                async (nothing) =>
                {
                    try
                    {
                        await FunctionCameraAsync();
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError(
                            "iMESH", "ChatView.CameraCommand Failed.", ex);
                    }
                },
                (nothing) =>
                {
                    return CrossMedia.Current.IsTakePhotoSupported && CrossMedia.Current.IsCameraAvailable;
                }
            );
        }

        /// <summary>
        /// Video capture is gated only on take-video support, without the camera-availability check
        /// used for photos.
        /// </summary>
        private ICommand CreateVideoCameraCommand()
        {
            return new Command(
                async (nothing) =>
                {
                    try
                    {
                        await FunctionVideoCameraAsync();
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError(
                            "iMESH", "ChatView.VideoCameraCommand Failed.", ex);
                    }
                },
                (nothing) =>
                {
                    return CrossMedia.Current.IsTakeVideoSupported;
                }
            );
        }

        /// <summary>
        /// Lets the user pick a gallery photo, then asks for a comment and starts posting it
        /// through the view model.
        /// </summary>
        private async Task FunctionPhotoAsync()
        {
            MediaFile photo = null;

            //cancelボタンが押されていた場合
            if (Global.MediaSemaphoreSlim.CurrentCount == 0)
            {
                if (Global.MediaCts != null)
                {
                    // Cleared before the cancel, so the cancelled call's finally sees that
                    // its slot is released here.
                    var mediaCts = Global.MediaCts;
                    Global.MediaCts = null;
                    try
                    {
                        mediaCts.Cancel();
                    }
                    catch
                    {
                    }
                    // Release only after cancelling, so the slot freed here belongs to the
                    // operation just cancelled; the cancelled call's own finally then skips its
                    // release.
                    Global.MediaSemaphoreSlim.Release();
                }
            }
            // After the release above, the slot is free again and this wait completes at once; if
            // the slot is held without a MediaCts, the wait blocks until that holder releases it.
            await Global.MediaSemaphoreSlim.WaitAsync();
            // A fresh source per call gives the finally block an identity to compare with
            // Global.MediaCts.
            var cts = new System.Threading.CancellationTokenSource();
            try
            {
                Global.MediaCts = cts;
                // Cancellation through the token is swallowed below and leaves photo null.
                photo = await CrossMedia.Current.PickPhotoAsync(null, Global.MediaCts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Released in finally so a failed pick never keeps the semaphore taken; a pick
                // cancelled by another media button had its slot released by that call.
                if (Global.MediaCts == cts)
                {
                    Global.MediaSemaphoreSlim.Release();
                }
            }

            // A picker that returned no file and a cancelled pick both stop here without touching
            // the view model.
            if (photo == null)
            {
                return;
            }

            // The comment already typed in the input view is prefilled into the dialog; a null or
            // empty message becomes an empty string.
            var message = string.Empty;
            ChatViewModel vm = (ChatViewModel)this.BindingContext;
            if (!string.IsNullOrEmpty(vm.PostInputViewModel.Message))
            {
                message = vm.PostInputViewModel.Message;
            }

            // The dialog runs on the UI dispatcher and is not awaited, so this method returns
            // before the user answers, with the semaphore already released.
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var result = await DependencyService.Get<IEntryAlertService>().ShowTextDialog3(
                        AppResources.Title_PostPicture,
                        AppResources.Button_Post,
                        AppResources.Btn_Cancel,
                        message,
                        AppResources.Label_AddComment);

                    // Only the positive button posts, passing the dialog text and the file path to
                    // ShowPlotSetting.
                    if (result.PressedButtonType == PressedButton.Positive)
                    {
                        vm.ShowPlotSetting(result.Text, photo.Path);
                    }
                    else
                    {
                        // Post中止したので画像削除する
                        try
                        {
                            File.Delete(photo.Path);
                        }
                        catch
                        {
                            // エラーはここでは伝えなくてよい
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed dialog is logged, and the file is left in place because the delete
                    // branch never ran.
                    EventLogger.LogError(
                        "iMESH", "ChatView.FunctionPhotoAsync() ShowTextDialog3 Failed.", ex);
                }
            });
        }

        /// <summary>
        /// Video counterpart of FunctionPhotoAsync with the same semaphore hand-off; PickVideoAsync
        /// takes only the token.
        /// </summary>
        private async Task FunctionVideoAsync()
        {
            MediaFile video = null;

            //cancelボタンが押されていた場合
            if (Global.MediaSemaphoreSlim.CurrentCount == 0)
            {
                if (Global.MediaCts != null)
                {
                    // Cleared before the cancel, so the cancelled call's finally sees that
                    // its slot is released here.
                    var mediaCts = Global.MediaCts;
                    Global.MediaCts = null;
                    try
                    {
                        mediaCts.Cancel();
                    }
                    catch
                    {
                    }
                    // Freed only after cancelling, as in the photo path, so the cancelled call's
                    // finally skips its own release.
                    Global.MediaSemaphoreSlim.Release();
                }
            }
            await Global.MediaSemaphoreSlim.WaitAsync();
            var cts = new System.Threading.CancellationTokenSource();
            try
            {
                Global.MediaCts = cts;
                video = await CrossMedia.Current.PickVideoAsync(Global.MediaCts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                if (Global.MediaCts == cts)
                {
                    Global.MediaSemaphoreSlim.Release();
                }
            }

            // No file, whether because nothing was picked or because the pick was cancelled, ends
            // the method here.
            if (video == null)
            {
                return;
            }

            var message = string.Empty;
            ChatViewModel vm = (ChatViewModel)this.BindingContext;
            if (!string.IsNullOrEmpty(vm.PostInputViewModel.Message))
            {
                message = vm.PostInputViewModel.Message;
            }

            // Uses the video dialog title; any answer other than the positive button deletes the
            // picked file.
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var result = await DependencyService.Get<IEntryAlertService>().ShowTextDialog3(
                        AppResources.Title_PostVideo,
                        AppResources.Button_Post,
                        AppResources.Btn_Cancel,
                        message,
                        AppResources.Label_AddComment);

                    if (result.PressedButtonType == PressedButton.Positive)
                    {
                        vm.ShowPlotSetting(result.Text, video.Path);
                    }
                    else
                    {
                        // Post中止したので動画削除する
                        try
                        {
                            File.Delete(video.Path);
                        }
                        catch
                        {
                            // エラーはここでは伝えなくてよい
                        }
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(
                        "iMESH", "ChatView.FunctionVideoAsync() ShowTextDialog3 Failed.", ex);
                }
            });
        }

        /// <summary>
        /// Captures a new photo into the Chat directory with the same semaphore hand-off as the
        /// gallery commands.
        /// </summary>
        private async Task FunctionCameraAsync()
        {
            MediaFile photo = null;
            //cancelボタンが押されていた場合
            if (Global.MediaSemaphoreSlim.CurrentCount == 0)
            {
                if (Global.MediaCts != null)
                {
                    // Cleared before the cancel, so the cancelled call's finally sees that
                    // its slot is released here.
                    var mediaCts = Global.MediaCts;
                    Global.MediaCts = null;
                    try
                    {
                        mediaCts.Cancel();
                    }
                    catch
                    {
                    }
                    Global.MediaSemaphoreSlim.Release();
                }
            }
            await Global.MediaSemaphoreSlim.WaitAsync();
            var cts = new System.Threading.CancellationTokenSource();
            try
            {
                Global.MediaCts = cts;
                // The name is local time to the second, e.g. a capture at 14:05:09 gets a name
                // ending in 140509.jpg.
                photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Chat",
                    Name = string.Format($"{DateTime.Now.ToString("yyyyMMddHHmmss")}.jpg")
                }, Global.MediaCts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                if (Global.MediaCts == cts)
                {
                    Global.MediaSemaphoreSlim.Release();
                }
            }
            if (photo == null)
            {
                return;
            }

            var message = string.Empty;
            ChatViewModel vm = (ChatViewModel)this.BindingContext;
            if (!string.IsNullOrEmpty(vm.PostInputViewModel.Message))
            {
                message = vm.PostInputViewModel.Message;
            }

            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    // Uses the photo title, unlike the picture title on the gallery path.
                    var result = await DependencyService.Get<IEntryAlertService>().ShowTextDialog3(
                        AppResources.Title_PostPhoto,
                        AppResources.Button_Post,
                        AppResources.Btn_Cancel,
                        message,
                        AppResources.Label_AddComment);
                    if (result.PressedButtonType == PressedButton.Positive)
                    {
                        vm.ShowPlotSetting(result.Text, photo.Path);
                    }
                    else
                    {
                        // Post中止したので画像削除する
                        try
                        {
                            File.Delete(photo.Path);
                        }
                        catch
                        {
                            // エラーはここでは伝えなくてよい
                        }
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(
                        "iMESH", "ChatView.FunctionCameraAsync ShowTextDialog3 Failed.", ex);
                }
            });
        }   

        /// <summary>
        /// Records a new video into the ChatVideo directory, following the same acquire, capture,
        /// release and dialog sequence as the other media methods.
        /// </summary>
        private async Task FunctionVideoCameraAsync()
        {
            MediaFile video = null;

            //cancelボタンが押されていた場合
            if (Global.MediaSemaphoreSlim.CurrentCount == 0)
            {
                if (Global.MediaCts != null)
                {
                    // Cleared before the cancel, so the cancelled call's finally sees that
                    // its slot is released here.
                    var mediaCts = Global.MediaCts;
                    Global.MediaCts = null;
                    try
                    {
                        mediaCts.Cancel();
                    }
                    catch
                    {
                    }
                    Global.MediaSemaphoreSlim.Release();
                }
            }
            await Global.MediaSemaphoreSlim.WaitAsync();
            var cts = new System.Threading.CancellationTokenSource();
            try
            {
                Global.MediaCts = cts;
                // The .mp4 name is built from the same second-resolution timestamp as the camera
                // photo name.
                video = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
                {
                    Directory = "ChatVideo",
                    Name = $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.mp4"
                }, Global.MediaCts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                if (Global.MediaCts == cts)
                {
                    Global.MediaSemaphoreSlim.Release();
                }
            }

            if (video == null)
            {
                return;
            }

            var message = string.Empty;
            ChatViewModel vm = (ChatViewModel)this.BindingContext;
            if (!string.IsNullOrEmpty(vm.PostInputViewModel.Message))
            {
                message = vm.PostInputViewModel.Message;
            }

            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    // Shares the video dialog title with the gallery video path.
                    var result = await DependencyService.Get<IEntryAlertService>().ShowTextDialog3(
                        AppResources.Title_PostVideo,
                        AppResources.Button_Post,
                        AppResources.Btn_Cancel,
                        message,
                        AppResources.Label_AddComment);

                    if (result.PressedButtonType == PressedButton.Positive)
                    {
                        vm.ShowPlotSetting(result.Text, video.Path);
                    }
                    else
                    {
                        // Post中止したので動画削除する
                        try
                        {
                            File.Delete(video.Path);
                        }
                        catch
                        {
                            // エラーはここでは伝えなくてよい
                        }
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(
                        "iMESH", "ChatView.FunctionVideoAsync() ShowTextDialog3 Failed.", ex);
                }
            });
        }

        #endregion // 機能ボタン

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public ChatView()
        {
            // InitializeComponent must run first so postFunctionButtons, postFunctionLayout and
            // postFunctionSpace exist before buttons and views are added.
            InitializeComponent();

            //マルチプロファイル使用時はイベント無効
            if (DependencyService.Get<ISimManager>().IsMultiProfileSimSubProfileEnable)
            {
            }
            else
            {
                // ボタン追加
                AddFunction(
                    ImageSource.FromResource("Galrinor.Images.phone.photo.png"),
                    CreatePhotoCommand());
                // With the multi-profile sub-profile active no buttons are added; otherwise the
                // video buttons join only when CanPostVideo holds, e.g. false gives a row of just
                // photo and camera.
                if (CanPostVideo)
                {
                    AddFunction(
                        ImageSource.FromResource("Galrinor.Images.phone.video.png"),
                        CreateVideoCommand());
                }
                AddFunction(
                    ImageSource.FromResource("Galrinor.Images.phone.camera.png"),
                    CreateCameraCommand());
                if (CanPostVideo)
                {
                    AddFunction(
                        ImageSource.FromResource("Galrinor.Images.phone.videocamera.png"),
                        CreateVideoCameraCommand());
                }
            }

            // Viewを追加
            PostInputView photo = new PostInputView();
            // Registered under "message", the key OnBindingContextChanged looks up, then shown as
            // the slot's initial content.
            AddFunctionView("message", photo);
            // 初期表示は
            SwithFunctionView("message");
        }

        public bool CanPostVideo
        {
            get
            {
                // Evaluated on each read, but the constructor reads it only while building the
                // row, so a later region change neither adds nor removes video buttons.
                return Settings.UsageRegion == UsageRegions.Telrivia_iBorB;
            }
        }
    }
}
