// Stand-in for the Android host: the phone's main (UI) thread with its message loop, serving as
// MAUI's dispatcher and as the synchronization context that brings awaits back to it.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace HeadlessPhone;

sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    public static readonly UiThread Instance = new();

    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;
    int busy; // queued or running actions, and async void methods started here that have not ended

    UiThread()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    public bool IsIdle => Volatile.Read(ref busy) == 0;

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Phone.Crash(ex);
            }
            finally
            {
                Interlocked.Decrement(ref busy);
            }
        }
    }

    public override void Post(SendOrPostCallback d, object? state)
    {
        Interlocked.Increment(ref busy);
        queue.Add(() => d(state));
    }

    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => { d(state); return 0; });

    public override void OperationStarted() => Interlocked.Increment(ref busy);

    public override void OperationCompleted() => Interlocked.Decrement(ref busy);

    /// <summary>Runs the function on the UI thread and gives back its result or exception.</summary>
    public T Invoke<T>(Func<T> function)
    {
        if (!IsDispatchRequired)
            return function();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(_ =>
        {
            try { done.SetResult(function()); }
            catch (Exception ex) { done.SetException(ex); }
        }, null);
        return done.Task.GetAwaiter().GetResult();
    }

    public bool Dispatch(Action action)
    {
        Post(_ => action(), null);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("The headless phone has no timers.");

    public IDispatcher? GetForCurrentThread() => this;
}
