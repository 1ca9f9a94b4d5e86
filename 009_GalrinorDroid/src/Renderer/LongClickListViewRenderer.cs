/*
 * Connects a LongPressListView to its native Android list. A long press on an item calls the
 * element's OnLongPress. The element's ScrollYGetting and ScrollYSetting events are answered by
 * reading or restoring the list's scroll position. Each handler is removed before it is added, so
 * a repeated OnElementChanged does not subscribe twice.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.Platform;
using Galrinor.Controls;
using ListView = Microsoft.Maui.Controls.ListView;

namespace Galrinor.Droid.Renderer
{
    public class LongClickListViewRenderer : Microsoft.Maui.Controls.Handlers.Compatibility.ListViewRenderer
    {
        public LongClickListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);

            if (this.Control != null)
            {
                this.Control.ItemLongClick -= Control_ItemLongClick;
                this.Control.ItemLongClick += Control_ItemLongClick;
            }

            if (this.Element != null)
            {
                // Hard cast: this renderer expects its element to be a LongPressListView.
                LongPressListView customControl = (LongPressListView)this.Element;
                customControl.ScrollYGetting -= this.Element_OnGetScrollY;
                customControl.ScrollYGetting += this.Element_OnGetScrollY;
                customControl.ScrollYSetting -= this.Element_OnSetScrollY;
                customControl.ScrollYSetting += this.Element_OnSetScrollY;
            }
        }

        private void Control_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            ((LongPressListView)this.Element).OnLongPress();
        }

        /// <summary>
        /// Returns the first visible row minus one, together with that row's top offset in pixels.
        /// With row 5 visible at top -30, it returns index 4 and offset -30. Without a native list
        /// it returns 0, 0.
        /// </summary>
        private SetScrollEventArgs Element_OnGetScrollY(object sender, EventArgs e)
        {
            SetScrollEventArgs args = new SetScrollEventArgs(0, 0);

            if (this.Control != null)
            {
                int listPos = this.Control.FirstVisiblePosition;
                var view = this.Control.GetChildAt(0);
                int offset = view != null ? this.Control.GetChildAt(0).Top : 0;
                args = new SetScrollEventArgs(listPos - 1, offset);
            }
            
            return args;
        }

        /// <summary>
        /// Adds back the one the getter subtracted. Index 4 with offset -30 scrolls row 5 to 30
        /// pixels above the top. The argument e must be a SetScrollEventArgs.
        /// </summary>
        private void Element_OnSetScrollY(object sender, EventArgs e)
        {
            if (this.Control != null)
            {
                this.Control.SetSelectionFromTop((e as SetScrollEventArgs).Index + 1, (e as SetScrollEventArgs).Offset);
            }
       }
    }
}
