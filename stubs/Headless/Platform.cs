// Stand-in for the phone platform's view layer: handlers that draw nothing, the window's services, and the
// dialogs, which wait for the user of the host to answer them.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace Headless;

/// <summary>A handler that draws nothing: it only carries a MauiContext and lets navigation finish.</summary>
public sealed class StubHandler(IMauiContext context) : IViewHandler
{
    private IElement? _view;
    public IMauiContext? MauiContext { get; private set; } = context;
    public object PlatformView => this;
    public object? ContainerView => null;
    public bool HasContainer { get; set; }
    IElement? IElementHandler.VirtualView => _view;
    public IView? VirtualView => _view as IView;
    public void SetMauiContext(IMauiContext c) => MauiContext = c;
    public void SetVirtualView(IElement view) { _view = view; if (view.Handler != this) view.Handler = this; }
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args = null)
    { if (args is NavigationRequest r && _view is IStackNavigation nav) nav.NavigationFinished(r.NavigationStack); }
    public void DisconnectHandler() { var v = _view; _view = null; if (v?.Handler == this) v.Handler = null; }
    public Size GetDesiredSize(double w, double h) => Size.Zero;
    public void PlatformArrange(Rect frame) { }
}

/// <summary>The window's services plus the keyed dialog delegates that MAUI asks for.</summary>
public sealed class HostServices(IServiceProvider inner) : IServiceProvider, IKeyedServiceProvider
{
    public readonly Dictionary<object, object> Keyed = new();
    public object? GetService(Type t) => inner.GetService(t);
    public object? GetKeyedService(Type t, object? key) => key != null && Keyed.TryGetValue(key, out var v) && t.IsInstanceOfType(v)
        ? v : ((IKeyedServiceProvider)inner).GetKeyedService(t, key);
    public object GetRequiredKeyedService(Type t, object? key) => GetKeyedService(t, key) ?? throw new InvalidOperationException($"no keyed {t} '{key}'");
}

/// <summary>A dialog the app shows; answered with a button's text or the typed text, null to cancel.</summary>
public sealed record Dialog(string Kind, string? Title, string? Message, string[] Buttons, Action<string?> Answer);

public sealed class Dialogs
{
    public readonly List<Dialog> Open = new();

    public void Register(HostServices s)
    {
        s.Keyed["Microsoft.Maui.Controls.DisplayAlert"] = new Func<Page, AlertArguments, Task<bool>>((p, a) =>
            Show("alert", a.Title, a.Message, [a.Accept, a.Cancel], r => r != null && r == a.Accept));
        s.Keyed["Microsoft.Maui.Controls.DisplayPrompt"] = new Func<Page, PromptArguments, Task<string?>>((p, a) =>
            Show("prompt", a.Title, a.Message, [a.Accept, a.Cancel], r => r));
        s.Keyed["Microsoft.Maui.Controls.DisplayActionSheet"] = new Func<Page, ActionSheetArguments, Task<string?>>((p, a) =>
            Show("sheet", a.Title, null, [a.Destruction, a.Cancel, .. a.Buttons ?? []], r => r));
    }

    private Task<T> Show<T>(string kind, string? title, string? message, string?[] buttons, Func<string?, T> result)
    {
        var tcs = new TaskCompletionSource<T>();
        Dialog? d = null;
        d = new Dialog(kind, title, message, buttons.Where(b => b != null).ToArray()!,
                       answer => { Open.Remove(d!); tcs.TrySetResult(result(answer)); });
        Open.Add(d);
        return tcs.Task;
    }
}
