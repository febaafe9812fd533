// Stand-in for Android.OS.Looper and Handler of Mono.Android. The main looper is the UI thread:
// one thread, started when first wanted, that runs the work posted to it in order of time, with a
// SynchronizationContext that posts to it, so that RunOnUiThread, Handler.Post, awaits made on
// the UI thread and TaskScheduler.FromCurrentSynchronizationContext() all queue onto it. An
// exception that escapes a piece of work is printed (as the device's log would) and kept in
// Instrumentation.Crashes; the thread goes on. Instrumentation.WaitForIdleSync asks it whether it
// is idle: nothing due, nothing running, and no async method begun on it still unfinished.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public sealed class Looper : Java.Lang.Object
	{
		private static readonly Lazy<Looper> s_main = new Lazy<Looper>(() => new Looper("main"), LazyThreadSafetyMode.ExecutionAndPublication);
		[ThreadStatic]
		private static Looper t_current;

		private readonly List<Message> m_queue = new List<Message>();
		private long m_sequence;
		private bool m_busy;
		private int m_operations;

		private Looper(string name)
		{
			SynchronizationContext = new LooperContext(this);
			Thread = new Thread(Loop) { Name = name, IsBackground = true };
			Thread.Start();
		}

		public static Looper MainLooper
		{
			get { return s_main.Value; }
		}

		public Thread Thread { get; }

		public bool IsCurrentThread
		{
			get { return Thread.CurrentThread == Thread; }
		}

		// The context that awaits on this thread resume on
		internal SynchronizationContext SynchronizationContext { get; }

		// When the last piece of work ended, or began
		internal DateTime LastActivity { get; private set; } = DateTime.UtcNow;

		// The looper of the calling thread, null for a thread with none
		public static Looper MyLooper()
		{
			return t_current;
		}

		internal void Post(Action action, long delayMillis, object token)
		{
			lock (m_queue)
			{
				var message = new Message { Action = action, Token = token, Due = DateTime.UtcNow.AddMilliseconds(Math.Max(0, delayMillis)), Sequence = m_sequence++ };
				int index = m_queue.FindIndex(m => m.Due > message.Due);
				m_queue.Insert(index < 0 ? m_queue.Count : index, message);
				Monitor.PulseAll(m_queue);
			}
		}

		internal void Remove(Predicate<Message> match)
		{
			lock (m_queue)
			{
				m_queue.RemoveAll(match);
			}
		}

		// Idle: nothing running, nothing due within the time given, no unfinished async method
		// begun here; work due later than that does not count
		internal bool IsIdle(TimeSpan horizon, bool countOperations)
		{
			lock (m_queue)
			{
				return !m_busy && (m_queue.Count == 0 || m_queue[0].Due > DateTime.UtcNow + horizon) && (!countOperations || Volatile.Read(ref m_operations) == 0);
			}
		}

		private void Loop()
		{
			t_current = this;
			SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
			while (true)
			{
				Message message;
				lock (m_queue)
				{
					while (m_queue.Count == 0 || m_queue[0].Due > DateTime.UtcNow)
					{
						TimeSpan wait = m_queue.Count == 0 ? Timeout.InfiniteTimeSpan : m_queue[0].Due - DateTime.UtcNow;
						Monitor.Wait(m_queue, wait < TimeSpan.Zero ? TimeSpan.Zero : wait);
					}
					message = m_queue[0];
					m_queue.RemoveAt(0);
					m_busy = true;
					LastActivity = DateTime.UtcNow;
				}
				try
				{
					message.Action();
				}
				catch (Exception e)
				{
					Android.App.Instrumentation.ReportCrash(e);
				}
				finally
				{
					lock (m_queue)
					{
						m_busy = false;
						LastActivity = DateTime.UtcNow;
					}
				}
			}
		}

		internal sealed class Message
		{
			public Action Action;
			public object Token;
			public DateTime Due;
			public long Sequence;
		}

		private sealed class LooperContext : SynchronizationContext
		{
			private readonly Looper m_looper;

			public LooperContext(Looper looper)
			{
				m_looper = looper;
			}

			public override void Post(SendOrPostCallback d, object state)
			{
				m_looper.Post(() => d(state), 0, null);
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				if (m_looper.IsCurrentThread)
				{
					d(state);
					return;
				}
				Exception error = null;
				using (var done = new ManualResetEventSlim())
				{
					m_looper.Post(() =>
					{
						try
						{
							d(state);
						}
						catch (Exception e)
						{
							error = e;
						}
						done.Set();
					}, 0, null);
					done.Wait();
				}
				if (error != null)
				{
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
				}
			}

			// An async void method begun on the UI thread, and its end
			public override void OperationStarted()
			{
				Interlocked.Increment(ref m_looper.m_operations);
			}

			public override void OperationCompleted()
			{
				Interlocked.Decrement(ref m_looper.m_operations);
			}

			public override SynchronizationContext CreateCopy()
			{
				return this;
			}
		}
	}

	public class Handler : Java.Lang.Object
	{
		// Of the calling thread's looper; throws on a thread that has none, as on Android
		public Handler() : this(Looper.MyLooper() ?? throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()"))
		{
		}

		public Handler(Looper looper)
		{
			Looper = looper;
		}

		public Looper Looper { get; }

		public bool Post(Action action)
		{
			return PostDelayed(action, 0);
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			Looper.Post(action, delayMillis, this);
			return true;
		}

		public void RemoveCallbacks(Action action)
		{
			Looper.Remove(m => m.Token == this && m.Action == action);
		}

		// Every pending callback of this handler when token is null
		public void RemoveCallbacksAndMessages(Java.Lang.Object token)
		{
			Looper.Remove(m => m.Token == this);
		}
	}
}
