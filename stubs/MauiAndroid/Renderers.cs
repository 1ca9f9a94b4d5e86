// Stand-in for the Compatibility renderers of the MAUI Android layer (missing from MAUI's net10.0
// build): VisualElementRenderer, ViewRenderer, ListViewRenderer, EntryRenderer, LabelRenderer,
// the AppCompat ButtonRenderer, ColorExtensions and AddCompatibilityRenderer (which registers
// nothing: no host creates a renderer). A renderer holds its element and a native control (an
// Android.Widget stand-in) kept in step with the element's text and colours; nothing is drawn.
using System.ComponentModel;
using Android.Content;
using Microsoft.Maui.Controls.Platform;
using AView = Android.Views.View;

namespace Microsoft.Maui.Controls.Handlers.Compatibility
{
	public class VisualElementRenderer<TElement> : Android.Widget.FrameLayout where TElement : VisualElement
	{
		public VisualElementRenderer(Context context) : base(context) { }

		/// <summary>
		/// Nothing here sets Element or calls OnElementChanged, OnElementPropertyChanged or
		/// OnFocusChangeRequested, unlike the MAUI renderer, whose SetElement assigns the element
		/// and raises these.
		/// </summary>
		public TElement Element { get; private set; }

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

		protected virtual void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e) { }
	}

	public class ViewRenderer<TElement, TPlatformView> : VisualElementRenderer<TElement> where TElement : View where TPlatformView : AView
	{
		public ViewRenderer(Context context) : base(context) { }

		public TPlatformView Control { get; private set; }

		protected virtual void SetNativeControl(TPlatformView control)
		{
			if (Control != null)
				RemoveView(Control);
			Control = control;
			AddView(control);
		}
	}

	public class ListViewRenderer : ViewRenderer<ListView, Android.Widget.ListView>
	{
		public ListViewRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(new Android.Widget.ListView(Context));
			base.OnElementChanged(e);
		}
	}
}

namespace Microsoft.Maui.Controls.Compatibility.Hosting
{
	using Microsoft.Maui.Controls.Handlers.Compatibility;
	using Microsoft.Maui.Hosting;

	public static class MauiHandlersCollectionExtensions
	{
		public static IMauiHandlersCollection AddCompatibilityRenderer(this IMauiHandlersCollection handlersCollection, Type controlType, Type rendererType) => handlersCollection;
	}
}

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
	using Microsoft.Maui.Controls.Handlers.Compatibility;

	public static class ColorExtensions
	{
		public static global::Android.Graphics.Color ToAndroid(this Microsoft.Maui.Graphics.Color self)
		{
			self.ToRgba(out byte r, out byte g, out byte b, out byte a);
			return new global::Android.Graphics.Color(r, g, b, a);
		}
	}

	public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
	{
		public EntryRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(new global::Android.Widget.EditText(Context));
			if (e.NewElement != null)
			{
				// Only Text and Placeholder are copied. Typing in the native EditText is not
				// written back to Entry.Text, unlike the MAUI renderer.
				Control.Text = e.NewElement.Text;
				Control.Hint = e.NewElement.Placeholder;
			}
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only Text is kept in step after creation, so later changes to Placeholder or to the
			// colours do not reach the control.
			if (e.PropertyName == Entry.TextProperty.PropertyName && Control != null)
				Control.Text = Element.Text;
			base.OnElementPropertyChanged(sender, e);
		}
	}

	public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
	{
		public LabelRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			if (e.NewElement != null && Control == null)
				SetNativeControl(new global::Android.Widget.TextView(Context));
			if (e.NewElement != null)
				Control.Text = e.NewElement.Text;
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only Text is mirrored, and font, colour and alignment changes are not applied,
			// unlike the MAUI renderer.
			if (e.PropertyName == Label.TextProperty.PropertyName && Control != null)
				Control.Text = Element.Text;
			base.OnElementPropertyChanged(sender, e);
		}
	}
}

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android.AppCompat
{
	using Microsoft.Maui.Controls.Handlers.Compatibility;

	/// <summary>A button whose native click sends the element's Clicked.</summary>
	public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
	{
		public ButtonRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			if (e.NewElement != null && Control == null)
			{
				SetNativeControl(new global::Android.Widget.Button(Context));
				// The handler is attached only when the native button is first created, so a later
				// element still gets clicks through Element.
				Control.Click += (s, a) => (Element as IButtonController)?.SendClicked();
			}
			if (e.NewElement != null)
				Control.Text = e.NewElement.Text;
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Button.TextProperty.PropertyName && Control != null)
				Control.Text = Element.Text;
			base.OnElementPropertyChanged(sender, e);
		}
	}
}

namespace Microsoft.Maui.Platform
{
	public static class EditTextExtensions
	{
		public static void UpdatePlaceholderColor(this global::Android.Widget.EditText editText, Microsoft.Maui.Graphics.Color placeholderTextColor)
		{
			if (placeholderTextColor != null)
				editText.SetHintTextColor(Microsoft.Maui.Controls.Compatibility.Platform.Android.ColorExtensions.ToAndroid(placeholderTextColor));
		}
	}
}

namespace Microsoft.Maui
{
	/// <summary>The Android side of FileImageSourceService: the image file as a drawable.</summary>
	public static class FileImageSourceServiceExtensions
	{
		public static Task<IImageSourceServiceResult<global::Android.Graphics.Drawables.Drawable>> GetDrawableAsync(this FileImageSourceService service, IImageSource imageSource, Context context, CancellationToken cancellationToken = default)
		{
			var file = (imageSource as IFileImageSource)?.File;
			if (string.IsNullOrEmpty(file))
				return Task.FromResult<IImageSourceServiceResult<global::Android.Graphics.Drawables.Drawable>>(null);
			// A relative name is looked up in the app's base directory, unlike Android MAUI, which
			// reads it from the app's drawable resources. The cancellation token is ignored.
			var path = Path.IsPathRooted(file) ? file : Path.Combine(AppContext.BaseDirectory, file);
			if (!File.Exists(path))
				throw new FileNotFoundException("Image not found", path);
			IImageSourceServiceResult<global::Android.Graphics.Drawables.Drawable> result = new ImageSourceServiceResult(new global::Android.Graphics.Drawables.BitmapDrawable(path));
			return Task.FromResult(result);
		}

		sealed class ImageSourceServiceResult : IImageSourceServiceResult<global::Android.Graphics.Drawables.Drawable>
		{
			public ImageSourceServiceResult(global::Android.Graphics.Drawables.Drawable value) { Value = value; }
			public global::Android.Graphics.Drawables.Drawable Value { get; }
			/// <summary>
			/// Fixed at false whatever the image is.
			/// </summary>
			public bool IsResolutionDependent => false;
			public bool IsDisposed { get; private set; }
			/// <summary>
			/// Disposing only marks the result disposed and does not dispose the drawable.
			/// </summary>
			public void Dispose() => IsDisposed = true;
		}
	}
}
