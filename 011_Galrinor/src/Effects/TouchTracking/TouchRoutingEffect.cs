namespace Galrinor.Effects.TouchTracking;
/// <summary>
/// Touch phases of one finger, as the platform effect reports them.
/// </summary>
public class TouchActionEventArgs : EventArgs
{
    public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
    {
        Id = id;
        Type = type;
        Location = location;
        IsInContact = isInContact;
    }

    public long Id { get; }

    public TouchActionType Type { get; }

    public Point Location { get; }

    public bool IsInContact { get; }
}

/// <summary>
/// The effect the platform's touch tracking raises TouchAction through.
/// </summary>
public class TouchRoutingEffect : RoutingEffect
{
    public event TouchActionEventHandler TouchAction;

    public bool Capture { set; get; }

    public void OnTouchAction(Element element, TouchActionEventArgs args)
    {
        TouchAction?.Invoke(element, args);
    }
}
