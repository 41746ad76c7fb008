// Stand-in for the phone platform's UI thread: one object that is the dispatcher provider, the dispatcher and
// the UI thread's SynchronizationContext, all posting to one queue that the host pumps.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Headless;

public sealed class UiLoop : SynchronizationContext, IDispatcherProvider, IDispatcher
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread = Thread.CurrentThread;

    public UiLoop() => SetSynchronizationContext(this);

    public IDispatcher GetForCurrentThread() => this;
    public bool IsDispatchRequired => Thread.CurrentThread != _thread;
    public bool Dispatch(Action action) { _queue.Add(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => _queue.Add(action)); return true; }
    public IDispatcherTimer CreateTimer() => new LoopTimer(this);

    public override void Post(SendOrPostCallback d, object? state) => _queue.Add(() => d(state));
    public override void Send(SendOrPostCallback d, object? state)
    {
        if (!IsDispatchRequired) { d(state); return; }
        using var done = new ManualResetEventSlim();
        _queue.Add(() => { try { d(state); } finally { done.Set(); } });
        done.Wait();
    }
    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs queued work until nothing new arrives for idleMs.</summary>
    public void Pump(int idleMs = 20) { while (_queue.TryTake(out var a, idleMs)) Run(a); }

    /// <summary>Runs queued work until done() is true or the time is up.</summary>
    public void RunUntil(Func<bool> done, int timeoutMs = 5000)
    {
        var end = Environment.TickCount64 + timeoutMs;
        while (!done() && Environment.TickCount64 < end) if (_queue.TryTake(out var a, 10)) Run(a);
    }

    private void Run(Action a)
    {
        try { a(); }
        catch (Exception e) { Console.WriteLine($"  (UI loop caught {e.GetType().Name}: {e.Message})"); }
    }

    private sealed class LoopTimer(UiLoop loop) : IDispatcherTimer
    {
        private Timer? _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;
        public void Start() => _timer ??= new Timer(_ => loop.Dispatch(() =>
        {
            if (_timer == null) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        public void Stop() { _timer?.Dispose(); _timer = null; }
    }
}
