/*
 * Shows a video post's thumbnail on a SkiaSharp canvas, draws a white circle and play triangle
 * over it, and sends a "VideoTapped" message with the file path when a touch is released and the
 * file exists. The bitmap is built lazily. A paint with no cached bitmap starts a background
 * decode of the video file's thumbnail bytes and stores the result in _bmp. It then asks the
 * dispatcher to repaint, and that later paint draws the bitmap. A binding context change or a File
 * property change clears _bmp, so the next paint decodes again.
 */
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Galrinor.Shared;

namespace Galrinor.Views.Handy;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PostContentVideo : Shared.ContentViewBase
{
	/// <summary>
	/// Shared by every instance; the first constructor creates both paints together, so checking
	/// Pen alone is enough.
	/// </summary>
	private static SKPaint Pen { get; set; }
	private static SKPaint FillPen { get; set; }
	private SKBitmap _bmp = null;

	#region Constructors

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public PostContentVideo()
	{
		this.InitializeComponent();

		if (Pen == null)
		{
			Pen = new SKPaint()
			{
				Style = SKPaintStyle.Stroke,
					StrokeWidth = 4,
					IsAntialias = true,
					Color = Colors.White.ToSKColor(),
			};
			FillPen = new SKPaint()
			{
				Style = SKPaintStyle.Fill,
					Color = Colors.White.ToSKColor(),
			};
		}

		this.BindingContextChanged += PostContentVideo_BindingContextChanged;
		skCanvasView.Touch += OnImageCanvasTapped;
	}

	/// <summary>
	/// バインディングコンテキスト変更時刻の処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void PostContentVideo_BindingContextChanged(object sender, EventArgs e)
	{
		// Clearing the cache makes the next paint decode the new post's thumbnail.
		_bmp = null;
		var post = this.GetPostContent();
		if (post != null)
		{
			post.PropertyChanged += this.Content_PropertyChanged;
		}
	}
	/// <summary>
	/// バインディングコンテキスト変更時刻の処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void SKCanvasView_BindingContextChanged(object sender, EventArgs e)
	{
		var skCanvasView = sender as SKCanvasView;
		(skCanvasView)?.InvalidateSurface();

	}

	/// <summary>
	/// 投稿内容プロパティ値変更時の処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void Content_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(Galrinor.Views.Handy.PostContentViewModel.File))
		{
			// The cache reset and repaint run through the application dispatcher, and any
			// exception there is swallowed.
			global::Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
			{
				try
				{
					_bmp = null;
					this.skCanvasView.InvalidateSurface();
				} catch
				{
				}
			});
		}
	}

	#endregion Constructors

	// finalizer
	~PostContentVideo()
	{
		// A using block on a null bitmap does nothing; otherwise it disposes the cached bitmap.
		using (_bmp)
		{ }

		// disattach events
		skCanvasView.Touch -= OnImageCanvasTapped;
	}

	/// <summary>
	/// 動画ファイルタップ時処理
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnImageCanvasTapped(object sender, SkiaSharp.Views.Maui.SKTouchEventArgs e)
	{
		// Marking every touch action as handled lets the canvas keep receiving the sequence until
		// Released arrives.
		e.Handled = true;

		if (e.ActionType != SkiaSharp.Views.Maui.SKTouchAction.Released)
		{
			return;
		}

		var content = GetPostContent();
		if (content.File.Exists())
		{
			try
			{
				// 動画ファイル表示のためのイベント送信
				Microsoft.Maui.Controls.MessagingCenter.Send<Galrinor.Shared.VideoTappedEventArgs>(new Galrinor.Shared.VideoTappedEventArgs()
				{
					FilePath = content.File.Uri.AbsolutePath
				},
					"VideoTapped");
			} catch (Exception ex)
			{
				Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MessagingCenter.Send(VideoTapped) Failed.", ex, false);
			}
		}
	}

	/// <summary>
	/// 投稿内容取得
	/// </summary>
	/// <returns></returns>
	private PostContentViewModel GetPostContent()
	{
		return this.BindingContext as PostContentViewModel;
	}

	/// <summary>
	/// サイズ割当時処理
	/// </summary>
	/// <param name="width"></param>
	/// <param name="height"></param>
	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);

		// Layout can report negative sizes, and those are ignored.
		if (width < 0)
		{
			return;
		}

		// For a width of 400 this gives 380 by 280, and on an iPhone the height becomes 224.
		var wh = width * 0.95;
		var hh = width * 0.7;
		var deviceInfo = DependencyService.Get<Shared.Devices.IDeviceInfo>();
		if (deviceInfo.Model == Shared.Devices.Models.iPhone)
		{
			hh *= 0.8;
		}
		// The height is only updated together with a width change.
		if (wh != this.skCanvasView.WidthRequest)
		{
			this.skCanvasView.WidthRequest = wh;
			this.skCanvasView.HeightRequest = hh;
		}
	}

	/// <summary>
	/// サムネイル描画
	/// </summary>
	private void OnPainting(object sender, SKPaintSurfaceEventArgs e)
	{
		// This paint draws nothing; GenerateThumbImage repaints later once the bitmap is ready.
		if (_bmp == null)
			this.GenerateThumbImage();
		else
		{
			var canvas = e.Surface.Canvas;

			// The bitmap is stretched to fill the whole surface.
			var rc = new SKRect(0, 0, e.Info.Width, (float)e.Info.Height);
			canvas.DrawBitmap(_bmp, rc, null);

			// ▶描画
			float center_x = Convert.ToSingle(rc.Width / 2);
			float center_y = Convert.ToSingle(rc.Height / 2);

			canvas.DrawCircle(center_x, center_y,
				// 円の半径
				50, Pen);

			// 三角形のサイズ
			int w = 36;
			int h = 30;
			// 三角形の描画開始座標
			center_x -= h / 2; // 三角形は中央基準で描いているため中央が
			center_y -= w / 2; // ズレないように数値を引いてあげる
							   // パスを作る
			var path = new SKPath();

			// 左上からスタート
			path.MoveTo(center_x, center_y);
			// 左下に移動
			center_y += w;
			path.LineTo(center_x, center_y);

			// 真ん中・右に移動
			center_y -= w / 2;
			center_x += h;
			path.LineTo(center_x, center_y);

			// パスを書く
			canvas.DrawPath(path, FillPen);
		}
	}

	/// <summary>
	/// サムネイル画像の生成
	/// </summary>
	async void GenerateThumbImage()
	{
		var content = GetPostContent();
		if (content?.File == null)
			return;

		try
		{
			await Task.Run(() =>
			{
				byte[] thumbBytes = null;

				// Only a VideoFile supplies thumbnail bytes, so other file types leave the canvas
				// blank.
				if (content.File is Plugin.Chat.Models.VideoFile)
				{
					// サムネイルバイト配列
					thumbBytes = (content.File as Plugin.Chat.Models.VideoFile).ThumbImage;
				}

				if (thumbBytes == null) return;

				// SKBitmap
				var bmp = SKBitmap.Decode(thumbBytes);
				// The bitmap is set on the worker thread, and the repaint is then dispatched.
				_bmp = bmp;

				Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
				{
					try
					{
						this.skCanvasView.InvalidateSurface();
					} catch
					{
					}
				});

			});
		} catch (Exception ex)
		{
			// Failures are logged and not rethrown, because an async void method has no caller to
			// receive them.
			Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "PostContentVideo..GenerateThumbImage() " +
				"サムネイル画像処理中に予期しないエラーが発生しました。", ex, false);

			return;
		}
	}
}
