// Stand-in for the phone's main looper: the thread that calls Phone.Start/Run is the UI thread; its
// SynchronizationContext queues posted work, which Pump runs until the queue is empty and no async void is running.
using System;
using System.Collections.Generic;
using System.Threading;

namespace AndroidHost
{
	public sealed class Looper : SynchronizationContext
	{
		static readonly Looper main = new Looper();
		static readonly object gate = new object();
		static readonly Queue<Action> queue = new Queue<Action>();
		static readonly List<(DateTime Due, Action Work)> delayed = new List<(DateTime, Action)>();
		static int outstanding;
		static Thread uiThread;

		public static TimeSpan TimeLimit { get; set; } = TimeSpan.FromSeconds(60);

		// Uncaught exceptions of posted work and async void handlers (on a phone: the app crashes).
		public static List<Exception> Crashes { get; } = new List<Exception>();

		public static bool IsUiThread => Thread.CurrentThread == uiThread;

		internal static void Attach()
		{
			uiThread = Thread.CurrentThread;
			SetSynchronizationContext(main);
		}

		internal static void Reset()
		{
			lock (gate)
			{
				queue.Clear();
				delayed.Clear();
				outstanding = 0;
				Crashes.Clear();
			}
		}

		public static void Post(Action action)
		{
			if (action == null)
				return;
			lock (gate)
			{
				queue.Enqueue(action);
				Monitor.PulseAll(gate);
			}
		}

		public static void RunOnUiThread(Action action)
		{
			if (IsUiThread)
				Run(action);
			else
				Post(action);
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			Post(() => d(state));
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			if (IsUiThread)
			{
				d(state);
				return;
			}
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try
					{
						d(state);
					}
					finally
					{
						done.Set();
					}
				});
				done.Wait();
			}
		}

		public override void OperationStarted()
		{
			Interlocked.Increment(ref outstanding);
		}

		public override void OperationCompleted()
		{
			lock (gate)
			{
				outstanding--;
				Monitor.PulseAll(gate);
			}
		}

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}

		// Runs queued work until nothing is queued and no async void handler is outstanding (or the time limit passes).
		// Delayed work runs when due while the looper is pumping.
		public static bool Pump()
		{
			if (Current != main)
				Attach();
			var deadline = DateTime.UtcNow + TimeLimit;
			while (true)
			{
				Action next = null;
				lock (gate)
				{
					var now = DateTime.UtcNow;
					for (var i = 0; i < delayed.Count; i++)
					{
						if (delayed[i].Due <= now)
						{
							queue.Enqueue(delayed[i].Work);
							delayed.RemoveAt(i--);
						}
					}
					if (queue.Count > 0)
						next = queue.Dequeue();
					else if (outstanding <= 0)
						return true;
					else if (now >= deadline)
						return false;
					else
					{
						var wait = deadline - now;
						foreach (var d in delayed)
							if (d.Due - now < wait)
								wait = d.Due - now;
						Monitor.Wait(gate, wait < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : wait);
						continue;
					}
				}
				Run(next);
			}
		}

		static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				lock (gate)
					Crashes.Add(e);
				if (Environment.GetEnvironmentVariable("GBDDC_LOG") == "1")
					Console.Error.WriteLine("app crash: " + e);
			}
		}
	}
}
