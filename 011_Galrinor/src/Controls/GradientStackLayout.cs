/*
 * A StackLayout that adds only three bindable properties for a platform renderer to read: the two
 * gradient colours and the ratio. None of them is used by this class itself, so a gradient appears
 * only where a renderer draws it.
 */
namespace Galrinor.Controls
{
    /// <summary>
    /// A StackLayout the platform renderer paints with a vertical gradient from StartColor to EndColor
    /// over GradientRatio of the screen height.
    /// </summary>
    public class GradientStackLayout : StackLayout
    {
        /// <summary>
        /// Both colours default to transparent, so an unset gradient draws nothing visible.
        /// </summary>
        public static readonly BindableProperty StartColorProperty =
            BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(GradientStackLayout), Colors.Transparent);

        public static readonly BindableProperty EndColorProperty =
            BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(GradientStackLayout), Colors.Transparent);

        /// <summary>
        /// Defaults to 1f, the full height; the value must be a float, or SetValue rejects it.
        /// </summary>
        public static readonly BindableProperty GradientRatioProperty =
            BindableProperty.Create(nameof(GradientRatio), typeof(float), typeof(GradientStackLayout), 1f);

        public Color StartColor
        {
            get { return (Color)GetValue(StartColorProperty); }
            set { SetValue(StartColorProperty, value); }
        }

        public Color EndColor
        {
            get { return (Color)GetValue(EndColorProperty); }
            set { SetValue(EndColorProperty, value); }
        }

        public float GradientRatio
        {
            get { return (float)GetValue(GradientRatioProperty); }
            set { SetValue(GradientRatioProperty, value); }
        }
    }
}
