// Stand-in for the MAUI Android dispatcher (missing from MAUI's net10.0 build): one UI thread, the
// Android stand-in's main looper. UIThreadDispatcherProvider starts a dedicated thread, prepares the
// main Looper on it and runs it; the dispatcher posts to that looper, so MAUI's Dispatch and Android's
// Handler(Looper.MainLooper).Post share one queue. A host sets it with DispatcherProvider.SetCurrent.
using Android.OS;

namespace Microsoft.Maui.Dispatching
{
	public sealed class UIThreadDispatcherProvider : IDispatcherProvider
	{
		public UIThreadDispatcherProvider()
		{
			var ready = new ManualResetEventSlim();
			Thread = new Thread(() =>
			{
				Looper.PrepareMainLooper();
				ready.Set();
				Looper.Loop();
			}) { IsBackground = true, Name = "main" };
			Thread.Start();
			ready.Wait();
			Dispatcher = new UIThreadDispatcher(Thread);
		}

		public Thread Thread { get; }

		public UIThreadDispatcher Dispatcher { get; }

		/// <summary>The one UI dispatcher, whichever thread asks (the app has a single UI thread).</summary>
		public IDispatcher GetForCurrentThread() => Dispatcher;
	}

	public sealed class UIThreadDispatcher : IDispatcher
	{
		readonly Thread thread;
		readonly Handler handler = new Handler(Looper.MainLooper);

		internal UIThreadDispatcher(Thread thread) { this.thread = thread; }

		public bool IsDispatchRequired => Thread.CurrentThread != thread;

		public bool Dispatch(Action action) => handler.Post(action);

		public bool DispatchDelayed(TimeSpan delay, Action action) => handler.PostDelayed(action, (long)delay.TotalMilliseconds);

		public IDispatcherTimer CreateTimer() => new UIThreadDispatcherTimer(this);
	}

	/// <summary>A timer whose Tick runs on the UI thread.</summary>
	public sealed class UIThreadDispatcherTimer : IDispatcherTimer
	{
		readonly IDispatcher dispatcher;
		Timer timer;

		internal UIThreadDispatcherTimer(IDispatcher dispatcher) { this.dispatcher = dispatcher; }

		public TimeSpan Interval { get; set; }
		public bool IsRepeating { get; set; } = true;
		public bool IsRunning { get; private set; }

		public event EventHandler Tick;

		public void Start()
		{
			Stop();
			IsRunning = true;
			var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
			timer = new Timer(_ => dispatcher.Dispatch(() =>
			{
				if (!IsRunning)
					return;
				if (!IsRepeating)
					Stop();
				Tick?.Invoke(this, EventArgs.Empty);
			}), null, Interval, period);
		}

		public void Stop()
		{
			IsRunning = false;
			timer?.Dispose();
			timer = null;
		}
	}
}
