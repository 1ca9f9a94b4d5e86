// Stand-in for the Android host, the host's part and no more: like the system reading the app's
// manifest, it creates the app head's Application (the class marked [Application]) and its launcher
// activity (MainLauncher), runs their lifecycle on the UI thread, starts the activities and
// services the app asks for (the activity on top paused, and stopped unless the new one is
// translucent; finishing the top one shows the one under it again), delivers broadcasts to the
// receivers registered for their action and to the enabled ones whose [IntentFilter] names it, and
// hands the handset's keys typed on standard input to the window with the focus: a dialog showing
// over the top activity, else that activity's key dispatch.
// After each step it prints the top page's type and its visible texts (labels, buttons, entries,
// list rows, check boxes as [x]/[ ] with their row's label, pickers as {n: item of count}), the
// stand-in for a screen, and the texts of the dialogs and toasts showing (a dialog's fields and
// buttons too: while it shows, it takes text and taps). The handset's IMEI is ANDROID_IMEI (a
// default one otherwise); the device owner is the package ANDROID_DEVICE_OWNER names, if any.
// Usage: AndroidHost [server base URI, default http://127.0.0.1:5080/]; one key a line:
// 0-9 * # call end ptt (press and release) pttdown (held, repeating) pttup menu up down left right ok back sos,
// hold <key> / release <key> (any of those held, repeating until released),
// accessory down|up (the PTT accessory's button pressed or released),
// text <n> <text> (into the n-th entry shown), pick <n> <item> (of the n-th picker), tap <text> (what
// shows that text: a list row, a button as its renderer's touch, a tap gesture), broadcast
// <action> [key=value ...] (with those extras), home (the activities paused and stopped), wait
// <seconds>, show, quit. It notes each activity it starts or starts again after it was stopped and
// each service it starts or stops ("[activity] Name", "[activity] Name back", "[service] Name started").
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using EditText = Android.Widget.EditText;
using TextView = Android.Widget.TextView;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Application = Android.App.Application;

namespace AndroidHost;

public sealed class Host : IContextHost
{
    readonly Assembly head;
    readonly List<Activity> activities = new List<Activity>();
    readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
    readonly HashSet<Activity> stopped = new HashSet<Activity>();
    readonly HashSet<Activity> resumed = new HashSet<Activity>();
    UIThreadDispatcherProvider ui;

    public Host(Assembly head)
    {
        this.head = head;
    }

    /// <summary>The activity on top, the one that receives the keys.</summary>
    public Activity Top { get { lock (activities) return activities.LastOrDefault(); } }

    /// <summary>Points the app at the server, creates the Application and launches the launcher activity.</summary>
    public void Start(string server)
    {
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_FIREHOSE", server);
        // .NET's application data folder is the app's files folder, as on Android.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Application.Context.FilesDir.AbsolutePath);
        // Its documents folder too (MyDocuments is the app's files folder on Android).
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Application.Context.FilesDir.AbsolutePath);
        ui = new UIThreadDispatcherProvider();
        DispatcherProvider.SetCurrent(ui);
        Context.Host = this;
        OnUi(() =>
        {
            // The handset's identity: its IMEI (ANDROID_IMEI), which the app takes as its device id.
            ((Android.Telephony.TelephonyManager)Application.Context.GetSystemService(Context.TelephonyService)).Imei =
                Environment.GetEnvironmentVariable("ANDROID_IMEI") ?? "358240051111128";
            // The device owner (ANDROID_DEVICE_OWNER, a package or package/receiver as dpm set-device-owner takes it), if any.
            ((Android.App.Admin.DevicePolicyManager)Application.Context.GetSystemService(Context.DevicePolicyService)).DeviceOwnerPackage =
                Environment.GetEnvironmentVariable("ANDROID_DEVICE_OWNER")?.Split('/')[0];
            Galrinor.Shared.Data.Local.Settings.ServerBaseUri = server;
            var appType = head.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var app = (Application)Activator.CreateInstance(appType);
            app.OnCreate();
            var launcher = head.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var intent = new Intent(app, launcher).SetAction(Intent.ActionMain);
            app.StartActivity(intent);
        });
    }

    /// <summary>Runs the action on the UI thread and waits for it.</summary>
    public void OnUi(Action action)
    {
        if (ui.Dispatcher.IsDispatchRequired)
        {
            var done = new TaskCompletionSource();
            ui.Dispatcher.Dispatch(() =>
            {
                try { action(); done.SetResult(); }
                catch (Exception e) { done.SetException(e); }
            });
            done.Task.Wait();
        }
        else
            action();
    }

    public void StartActivity(Context from, Intent intent)
    {
        var type = intent.Component?.ManagedType;
        if (type == null || !typeof(Activity).IsAssignableFrom(type))
            return;
        ui.Dispatcher.Dispatch(() =>
        {
            // The top one is paused first; once the other shows, it is stopped unless that one is translucent.
            var covered = Top;
            Pause(covered);
            Activity running;
            lock (activities) running = activities.FirstOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (running != null)
            {
                // One running comes to the front: restarted if it was stopped, given the intent, resumed.
                running.Intent = intent;
                lock (activities) { activities.Remove(running); activities.Add(running); }
                Restart(running);
                running.PerformNewIntent(intent);
                Resume(running);
            }
            else
            {
                Console.WriteLine("[activity] " + type.Name);
                running = (Activity)Activator.CreateInstance(type);
                running.Intent = intent;
                lock (activities) activities.Add(running);
                running.PerformCreate(null);
                running.PerformStart();
                running.PerformPostCreate(null);
                Resume(running);
            }
            if (covered != running && type.GetCustomAttribute<ActivityAttribute>()?.Theme?.Contains("Translucent") != true)
                Stop(covered);
        });
    }

    void Pause(Activity activity)
    {
        if (activity != null && resumed.Remove(activity))
            activity.PerformPause();
    }

    void Stop(Activity activity)
    {
        Pause(activity);
        if (activity != null && stopped.Add(activity))
            activity.PerformStop();
    }

    /// <summary>A stopped activity shows again: restarted and started, noted as "[activity] Name back".</summary>
    void Restart(Activity activity)
    {
        if (!stopped.Remove(activity))
            return;
        Console.WriteLine("[activity] " + activity.GetType().Name + " back");
        activity.PerformRestart();
        activity.PerformStart();
    }

    void Resume(Activity activity)
    {
        Restart(activity);
        if (resumed.Add(activity))
            activity.PerformResume();
    }

    public void StartService(Context from, Intent intent)
    {
        var type = intent.Component?.ManagedType;
        if (type == null || !typeof(Service).IsAssignableFrom(type))
            return;
        ui.Dispatcher.Dispatch(() =>
        {
            if (!services.TryGetValue(type, out var service))
            {
                Console.WriteLine("[service] " + type.Name + " started");
                services[type] = service = (Service)Activator.CreateInstance(type);
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, services.Count);
        });
    }

    public void StopService(Context from, Intent intent)
    {
        var type = intent.Component?.ManagedType;
        ui.Dispatcher.Dispatch(() =>
        {
            if (type != null && services.Remove(type, out var service))
            {
                service.OnDestroy();
                Console.WriteLine("[service] " + type.Name + " stopped");
            }
        });
    }

    public void Finish(Activity activity)
    {
        ui.Dispatcher.Dispatch(() =>
        {
            bool wasTop;
            lock (activities)
            {
                wasTop = activities.LastOrDefault() == activity;
                if (!activities.Remove(activity))
                    return;
            }
            // The one finishing is paused; if it showed on top, the one under it shows again; then the finishing
            // one is stopped and destroyed.
            var shown = wasTop && !stopped.Contains(activity);
            Pause(activity);
            if (shown && Top != null)
                Resume(Top);
            Stop(activity);
            stopped.Remove(activity);
            activity.PerformDestroy();
        });
    }

    /// <summary>A broadcast as the system delivers it, on the UI thread: to the receivers registered for its action, then
    /// to the enabled receivers the head declares for it, each a fresh instance; the sticky broadcasts (battery, headset)
    /// reach registered receivers only.</summary>
    void Deliver(Intent intent)
    {
        Context.DeliverToRegistered(Application.Context, intent);
        if (Context.RegisteredOnly.Contains(intent.Action))
            return;
        foreach (var type in head.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)
            && t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Enabled == true
            && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))))
            ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application.Context, intent);
    }

    /// <summary>A broadcast step: delivered before the step ends.</summary>
    public void Broadcast(Intent intent) => OnUi(() => Deliver(intent));

    /// <summary>The app's own broadcast: delivered later on the UI thread, as Context.sendBroadcast does.</summary>
    public void SendBroadcast(Context from, Intent intent) => ui.Dispatcher.Dispatch(() => Deliver(intent));

    /// <summary>
    /// The intent of a broadcast step: its action and extras key=value (a whole number as an int, true or false as a
    /// boolean, a value in quotes or any other as a string). A sticky action's intent carries the extras of the one it
    /// replaces too, as the system service that sends it sends its whole state.
    /// </summary>
    static Intent BroadcastIntent(string[] words)
    {
        var intent = new Intent(words[1]);
        if (Context.RegisteredOnly.Contains(intent.Action))
            intent.PutExtras(Application.Context.RegisterReceiver(null, new IntentFilter(intent.Action))?.Extras);
        foreach (var pair in words.Skip(2).Select(w => w.Split('=', 2)).Where(p => p.Length == 2))
        {
            if (pair[1].Length > 1 && pair[1][0] == '"' && pair[1][^1] == '"')
                intent.PutExtra(pair[0], pair[1][1..^1]);
            else if (int.TryParse(pair[1], out var number))
                intent.PutExtra(pair[0], number);
            else if (bool.TryParse(pair[1], out var flag))
                intent.PutExtra(pair[0], flag);
            else
                intent.PutExtra(pair[0], pair[1]);
        }
        return intent;
    }

    /// <summary>The home key: the app's activities are paused and stopped, the app goes to the background.</summary>
    public void Home()
    {
        OnUi(() =>
        {
            Activity[] all;
            lock (activities)
                all = activities.ToArray();
            foreach (var activity in all.Reverse())
                Stop(activity);
        });
    }

    /// <summary>A key of the handset, pressed (down) or released (up), through the window that has the focus.</summary>
    public void Key(Keycode code, KeyEventActions action)
    {
        OnUi(() => Dispatch(new KeyEvent(action, code)));
    }

    readonly Dictionary<Keycode, object> downTo = new Dictionary<Keycode, object>();

    /// <summary>The window with the focus takes the key: the dialog showing last over the top activity (or one of no
    /// activity), else the top activity. As Android's input dispatcher does, a key's repeats and its up go only to the
    /// window that took its down; when the focus has moved since, they are dropped.</summary>
    void Dispatch(KeyEvent e)
    {
        // In the background (no activity of the app resumed) the keys go to the launcher.
        var top = resumed.Contains(Top) ? Top : null;
        Dialog dialog;
        lock (Dialog.Showing)
            dialog = Dialog.Showing.LastOrDefault(d => d.IsShowing && (d.Context == top || d.Context is not Activity));
        var focused = (object)dialog ?? top;
        if (focused == null)
            return;
        if (e.Action == KeyEventActions.Down && e.RepeatCount == 0)
            downTo[e.KeyCode] = focused;
        else if (!(e.Action == KeyEventActions.Up ? downTo.Remove(e.KeyCode, out var to) : downTo.TryGetValue(e.KeyCode, out to)) || to != focused)
            return;
        if (dialog != null)
            dialog.DispatchKeyEvent(e);
        else
            top.DispatchKeyEvent(e);
    }

    CancellationTokenSource held;
    Keycode heldCode;

    /// <summary>A key held down: as on Android, its down repeats (after 500 ms, every 50 ms) until it is released or
    /// another key is held.</summary>
    public void Hold(Keycode code)
    {
        Key(code, KeyEventActions.Down);
        held?.Cancel();
        var until = held = new CancellationTokenSource();
        heldCode = code;
        var down = System.Environment.TickCount64;
        new Thread(() =>
        {
            for (var count = 1; !until.Token.WaitHandle.WaitOne(count == 1 ? 500 : 50); count++)
                OnUi(() => { if (!until.IsCancellationRequested) Dispatch(new KeyEvent(down, System.Environment.TickCount64, KeyEventActions.Down, code, count)); });
        }) { IsBackground = true }.Start();
    }

    public void Release(Keycode code)
    {
        if (code == heldCode)
            held?.Cancel();
        Key(code, KeyEventActions.Up);
    }

    int toasts;

    /// <summary>The top page's type and the texts it shows, with the dialogs and toasts showing over it.</summary>
    public List<string> Screen()
    {
        var lines = new List<string>();
        OnUi(() =>
        {
            var page = TopPage();
            lines.Add("== " + (page?.GetType().FullName ?? "(no page)"));
            if (page != null)
                Texts(page, lines);
            lock (Dialog.Showing)
                foreach (var d in Dialog.Showing)
                    DialogTexts(d, lines);
            // A toast shows over the page for a moment: each one on the next screen.
            lock (Android.Widget.Toast.Shown)
            {
                lines.AddRange(Android.Widget.Toast.Shown.Skip(toasts).Select(t => "[toast] " + t));
                toasts = Android.Widget.Toast.Shown.Count;
            }
        });
        return lines;
    }

    /// <summary>An alert dialog's title, message, views (text fields as entries) and buttons; another dialog by its type.</summary>
    static void DialogTexts(Dialog d, List<string> lines)
    {
        if (d is not AlertDialog a)
        {
            lines.Add("[dialog] " + d);
            return;
        }
        int fields = 0;
        var texts = new[] { (a.CustomTitle as TextView)?.Text ?? a.Title, a.Message }
            .Concat(DialogViews(a).Select(v => v is EditText e ? "<" + ++fields + ": " + e.Text + ">" : v is Android.Widget.Button b && !string.IsNullOrEmpty(b.Text) ? "[" + b.Text + "]" : v is Android.Widget.Button ? null : v.Text));
        foreach (var text in texts.Where(t => !string.IsNullOrEmpty(t)))
            lines.Add("[dialog] " + text);
    }

    /// <summary>The text views of the dialog's own view, then its buttons.</summary>
    static IEnumerable<TextView> DialogViews(AlertDialog a)
    {
        var views = new List<TextView>();
        void Add(Android.Views.View v)
        {
            if (v is TextView t)
                views.Add(t);
            for (int i = 0; i < ((v as ViewGroup)?.ChildCount ?? 0); i++)
                Add(((ViewGroup)v).GetChildAt(i));
        }
        Add(a.View);
        return views.Concat(new[] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral }
            .Select(t => a.GetButton((int)t)).Where(b => b != null));
    }

    /// <summary>The alert dialog showing on top, if any: it takes the typing and the taps.</summary>
    static AlertDialog TopDialog()
    {
        lock (Dialog.Showing)
            return Dialog.Showing.LastOrDefault() as AlertDialog;
    }

    static void Texts(Element element, List<string> lines)
    {
        if (element is VisualElement v && !v.IsVisible)
            return;
        TakeFocus(element as Galrinor.Controls.ButtonBase);
        switch (element)
        {
            case Label l when !string.IsNullOrWhiteSpace(l.Text ?? l.FormattedText?.ToString()):
                lines.Add("  " + (l.Text ?? l.FormattedText.ToString()));
                break;
            case Button b when !string.IsNullOrWhiteSpace(b.Text):
                lines.Add("  [" + b.Text + "]");
                break;
            case Picker p:
                lines.Add("  {" + (lines.Count(l => l.StartsWith("  {")) + 1) + ": " + (p.SelectedIndex >= 0 ? p.Items[p.SelectedIndex] : p.Title) + " of " + p.Items.Count + "}");
                break;
            case CheckBox c:
                // With its row's label, as the row shows it.
                var label = Descendants(c.Parent).OfType<Label>().FirstOrDefault()?.Text;
                lines.Add("  " + (c.IsChecked ? "[x]" : "[ ]") + (label != null ? " " + label : ""));
                break;
            case InputView i:
                lines.Add("  <" + (lines.Count(l => l.StartsWith("  <")) + 1) + ": " + (i.Text ?? i.Placeholder) + ">");
                break;
            case ListView list:
                // Its rows as the template shows them (a tapped row's cell is not shown again).
                Rows(list.ItemsSource, list.ItemTemplate, lines);
                // Each row's cell comes into view once, as the renderer's adapter raises it when it makes the row.
                foreach (var cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems)
                    if (appeared.TryAdd(cell, null))
                        list.SendCellAppearing(cell);
                return;
            case ItemsView items:
                Rows(items.ItemsSource, items.ItemTemplate, lines);
                break;
        }
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            Texts(child, lines);
    }

    static void Rows(System.Collections.IEnumerable source, DataTemplate template, List<string> lines)
    {
        if (source == null)
            return;
        foreach (var item in source)
            lines.Add("  - " + string.Join(" | ", RowTexts(item, template)));
    }

    /// <summary>The texts of the item's row, as its template shows them (or the item itself).</summary>
    static IEnumerable<string> RowTexts(object item, DataTemplate template)
    {
        var row = new List<string>();
        var content = (template is DataTemplateSelector s ? s.SelectTemplate(item, null) : template)?.CreateContent();
        var view = content is ViewCell cell ? cell.View : content as Microsoft.Maui.Controls.View;
        if (view != null)
        {
            view.BindingContext = item;
            Texts(view, row);
        }
        return row.Count > 0 ? row.Select(r => r.Trim()) : new[] { item?.ToString() };
    }

    static readonly System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, object> focusable = new();
    static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Cell, object> appeared = new();
    static VisualElement focused;

    /// <summary>
    /// Takes the button's focus requests as its renderer's base (VisualElementRenderer) does on
    /// Android: the one view focused gains the focus, the one focused before loses it.
    /// </summary>
    static void TakeFocus(VisualElement v)
    {
        if (v == null || focusable.TryGetValue(v, out _))
            return;
        focusable.Add(v, null);
#pragma warning disable CS0618 // the renderers' way of taking focus
        v.FocusChangeRequested += (s, e) =>
        {
            if (e.Focus && focused != v)
                focused?.SetValue(VisualElement.IsFocusedPropertyKey, false);
            if (e.Focus || focused == v)
                focused = e.Focus ? v : null;
            v.SetValue(VisualElement.IsFocusedPropertyKey, e.Focus);
            e.Result = true;
        };
#pragma warning restore CS0618
    }

    static IEnumerable<Element> Descendants(Element element)
    {
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
        {
            if (child is VisualElement v && !v.IsVisible)
                continue;
            yield return child;
            foreach (var d in Descendants(child))
                yield return d;
        }
    }

    Page TopPage()
    {
        Page page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
        page = page?.Navigation.ModalStack.LastOrDefault() ?? page;
        // A navigation page shows its current page (a modal one too).
        return (page as NavigationPage)?.CurrentPage ?? page;
    }

    /// <summary>Types a text into the n-th entry of the top page, as the keyboard would.</summary>
    public void Type(int n, string text)
    {
        OnUi(() =>
        {
            var dialog = TopDialog();
            if (dialog != null)
            {
                if (DialogViews(dialog).OfType<EditText>().ElementAtOrDefault(n - 1) is EditText field)
                    field.Text = text;
                return;
            }
            var entry = Descendants(TopPage()).OfType<InputView>().ElementAtOrDefault(n - 1);
            if (entry != null)
                entry.Text = text;
        });
    }

    /// <summary>Picks the item of the n-th picker of the top page, as its list of items would.</summary>
    public void Pick(int n, string item)
    {
        OnUi(() =>
        {
            if (Descendants(TopPage()).OfType<Picker>().ElementAtOrDefault(n - 1) is Picker picker && picker.Items.Contains(item))
                picker.SelectedIndex = picker.Items.IndexOf(item);
        });
    }

    /// <summary>Taps what shows the text: the button that shows it or the button laid over it, or a tap gesture.</summary>
    public void Tap(string text)
    {
        OnUi(() =>
        {
            var dialog = TopDialog();
            if (dialog != null)
            {
                DialogViews(dialog).OfType<Android.Widget.Button>().FirstOrDefault(b => b.Text == text)?.PerformClick();
                return;
            }
            // A list row that shows the text: tapped as the list's adapter does (ItemSelected, ItemTapped).
            foreach (var list in Descendants(TopPage()).OfType<ListView>())
            {
                var row = list.ItemsSource?.Cast<object>().ToList().FindIndex(item => RowTexts(item, list.ItemTemplate).Contains(text)) ?? -1;
                if (row >= 0)
                {
                    list.NotifyRowTapped(row, null);
                    return;
                }
            }
            var shown = Descendants(TopPage()).FirstOrDefault(e => (e as Label)?.Text == text || (e as Button)?.Text == text);
            for (var e = shown; e != null; e = e.Parent)
            {
                var button = e as Button ?? Descendants(e).OfType<Button>().FirstOrDefault(b => b.IsVisible && string.IsNullOrEmpty(b.Text));
                if (button is Galrinor.Controls.ButtonBase touched)
                {
                    // As its renderer turns a touch into calls: down, then up within the button.
                    touched.OnPressed();
                    touched.OnReleased();
                    touched.OnTapped();
                    return;
                }
                if (button != null)
                {
                    ((IButtonController)button).SendClicked();
                    return;
                }
                var tap = (e as Microsoft.Maui.Controls.View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.Command?.Execute(tap.CommandParameter);
                    return;
                }
            }
        });
    }

    static readonly Dictionary<string, Keycode> Keys = new Dictionary<string, Keycode>
    {
        ["*"] = Keycode.Star, ["#"] = Keycode.Pound, ["call"] = Keycode.Call, ["end"] = Keycode.Endcall,
        ["menu"] = Keycode.Menu, ["up"] = Keycode.DpadUp, ["down"] = Keycode.DpadDown, ["left"] = Keycode.DpadLeft,
        ["right"] = Keycode.DpadRight, ["ok"] = Keycode.DpadCenter, ["back"] = Keycode.Back,
    };

    /// <summary>The handset's PTT key.</summary>
    public const Keycode Ptt = (Keycode)285;

    /// <summary>The key a step names: a digit, ptt or one of Keys.</summary>
    static Keycode? KeyOf(string word) =>
        word.Length == 1 && char.IsDigit(word[0]) ? Keycode.Num0 + (word[0] - '0') : word == "ptt" ? Ptt : Keys.TryGetValue(word, out var code) ? code : (Keycode?)null;

    /// <summary>One line typed on standard input; false for quit.</summary>
    public bool Step(string line)
    {
        var words = line.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0] == "show")
            return true;
        var word = words[0];
        if (word == "quit")
            return false;
        if (word == "wait")
            Thread.Sleep(TimeSpan.FromSeconds(words.Length > 1 ? double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) : 1));
        else if (word == "pttdown")
            Hold(Ptt);
        else if (word == "pttup")
            Release(Ptt);
        else if (word == "text" && words.Length > 1)
            Type(int.Parse(words[1]), string.Join(' ', line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(2)));
        else if (word == "pick" && words.Length > 2)
            Pick(int.Parse(words[1]), string.Join(' ', line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(2)));
        else if (word == "tap")
            Tap(line.Trim().Substring(3).Trim());
        else if (word == "broadcast" && words.Length > 1)
            Broadcast(BroadcastIntent(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)));
        else if (word == "hold" && words.Length > 1 && KeyOf(words[1]) is Keycode hold)
            Hold(hold);
        else if (word == "release" && words.Length > 1 && KeyOf(words[1]) is Keycode release)
            Release(release);
        else if (word == "home")
            Home();
        else if (word == "sos")
            Broadcast(new Intent(SosAction));
        else if (word == "accessory" && words.Length > 1)
            Android.Bluetooth.PttAccessory.Button(words[1] == "down");
        else if (KeyOf(word) is Keycode code)
            Press(code);
        else
            Console.WriteLine("? " + line);
        return true;
    }

    /// <summary>The action the head's SOS receiver listens for.</summary>
    public string SosAction => head.GetTypes().Where(t => t.Name.StartsWith("Sos") && typeof(BroadcastReceiver).IsAssignableFrom(t))
        .SelectMany(t => t.GetCustomAttributes<IntentFilterAttribute>()).SelectMany(f => f.Actions).FirstOrDefault();

    void Press(Keycode code)
    {
        Key(code, KeyEventActions.Down);
        Key(code, KeyEventActions.Up);
    }

    public static void Main(string[] args)
    {
        var server = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        var host = new Host(typeof(Galrinor.Droid.MainActivity).Assembly);
        host.Start(server);
        Thread.Sleep(3000);
        Print(host);
        string line;
        while ((line = Console.ReadLine()) != null && host.Step(line))
        {
            Thread.Sleep(1000);
            Print(host);
        }
        Environment.Exit(0);
    }

    static void Print(Host host)
    {
        foreach (var l in host.Screen())
            Console.WriteLine(l);
        Console.Out.Flush();
    }
}
