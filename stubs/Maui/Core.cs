// Stand-in for the parts of Microsoft.Maui.Core that the app uses (MAUI is not served here):
// value types, enums, the dispatcher and the platform-configuration hooks, written from the app's calls.
using System.Collections.Concurrent;

namespace Microsoft.Maui
{
    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public static implicit operator Thickness(double uniform) => new Thickness(uniform);
    }

    public struct CornerRadius
    {
        public double TopLeft, TopRight, BottomLeft, BottomRight;
        public CornerRadius(double uniform) { TopLeft = TopRight = BottomLeft = BottomRight = uniform; }
        public static implicit operator CornerRadius(double uniform) => new CornerRadius(uniform);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public double Value; public GridUnitType GridUnitType;
        /// <summary>
        /// Negative or NaN values are kept here, while MAUI's GridLength constructor throws
        /// ArgumentException for them.
        /// </summary>
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute) { Value = value; GridUnitType = type; }
        public static implicit operator GridLength(double value) => new GridLength(value);
    }

    public enum TextAlignment { Start, Center, End, Justify }
    public enum Aspect { AspectFit, AspectFill, Fill, Center }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    /// <summary>
    /// Not marked [Flags] here, unlike MAUI's TextDecorations, though the values 1 and 2 still
    /// combine as bits.
    /// </summary>
    public enum TextDecorations { None, Underline, Strikethrough }

    public class Keyboard
    {
        public string Name { get; }
        Keyboard(string name) { Name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
    }
}

namespace Microsoft.Maui.Layouts
{
    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8,
        PositionProportional = 3, SizeProportional = 12, All = 15
    }
}

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        bool IsDispatchRequired { get; }
        bool Dispatch(Action action);
        bool DispatchDelayed(TimeSpan delay, Action action);
        IDispatcherTimer CreateTimer();
    }

    public interface IDispatcherTimer
    {
        TimeSpan Interval { get; set; }
        bool IsRepeating { get; set; }
        bool IsRunning { get; }
        event EventHandler Tick;
        void Start();
        void Stop();
    }

    public static class DispatcherExtensions
    {
        public static Task<T> DispatchAsync<T>(this IDispatcher dispatcher, Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            dispatcher.Dispatch(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
            return done.Task;
        }

        public static Task DispatchAsync(this IDispatcher dispatcher, Action action) =>
            dispatcher.DispatchAsync(() => { action(); return true; });
    }

    /// <summary>The phone's UI thread: one thread runs every posted action in turn, with itself as the
    /// SynchronizationContext, so awaits in the pages come back to it as they do in MAUI.</summary>
    public class Dispatcher : SynchronizationContext, IDispatcher
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new();
        readonly Thread thread;

        public static Dispatcher Main { get; } = new Dispatcher();

        Dispatcher()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                // A failing action is written to standard error and the queue goes on to the next
                // one. In MAUI, an unhandled exception on the UI thread would crash the app.
                try { callback(state); }
                catch (Exception e) { Console.Error.WriteLine("Unhandled exception on the UI thread: " + e); }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public bool IsDispatchRequired => Thread.CurrentThread != thread;

        public bool Dispatch(Action action) { Post(_ => action(), null); return true; }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new DispatcherTimer(this);

        class DispatcherTimer : IDispatcherTimer
        {
            readonly Dispatcher dispatcher;
            Timer timer;
            public DispatcherTimer(Dispatcher dispatcher) { this.dispatcher = dispatcher; }
            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => timer != null;
            public event EventHandler Tick;

            public void Start()
            {
                Stop();
                timer = new Timer(_ => dispatcher.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            void OnTick()
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }

            public void Stop() { timer?.Dispose(); timer = null; }
        }
    }
}
