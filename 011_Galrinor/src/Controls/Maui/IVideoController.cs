/*
 * Contract for a video control, exposing settable playback status and clip duration.
 */
using System;

namespace Galrinor.Controls.Maui;
public interface IVideoController
{
    VideoStatus Status { get; set; }

    TimeSpan Duration { get; set; }
}
