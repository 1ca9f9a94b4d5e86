/*
 * Makes web URLs in a label's text tappable when the app configuration enables URL links, and
 * applies the label's text and link colors. The links are added when the element attaches and
 * added again each time Text changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Text.Method;
using Android.Text.Util;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Platform;
using Galrinor.Controls;

namespace Galrinor.Droid.Renderer
{
    public class LinkableLabelRenderer : LabelRenderer
    {
        //****************************************
        // Member Functions
        //****************************************
        public LinkableLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (Element == null)
                return;
            
            // Url Linkビルド設定
            if (AppConfiguration.GetIntance().GetEnableUrlLink())
            {
                var linkLabel = Element as LinkableLabel;

                // Linkify scans the current text and wraps each web URL in a link span. The
                // LinkMovementMethod set below is what lets those spans receive taps.
                Linkify.AddLinks(Control, MatchOptions.WebUrls);

                // The link color is applied only to LinkableLabel elements; other labels keep the
                // default link color.
                if (linkLabel != null)
                {
                    Color linkTextColor = linkLabel.LinkTextColor.ToAndroid();
                    Control.SetLinkTextColor(linkTextColor);
                }
                Control.MovementMethod = LinkMovementMethod.Instance;
            }

            if (Element.TextColor != null)
                Control.SetTextColor(Element.TextColor.ToAndroid());
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (AppConfiguration.GetIntance().GetEnableUrlLink())
            {
                // Element のプロパティが変更されたら Url Linkビルド再設定
                if (e.PropertyName == Label.TextProperty.PropertyName)
                {
                    // New text replaces the earlier spans, so the links are rebuilt after each
                    // Text change.
                    Linkify.AddLinks(Control, MatchOptions.WebUrls);
                }
            }
        }
    }
}
