// Stand-in for the Silverlight runtime: the UI thread's Dispatcher (System.Windows.Threading); work queued from any thread runs when the plugin pumps.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
	/// <summary>Queues work for the UI thread.</summary>
	public sealed class Dispatcher
	{
		internal static readonly Dispatcher Instance = new Dispatcher();
		private ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
		private Thread _uiThread;

		private Dispatcher()
		{
		}

		public bool CheckAccess()
		{
			return Thread.CurrentThread == this._uiThread;
		}

		public DispatcherOperation BeginInvoke(Action a)
		{
			if (a == null)
			{
				throw new ArgumentNullException(nameof(a));
			}
			this._queue.Enqueue(a);
			return new DispatcherOperation();
		}

		public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
		{
			if (d == null)
			{
				throw new ArgumentNullException(nameof(d));
			}
			this._queue.Enqueue(() => Invoke(d, args));
			return new DispatcherOperation();
		}

		private static void Invoke(Delegate d, object[] args)
		{
			try
			{
				d.DynamicInvoke(args);
			}
			catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		/// <summary>Drops queued work and makes the calling thread the UI thread.</summary>
		internal void Reset()
		{
			this._queue = new ConcurrentQueue<Action>();
			this._uiThread = Thread.CurrentThread;
		}

		/// <summary>Runs the work queued before this call; work queued meanwhile waits for the next pump.</summary>
		internal void Run(Action<Action> guard)
		{
			int count = this._queue.Count;
			Action work;
			for (int i = 0; i < count && this._queue.TryDequeue(out work); i++)
			{
				guard(work);
			}
		}
	}

	/// <summary>A queued piece of dispatcher work.</summary>
	public sealed class DispatcherOperation
	{
		internal DispatcherOperation()
		{
		}
	}
}
