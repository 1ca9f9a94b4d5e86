/*
 * A view that only holds state for a platform handler: the Source to play, and the Status and
 * Duration written back. Play does no playing itself; it raises PlayRequested, and with no
 * subscriber it does nothing. FileVideoSource is the only concrete source here and carries a file
 * path.
 */
namespace Galrinor.Controls.Maui;
/// <summary>
/// A video player view: the platform handler plays Source and reports Status and Duration.
/// </summary>
public class Video : View, IVideoController
{
    public static readonly BindableProperty SourceProperty =
        BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(Video));

    /// <summary>
    /// NotReady and TimeSpan.Zero stay until something sets them.
    /// </summary>
    public static readonly BindableProperty StatusProperty =
        BindableProperty.Create(nameof(Status), typeof(VideoStatus), typeof(Video), VideoStatus.NotReady);

    public static readonly BindableProperty DurationProperty =
        BindableProperty.Create(nameof(Duration), typeof(TimeSpan), typeof(Video), TimeSpan.Zero);

    public event EventHandler PlayRequested;

    public VideoSource Source
    {
        get { return (VideoSource)GetValue(SourceProperty); }
        set { SetValue(SourceProperty, value); }
    }

    public VideoStatus Status
    {
        get { return (VideoStatus)GetValue(StatusProperty); }
        set { SetValue(StatusProperty, value); }
    }

    public TimeSpan Duration
    {
        get { return (TimeSpan)GetValue(DurationProperty); }
        set { SetValue(DurationProperty, value); }
    }

    public void Play()
    {
        PlayRequested?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// An Element, so a source can be set in XAML and take part in binding.
/// </summary>
public abstract class VideoSource : Element
{
}

public class FileVideoSource : VideoSource
{
    public static readonly BindableProperty FileProperty =
        BindableProperty.Create(nameof(File), typeof(string), typeof(FileVideoSource));

    public string File
    {
        get { return (string)GetValue(FileProperty); }
        set { SetValue(FileProperty, value); }
    }
}
