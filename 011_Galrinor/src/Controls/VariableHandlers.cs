/*
 * Delegate that returns SetScrollEventArgs; with several subscribers, only the last handler's
 * result comes back.
 */
using Microsoft.Maui.Controls;
using System;

namespace Galrinor.Controls;

public delegate SetScrollEventArgs GetScrollEventHandler(object sender, EventArgs e);
