using System;
using System.Threading;
using Lantevex.QuataTor.Common.Utilities;

/// <summary>
/// A background thread that raises DoWork over and over until it is stopped. An exception from a DoWork handler is
/// reported through Error, and the loop goes on.
/// </summary>
internal sealed class Worker
{
	private readonly ThreadPriority _priority;
	private readonly SynchronizedValue<bool> _isStopping = new SynchronizedValue<bool>(false);
	private Thread _thread;

	public Worker(ThreadPriority priority)
	{
		_priority = priority;
	}

	public event EventHandler DoWork;

	public event EventHandler Stopping;

	public event EventHandler<ItemEventArgs<Exception>> Error;

	public void Start()
	{
		lock (_isStopping.LockToken)
		{
			if (_thread != null)
				return;
			_thread = new Thread(Run) { IsBackground = true, Priority = _priority };
			_thread.Start();
		}
	}

	/// <summary>
	/// Raises Stopping, so running work can abort, and ends the loop; with wait, returns when the thread has ended.
	/// </summary>
	public void Stop(bool wait)
	{
		Thread thread;
		lock (_isStopping.LockToken)
		{
			thread = _thread;
			if (thread == null || _isStopping.Value)
				return;
			_isStopping.Value = true;
		}
		var handler = Stopping;
		if (handler != null)
			handler(this, EventArgs.Empty);
		if (wait && thread != Thread.CurrentThread)
			thread.Join();
	}

	private void Run()
	{
		while (!_isStopping.Value)
		{
			try
			{
				var handler = DoWork;
				if (handler != null)
					handler(this, EventArgs.Empty);
			}
			catch (Exception exception)
			{
				var handler = Error;
				if (handler != null)
					handler(this, new ItemEventArgs<Exception>(exception));
			}
		}
	}
}
