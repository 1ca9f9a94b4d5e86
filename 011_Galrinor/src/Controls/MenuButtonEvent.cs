using System;

namespace Galrinor.Controls;

/// <summary>
/// A menu button's click, with the button's command parameter.
/// </summary>
public class MenuButtonEvent : EventArgs
{
    public object CommandParameter { get; set; }
}
