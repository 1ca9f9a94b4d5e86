/*
 * A button that shows a highlight color while pressed or focused and filters rapid repeat taps.
 * Activate and Deactivate swap between HeighLightColor and a saved background color, and
 * _isProcessing stops the property-change handler from overwriting the saved color during a
 * highlight. OnTapped runs the command and raises Clicked, guarded by a time window and an
 * in-progress marker when DefenceDoubleTouch is on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Galrinor.Controls;

public class ButtonBase : Button
{
    /// <summary>
    /// Read once for the type from the application resources under the key
    /// BackgroundColor_HeighLight, so that key must exist before the first ButtonBase is created.
    /// </summary>
    private static Color _heighLightColor
        = (Color)Application.Current.Resources[$"{nameof(BackgroundColor)}_HeighLight"];

    public static readonly BindableProperty DefenceDoubleTouchProperty
        = BindableProperty.Create(nameof(DefenceDoubleTouch), typeof(bool), typeof(ButtonBase), true, BindingMode.TwoWay);
    public bool DefenceDoubleTouch
    {
        get => (bool)GetValue(DefenceDoubleTouchProperty);
        set => SetValue(DefenceDoubleTouchProperty, value);
    }

    public Color HeighLightColor { get; set; } = _heighLightColor;

    private bool _isProcessing = false;
    private object _sync = new object();
    private object _eventLocksSync = new object();
    private List<string> _eventLocks = new List<string>();
    private Color _backgroundColor;
    private DateTime _lastTouchTime = DateTime.MinValue;

    public ButtonBase()
    {
        Focused += ButtonBase_Focused;
        Unfocused += ButtonBase_Unfocused;

        _backgroundColor = BackgroundColor;
        PropertyChanged += ButtonBase_PropertyChanged;
    }

    private void ButtonBase_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(BackgroundColor))
        {
            lock (_sync) 
            {
                // The color set by Activate arrives while the flag is set and is ignored, so the
                // saved value stays the color from before the highlight.
                if (!_isProcessing)
                {
                    _backgroundColor = BackgroundColor;
                }
            }
        }
    }


    public event EventHandler? Clicked;

    public virtual void OnTapped()
    {
        if (DefenceDoubleTouch)           
        {
            lock (_eventLocksSync)
            {
                if (_eventLocks.Contains("OnTapped"))
                {
                    return;
                }

                var prevTouchTime = _lastTouchTime;
                _lastTouchTime = DateTime.Now;

                // The time is updated even for dropped taps, so with taps at 0, 400 and 800 ms
                // only the first runs, because each is within 500 ms of the one before.
                if (Math.Abs((DateTime.Now - prevTouchTime).TotalMilliseconds) <= 500)
                {
                    return;
                }

                // Marks a tap in progress, so a nested or concurrent call returns at the check
                // above until the finally block removes it.
                _eventLocks.Add("OnTapped");
            }
        }

        try
        {
            // The bound Command runs only when not on iOS, but Clicked is raised on every
            // platform.
            if (Device.RuntimePlatform != Device.iOS)
            {
                if (Command != null)
                {
                    if (Command.CanExecute(CommandParameter))
                    {
                        Command.Execute(CommandParameter);
                    }
                }
            }

            Clicked?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            if (DefenceDoubleTouch)
            {

                lock (_eventLocksSync)
                {
                    _eventLocks.Remove("OnTapped");
                }
            }
        }
    }


    public event EventHandler? Pressed;

    public virtual void OnPressed()
    {
        Activate();

        Pressed?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? Released;

    public virtual void OnReleased()
    {
        Deactivate();

        Released?.Invoke(this, EventArgs.Empty);
    }

    private void ButtonBase_Focused(object? sender, FocusEventArgs e)
    {
        Activate();
    }

    private void ButtonBase_Unfocused(object? sender, FocusEventArgs e)
    {
        Deactivate();
    }

    private void Activate()
    {
        lock (_sync) 
        {
            _isProcessing = true;
        }

        BackgroundColor = HeighLightColor;
    }

    private void Deactivate()
    {
        // The color is restored before the flag is cleared, so the handler does not record this
        // assignment as a new saved color.
        BackgroundColor = _backgroundColor;
        lock (_sync) 
        {
            _isProcessing = false;
        }
    }
}
