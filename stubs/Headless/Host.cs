// Stand-in for the phone platform that hosts the app: it starts the app as a platform would, then is the screen
// (prints the page) and the finger (taps, types, picks, answers dialogs) for the example and the tests.
using System.Collections;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using Plugin.LocalNotification;

namespace Headless;

public sealed class Host
{
    public UiLoop Loop { get; }
    public Application App { get; }
    public Window Window { get; }
    public Dialogs Dialogs { get; } = new();
    public HostEmail Email { get; } = new();
    public HostFilePicker FilePicker { get; } = new();
    public string PreferencesPath { get; }
    private readonly MauiContext _context;

    /// <summary>
    /// Prepares the platform on this thread (UI loop, Essentials with preferences in preferencesPath), creates the
    /// app with createApp and opens its window.
    /// </summary>
    public Host(Func<MauiApp> createApp, string preferencesPath)
    {
        PreferencesPath = preferencesPath;
        Loop = new UiLoop();
        DispatcherProvider.SetCurrent(Loop);
        EssentialsHooks.Set(typeof(Preferences), "SetDefault", new JsonPreferences(preferencesPath));
        var appAssembly = createApp.Method.DeclaringType!.Assembly.GetName();
        EssentialsHooks.Set(typeof(AppInfo), "SetCurrent", new HostAppInfo(appAssembly.Name!, appAssembly.Version!));
        EssentialsHooks.Set(typeof(MainThread), "SetCustomImplementation",
            (Func<bool>)(() => !Loop.IsDispatchRequired), (Action<Action>)(a => Loop.Dispatch(a)));
        EssentialsHooks.Set(typeof(Microsoft.Maui.ApplicationModel.Communication.Email), "SetDefault", Email);
        EssentialsHooks.Set(typeof(Microsoft.Maui.Storage.FilePicker), "SetDefault", FilePicker);

        var mauiApp = createApp();
        App = (Application)mauiApp.Services.GetRequiredService<IApplication>();
        var services = new HostServices(mauiApp.Services.CreateScope().ServiceProvider);
        Dialogs.Register(services);
        _context = new MauiContext(services);
        App.DescendantAdded += (_, e) => { if (e.Element is Page p) p.IsPlatformEnabled = true; };
        Window = (Window)((IApplication)App).CreateWindow(new ActivationState(_context));
        Window.Handler = new StubHandler(_context);
        AttachPage();
        Window.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Window.Page)) AttachPage(); };
        Settle();
    }

    private void AttachPage()
    {
        if (Window.Page is { Handler: null } page)
        {
            page.IsPlatformEnabled = true;
            page.Handler = new StubHandler(_context);
        }
    }

    public Page? CurrentPage => Window.Page is Shell shell ? shell.CurrentPage : Window.Page;

    /// <summary>
    /// Runs the UI work that is due, and creates the visible Shell page as a platform's Shell does, until the
    /// app is idle and has no web request under way (at most 20 s).
    /// </summary>
    public void Settle(int idleMs = 150)
    {
        var end = Environment.TickCount64 + 20000;
        do
        {
            do Loop.Pump(idleMs);
            while (RealizeShellContent());
        }
        while (Requests.InFlight > 0 && Environment.TickCount64 < end);
    }

    /// <summary>Counts the HTTP requests under way, from the runtime's own events.</summary>
    private sealed class RequestCounter : System.Diagnostics.Tracing.EventListener
    {
        private int _inFlight;
        public int InFlight => Volatile.Read(ref _inFlight);

        protected override void OnEventSourceCreated(System.Diagnostics.Tracing.EventSource source)
        {
            if (source.Name == "System.Net.Http")
                EnableEvents(source, System.Diagnostics.Tracing.EventLevel.Informational);
        }

        protected override void OnEventWritten(System.Diagnostics.Tracing.EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart") Interlocked.Increment(ref _inFlight);
            else if (e.EventName == "RequestStop") Interlocked.Decrement(ref _inFlight);
        }
    }

    private static readonly RequestCounter Requests = new();

    private bool RealizeShellContent()
    {
        if (Window.Page is Shell { CurrentItem.CurrentItem.CurrentItem: IShellContentController c } && c.Page == null)
        {
            c.GetOrCreateContent();
            return true;
        }
        return false;
    }

    /// <summary>Runs the UI loop until the task is done, as the UI thread may not block on it.</summary>
    public T Await<T>(Task<T> task)
    {
        Loop.RunUntil(() => task.IsCompleted, 30000);
        return task.GetAwaiter().GetResult();
    }

    /// <summary>Runs the UI loop for that long: timers tick, replies arrive.</summary>
    public void Wait(double seconds)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        Loop.RunUntil(() => DateTime.UtcNow >= end, (int)(seconds * 1000) + 100);
        Settle();
    }

    #region Finger

    /// <summary>
    /// Runs one command of the finger: show, go Route, tap name, set name value, row list i [name],
    /// menu list i text, answer text, pick path, wait seconds, back. Returns false for an unknown command.
    /// </summary>
    public bool Do(string command)
    {
        var parts = command.Trim().Split(' ', 2);
        string verb = parts[0], rest = parts.Length > 1 ? parts[1] : "";
        switch (verb)
        {
            case "show": break;
            case "go": Go(rest); break;
            case "tap": Tap(Find(rest)); break;
            case "set": var nv = rest.Split(' ', 2); Set(Find(nv[0]), nv.Length > 1 ? nv[1] : ""); break;
            case "row": var r = rest.Split(' ', 3); Row(r[0], int.Parse(r[1]), r.Length > 2 ? r[2] : null); break;
            case "menu": var m = rest.Split(' ', 3); Tap(Cell(m[0], int.Parse(m[1])).ContextActions.First(a => a.Text == m[2])); break;
            case "answer": Answer(rest); break;
            case "pick": FilePicker.Paths.Enqueue(rest); break;
            case "wait": Wait(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
            case "back": Back(); break;
            default: return false;
        }
        Settle();
        return true;
    }

    public void Go(string route)
    {
        var shell = (Shell)Window.Page!;
        _ = shell.GoToAsync(route.StartsWith("/") ? route : "//" + route);
        Settle();
    }

    public void Back()
    {
        var page = CurrentPage!;
        if (page.Navigation.NavigationStack.Count > 1)
            _ = page.Navigation.PopAsync();
    }

    public void Answer(string text)
    {
        var dialog = Dialogs.Open.First();
        dialog.Answer(text == "" ? null : text);
    }

    /// <summary>The element of the current page with that x:Name, or held in the page's field of that name.</summary>
    public object Find(string name)
    {
        var page = CurrentPage ?? throw new InvalidOperationException("no page");
        return (object?)page.FindByName(name)
            ?? page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(page)
            ?? page.ToolbarItems.FirstOrDefault(t => t.Text == name)
            ?? throw new InvalidOperationException($"no element named {name} on {page.GetType().Name}");
    }

    public void Tap(object element)
    {
        // Switch, CheckBox and RadioButton are changed through their properties, which works even
        // when they are disabled, whereas a platform ignores touches on a disabled control.
        switch (element)
        {
            case Button b: b.SendClicked(); break;
            case ImageButton ib: ib.SendClicked(); break;
            case MenuItem mi: ((IMenuItemController)mi).Activate(); break;
            case Switch s: s.IsToggled = !s.IsToggled; break;
            case CheckBox c: c.IsChecked = !c.IsChecked; break;
            case RadioButton rb: rb.IsChecked = true; break;
            // Pulling the list down asks it to refresh.
            case ListView lv when lv.IsPullToRefreshEnabled: lv.IsRefreshing = true; lv.RefreshCommand?.Execute(null); break;
            default: throw new InvalidOperationException($"{element.GetType().Name} cannot be tapped");
        }
    }

    public void Set(object element, string value)
    {
        switch (element)
        {
            // Text is set all at once, even on a disabled or read-only Entry, which a user on a
            // platform could not type into.
            case Entry e: e.Text = value; break;
            case SearchBar s: s.Text = value; break;
            case Switch s: s.IsToggled = value == "on"; break;
            case CheckBox c: c.IsChecked = value == "on"; break;
            case TimePicker t: t.Time = TimeSpan.Parse(value); break;
            case Picker p:
                var index = Items(p).IndexOf(value);
                p.SelectedIndex = index >= 0 ? index : int.Parse(value);
                break;
            default: throw new InvalidOperationException($"{element.GetType().Name} takes no value");
        }
    }

    /// <summary>Taps row i of a list, or the element of that name inside the row.</summary>
    public void Row(string list, int index, string? name)
    {
        var view = Find(list);
        if (name == null && view is ListView lv)
        {
            lv.NotifyRowTapped(index, null);
            return;
        }
        Element row = view is ListView l ? ((ViewCell)Cell(list, index)).View : RowViews((ItemsView)view)[index];
        Tap(FindIn(row, name!) ?? throw new InvalidOperationException($"no {name} in row {index}"));
    }

    public Cell Cell(string list, int index) => ((ListView)Find(list)).TemplatedItems[index];

    private static object? FindIn(Element root, string name)
    {
        for (Element? e = root; e != null; e = e.Parent as Element)
            if (NameScope.GetNameScope(e)?.FindByName(name) is { } found) return found;
        return null;
    }

    #endregion

    #region Screen

    /// <summary>The current page as text: title, each visible element, list rows, the open dialog, notifications.</summary>
    public string Screen()
    {
        var sb = new StringBuilder();
        var page = CurrentPage;
        // Pages built in code name their controls by the fields that hold them.
        _names.Clear();
        foreach (var field in page?.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) ?? [])
            if (field.GetValue(page) is Element e && e != page) _names.TryAdd(e, field.Name);
        sb.AppendLine($"== {page?.Title} ({page?.GetType().Name}, theme {App.RequestedTheme})");
        foreach (var item in page?.ToolbarItems ?? [])
            sb.AppendLine($"  [toolbar] {item.Text}");
        if (page is ContentPage cp && cp.Content != null) Describe(cp.Content, sb, "  ");
        foreach (var d in Dialogs.Open)
            sb.AppendLine($"  [{d.Kind}] {d.Title} / {d.Message} [{string.Join(" | ", d.Buttons)}]");
        foreach (var n in LocalNotificationCenter.Current.Shown)
            sb.AppendLine($"  [notification] {n.Title}: {n.Subtitle} - {n.Description}");
        return sb.ToString();
    }

    private void Describe(Element element, StringBuilder sb, string indent)
    {
        if (element is VisualElement { IsVisible: false }) return;
        var line = Line(element);
        if (line != null) sb.AppendLine(indent + line.Replace(" ]", "]"));
        switch (element)
        {
            case ListView lv:
                for (int i = 0; i < lv.TemplatedItems.Count; i++)
                    sb.AppendLine($"{indent}  {i}: {RowLine(lv.TemplatedItems[i] is ViewCell vc ? vc.View : null)}");
                break;
            case ItemsView iv:
                var rows = RowViews(iv);
                for (int i = 0; i < rows.Count; i++)
                    sb.AppendLine($"{indent}  {i}: {RowLine(rows[i])}");
                break;
            case ScrollView sv when sv.Content != null: Describe(sv.Content, sb, indent); break;
            case Border b when b.Content != null: Describe(b.Content, sb, indent); break;
            case ContentView cv when cv.Content != null: Describe(cv.Content, sb, indent); break;
            case Layout layout:
                foreach (var child in layout.Children.OfType<Element>()) Describe(child, sb, indent);
                break;
        }
    }

    private readonly Dictionary<Element, string> _names = new();

    private string? Line(Element e)
    {
        string name = _names.TryGetValue(e, out var field) ? field + " " : e.StyleId is { Length: > 0 } id && !id.Contains('.') ? id + " " : "";
        return e switch
        {
            Label l => string.IsNullOrEmpty(l.Text) ? null : $"{name}\"{l.Text}\"",
            Entry en => $"[entry {name}] {(en.IsPassword && !string.IsNullOrEmpty(en.Text) ? "****" : en.Text)}{(en.IsEnabled ? "" : " (disabled)")}",
            SearchBar s => $"[search {name}] {s.Text}",
            Button b => $"[button {name}] {b.Text}{(b.IsEnabled ? "" : " (disabled)")}",
            ImageButton ib => $"[button {name}] {Glyph(ib.Source)}{(ib.IsEnabled ? "" : " (disabled)")}",
            Switch s => $"[switch {name}] {(s.IsToggled ? "on" : "off")}{(s.IsEnabled ? "" : " (disabled)")}",
            CheckBox c => $"[check {name}] {(c.IsChecked ? "on" : "off")}",
            RadioButton r => $"[radio {name}] {r.Content} {(r.IsChecked ? "(x)" : "( )")}",
            Picker p => $"[picker {name}] {(p.SelectedIndex >= 0 ? Items(p)[p.SelectedIndex] : "")} of {string.Join(", ", Items(p))}",
            TimePicker t => $"[time {name}] {t.Time:hh\\:mm}",
            ProgressBar p => $"[progress {p.Progress:P0}]",
            ActivityIndicator { IsRunning: true } => "[busy]",
            ListView or ItemsView => $"[list {name}]",
            _ => null
        };
    }

    private static string Glyph(ImageSource? source) => source is FontImageSource f
        ? $"glyph U+{(string.IsNullOrEmpty(f.Glyph) ? 0 : char.ConvertToUtf32(f.Glyph, 0)):X4} {f.Color?.ToHex()}" : "";

    private string RowLine(Element? row)
    {
        if (row == null) return "";
        var sb = new StringBuilder();
        Describe(row, sb, "");
        return string.Join(" | ", sb.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }

    private static List<string> Items(Picker p)
    {
        var items = new List<string>();
        foreach (var item in (IEnumerable?)p.ItemsSource ?? p.Items)
            items.Add(p.ItemDisplayBinding is Binding { Path: { } path } && item?.GetType().GetProperty(path) is { } prop
                ? prop.GetValue(item)?.ToString() ?? "" : item?.ToString() ?? "");
        return items;
    }

    private readonly Dictionary<object, View> _realized = new();

    /// <summary>
    /// The views of a CollectionView's items, made from its templates as a platform's list would make them
    /// (group headers first in each group); each item keeps its view while it stays in the list.
    /// </summary>
    private List<View> RowViews(ItemsView view)
    {
        var rows = new List<View>();
        void Add(object item, DataTemplate? template)
        {
            if (template == null) return;
            if (!_realized.TryGetValue(item, out var row) || row.Parent != view)
            {
                row = (View)template.CreateContent();
                row.BindingContext = item;
                view.AddLogicalChild(row);
                _realized[item] = row;
            }
            rows.Add(row);
        }
        foreach (var item in (IEnumerable?)view.ItemsSource ?? Array.Empty<object>())
        {
            if (view is GroupableItemsView { IsGrouped: true } g)
            {
                Add(item, g.GroupHeaderTemplate);
                foreach (var child in (IEnumerable)item) Add(child, view.ItemTemplate);
            }
            else Add(item, view.ItemTemplate);
        }
        return rows;
    }

    #endregion
}
